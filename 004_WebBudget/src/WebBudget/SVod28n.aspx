<%@ Page Language="C#" Inherits="WebBudget.SVod28n" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
