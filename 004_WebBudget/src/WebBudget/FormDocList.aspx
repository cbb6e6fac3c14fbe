<%@ Page Language="C#" Inherits="WebBudget.FormDocList" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
