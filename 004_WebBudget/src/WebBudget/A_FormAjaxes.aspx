<%@ Page Language="C#" Inherits="WebBudget.A_FormAjaxes" %>
<html>
<head><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
