<%@ Page Language="C#" Inherits="WebBudget.FormPrimaryDocuments" %>
<html>
<body>
<form id="form1" runat="server">
<table id="table" runat="server"></table>
</form>
</body>
</html>
