<%@ Page Language="C#" Inherits="WebBudget.A_FormEdit" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
