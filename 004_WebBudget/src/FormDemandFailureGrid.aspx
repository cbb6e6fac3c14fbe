<%@ Page Language="C#" Inherits="FormDemandFailureGrid" %>
<html>
<body>
<form id="formContractGrid" runat="server">
</form>
</body>
</html>
