<%@ Page Language="C#" Inherits="WebBudget.UserSettingsRekvizit" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbUser" runat="server" />
<asp:TextBox id="tbFIO" runat="server" />
<asp:TextBox id="tbState" runat="server" />
<asp:TextBox id="tbTelephone" runat="server" />
<asp:Button id="btSave" runat="server" />
<asp:Button id="btCancel" runat="server" />
</form>
</body>
</html>
