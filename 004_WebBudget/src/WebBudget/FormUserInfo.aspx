<%@ Page Language="C#" Inherits="WebBudget.FormUserInfo" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="lbUser" runat="server" />
<asp:Label id="lbName" runat="server" />
<asp:Label id="lbINN" runat="server" />
<asp:Label id="lbErrorAccounts" runat="server" />
<igtbl:UltraWebGrid id="uwgAccounts" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="lbErrorDocs" runat="server" />
<igtbl:UltraWebGrid id="uwgDocs" runat="server" />
</form>
</body>
</html>
