<%@ Page Language="C#" Inherits="WebBudget.DocWait" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbStatus" runat="server" />
</form>
</body>
</html>
