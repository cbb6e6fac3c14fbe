<%@ Page Language="C#" Inherits="WebBudget.FormCreateDocument" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form1" runat="server">
<asp:Panel id="pnContainer" runat="server" />
<asp:Button id="btExec" runat="server" />
<asp:Button id="btCancel" runat="server" />
</form>
</body>
</html>
