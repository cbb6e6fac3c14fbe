<%@ Page Language="C#" Inherits="WebBudget.FormEdit" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
