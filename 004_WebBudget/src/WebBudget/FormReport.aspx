<%@ Page Language="C#" Inherits="WebBudget.FormReport" %>
<html>
<head><title></title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
