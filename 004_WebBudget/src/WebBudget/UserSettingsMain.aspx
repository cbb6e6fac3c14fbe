<%@ Page Language="C#" Inherits="WebBudget.UserSettingsMain" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
