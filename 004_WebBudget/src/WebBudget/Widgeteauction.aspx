<%@ Page Language="C#" Inherits="WebBudget.Widgeteauction" %>
<html>
<head id="Head1" runat="server"></head>
<body>
<form id="form1" runat="server">
<div id="wi_title" runat="server"></div>
<table id="table" runat="server"></table>
</form>
</body>
</html>
