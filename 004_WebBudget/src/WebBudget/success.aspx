<%@ Page Language="C#" Inherits="WebBudget.success" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Button id="btClose" runat="server" />
</form>
</body>
</html>
