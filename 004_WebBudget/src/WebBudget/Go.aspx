<%@ Page Language="C#" Inherits="WebBudget.Go" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
