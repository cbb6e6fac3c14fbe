<%@ Page Language="C#" Inherits="GetFile" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
