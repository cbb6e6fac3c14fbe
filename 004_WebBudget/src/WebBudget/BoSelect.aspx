<%@ Page Language="C#" Inherits="WebBudget.BoSelect" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
