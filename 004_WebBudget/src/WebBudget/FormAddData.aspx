<%@ Page Language="C#" Inherits="WebBudget.FormAddData" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
