<%@ Page Language="C#" Inherits="WebBudget.Message" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
