<%@ Page Language="C#" Inherits="WebBudget.FormUserChoiseButtonPress" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="lbMess" runat="server" />
<asp:Button id="bt1" runat="server" />
<asp:Button id="bt2" runat="server" />
</form>
</body>
</html>
