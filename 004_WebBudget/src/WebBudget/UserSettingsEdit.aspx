<%@ Page Language="C#" Inherits="WebBudget.UserSettingsEdit" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
