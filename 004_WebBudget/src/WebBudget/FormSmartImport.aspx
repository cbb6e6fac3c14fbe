<%@ Page Language="C#" Inherits="WebBudget.FormSmartImport" %>
<html>
<body>
<form id="form1" runat="server">
<asp:HiddenField id="protocolUrl" runat="server" />
<asp:HiddenField id="h_packageID" runat="server" />
<asp:HiddenField id="h_objectCode" runat="server" />
</form>
</body>
</html>
