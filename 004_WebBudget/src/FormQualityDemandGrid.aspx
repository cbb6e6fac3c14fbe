<%@ Page Language="C#" Inherits="FormQualityDemandGrid" %>
<html>
<body>
<form id="formGrid" runat="server">
</form>
</body>
</html>
