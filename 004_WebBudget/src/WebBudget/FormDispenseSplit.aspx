<%@ Page Language="C#" Inherits="WebBudget.FormDispenseSplit" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
