<%@ Page Language="C#" Inherits="WebBudget.FormSmartExport" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Table id="Table1" runat="server" />
</form>
</body>
</html>
