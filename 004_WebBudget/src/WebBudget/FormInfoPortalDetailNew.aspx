<%@ Page Language="C#" Inherits="WebBudget.FormInfoPortalDetailNew" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="lbText" runat="server" />
</form>
</body>
</html>
