<%@ Page Language="C#" Inherits="DocumentPrinting.lim_bo" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="corr2_name" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Table id="Table1" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Label id="Label7" runat="server" />
<asp:Table id="Table2" runat="server" />
<asp:Label id="Label9" runat="server" />
<asp:Label id="Label8" runat="server" />
</form>
</body>
</html>
