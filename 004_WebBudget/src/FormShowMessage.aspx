<%@ Page Language="C#" Inherits="FormShowMessage" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Image id="imMessage" runat="server" />
<asp:Label id="lbMessage" runat="server" />
</form>
</body>
</html>
