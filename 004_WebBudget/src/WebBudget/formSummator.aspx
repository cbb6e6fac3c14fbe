<%@ Page Language="C#" Inherits="WebBudget.FormSummator" %>
<html>
<head id="Head1" runat="server"></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
