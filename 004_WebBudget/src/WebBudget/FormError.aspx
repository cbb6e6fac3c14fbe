<%@ Page Language="C#" Inherits="WebBudget.FormError" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbError" runat="server" />
<asp:DataGrid id="dg" runat="server" />
</form>
</body>
</html>
