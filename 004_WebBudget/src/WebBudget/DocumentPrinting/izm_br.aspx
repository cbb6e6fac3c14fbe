<%@ Page Language="C#" Inherits="WebBudget.DocumentPrinting.izm_br" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:Label id="Label10" runat="server" />
<asp:Label id="Label11" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label12" runat="server" />
<asp:Label id="Label13" runat="server" />
<asp:Label id="Label15" runat="server" />
<asp:Label id="Label14" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:Table id="Table2" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Label id="Label9" runat="server" />
<asp:Label id="Label8" runat="server" />
</form>
</body>
</html>
