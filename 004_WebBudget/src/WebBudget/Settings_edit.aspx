<%@ Page Language="C#" Inherits="WebBudget.EditSettings" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
