<%@ Page Language="C#" Inherits="DocumentPrinting.izm_dog" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:Label id="Label10" runat="server" />
<asp:Label id="Label11" runat="server" />
<asp:Label id="Label7" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label16" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:Label id="Label12" runat="server" />
<asp:Label id="Label13" runat="server" />
<asp:Label id="Label19" runat="server" />
<asp:Label id="Label14" runat="server" />
<asp:Label id="Label15" runat="server" />
<asp:Label id="Label17" runat="server" />
<asp:Label id="Label18" runat="server" />
<asp:Table id="Table2" runat="server" />
<asp:Label id="Label24" runat="server" />
<asp:Label id="Label25" runat="server" />
<asp:Label id="Label26" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Label id="Label9" runat="server" />
<asp:Label id="Label20" runat="server" />
<asp:Label id="Label21" runat="server" />
<asp:Label id="Label22" runat="server" />
<asp:Label id="Label23" runat="server" />
</form>
</body>
</html>
