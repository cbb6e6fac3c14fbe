<%@ Page Language="C#" Inherits="WebBudget.LogIn" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form1" runat="server">
<div id="infoLogin" runat="server"></div>
</form>
</body>
</html>
