<%@ Page Language="C#" Inherits="WebBudget.FormFindDocument" %>
<html>
<body>
</body>
</html>
