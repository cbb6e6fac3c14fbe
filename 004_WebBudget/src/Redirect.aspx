<%@ Page Language="C#" Inherits="FormRedirect" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
