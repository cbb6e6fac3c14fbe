<%@ Page Language="C#" Inherits="WebBudget.CustomErrMessage" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label1" runat="server" />
</form>
</body>
</html>
