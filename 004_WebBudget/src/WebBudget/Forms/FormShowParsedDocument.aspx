<%@ Page Language="C#" Inherits="WebBudget.Forms.FormShowParsedDocument" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:Label id="documentsList" runat="server" />
<asp:Button id="btAcceptDocuments" runat="server" />
</form>
</body>
</html>
