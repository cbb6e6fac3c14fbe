<%@ Page Language="C#" Inherits="WebBudget.CallExcl" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbObj" runat="server" />
<asp:Label id="Label1" runat="server" />
</form>
</body>
</html>
