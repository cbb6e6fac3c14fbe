<%@ Page Language="C#" Inherits="WebBudget.UserSettingsPrintForm" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
