<%@ Page Language="C#" Inherits="WebBudget.FormAdminLogin" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Image id="Image1" runat="server" />
<asp:TextBox id="tbUser" runat="server" />
<asp:Image id="Image2" runat="server" />
<asp:TextBox id="tbPassword" runat="server" />
<asp:Image id="Image3" runat="server" />
<asp:TextBox id="tbServer" runat="server" />
<asp:Image id="Image4" runat="server" />
<asp:TextBox id="tbDataBase" runat="server" />
<asp:RadioButton id="sType0" runat="server" />
<asp:RadioButton id="sType1" runat="server" />
<asp:Button id="btOK" runat="server" />
<asp:Button id="btAbout" runat="server" />
</form>
</body>
</html>
