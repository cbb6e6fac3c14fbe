<%@ Page Language="C#" Inherits="WebBudget.FormSave" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbProtocol" runat="server" />
<asp:Button id="btSave" runat="server" />
</form>
</body>
</html>
