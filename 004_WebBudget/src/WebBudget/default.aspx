<%@ Page Language="C#" Inherits="WebBudget._default" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
