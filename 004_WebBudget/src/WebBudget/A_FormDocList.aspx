<%@ Page Language="C#" Inherits="WebBudget.A_FormDocList" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
