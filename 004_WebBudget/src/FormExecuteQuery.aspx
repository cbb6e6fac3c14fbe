<%@ Page Language="C#" Inherits="FormExecuteQuery" %>
<html>
<body>
<form id="form1" runat="server">
<asp:TextBox id="tbQuery" runat="server" />
<asp:TextBox id="tbQuestion" runat="server" />
<asp:Button id="btExecute" runat="server" OnClick="btExecute_Click" />
</form>
</body>
</html>
