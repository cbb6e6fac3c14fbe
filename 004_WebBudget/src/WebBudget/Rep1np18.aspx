<%@ Page Language="C#" Inherits="WebBudget.Rep1np18" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
