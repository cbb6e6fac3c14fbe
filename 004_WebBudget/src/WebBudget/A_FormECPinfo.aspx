<%@ Page Language="C#" Inherits="WebBudget.FormECPinfo" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
