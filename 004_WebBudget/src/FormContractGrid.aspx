<%@ Page Language="C#" Inherits="FormContractGrid" %>
<html>
<body>
<form id="formContractGrid" runat="server">
</form>
</body>
</html>
