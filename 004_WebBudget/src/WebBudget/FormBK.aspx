<%@ Page Language="C#" Inherits="WebBudget.FormBK" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
