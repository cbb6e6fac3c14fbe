<%@ Page Language="C#" Inherits="WebBudget.FormPrimaryList" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
