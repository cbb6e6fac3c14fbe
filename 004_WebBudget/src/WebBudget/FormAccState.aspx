<%@ Page Language="C#" Inherits="WebBudget.FormAccState" %>
<html>
<head runat="server"><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
