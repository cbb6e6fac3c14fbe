<%@ Page Language="C#" Inherits="WebBudget.Forms.FormReceive" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
