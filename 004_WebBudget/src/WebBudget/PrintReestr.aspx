<%@ Page Language="C#" Inherits="WebBudget.PrintReestr" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
