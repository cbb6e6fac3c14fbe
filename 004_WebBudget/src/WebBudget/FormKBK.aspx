<%@ Page Language="C#" Inherits="WebBudget.FormKBK" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
