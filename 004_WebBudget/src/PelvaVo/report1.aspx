<%@ Page Language="C#" Inherits="PelvaVo.Report1" %>
<html>
<body>
</body>
</html>
