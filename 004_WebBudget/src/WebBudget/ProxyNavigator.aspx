<%@ Page Language="C#" Inherits="WebBudget.ProxyNavigator" %>
<html>
<head id="Wait" runat="server"></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
