<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebBudget.FormReport" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
