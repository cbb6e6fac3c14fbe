<%@ Page Language="C#" Inherits="WebBudget.FormBudgetMode" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
