<%@ Page Language="C#" Inherits="WebBudget.widget_chart3" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
