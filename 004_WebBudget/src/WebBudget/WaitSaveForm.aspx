<%@ Page Language="C#" Inherits="WebBudget.WaitSaveForm" %>
<html>
<body>
</body>
</html>
