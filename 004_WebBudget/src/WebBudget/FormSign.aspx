<%@ Page Language="C#" Inherits="WebBudget.FormSign" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbObj" runat="server" />
</form>
</body>
</html>
