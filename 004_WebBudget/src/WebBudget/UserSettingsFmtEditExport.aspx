<%@ Page Language="C#" Inherits="WebBudget.UserSettingsFmtEditExport" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:CheckBox id="CheckBox5" runat="server" />
<asp:CheckBox id="CheckBox6" runat="server" />
<asp:CheckBox id="CheckBox7" runat="server" />
<asp:CheckBox id="CheckBox8" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Panel id="Panel2" runat="server" />
<asp:CheckBox id="CheckBox1" runat="server" />
<asp:CheckBox id="CheckBox2" runat="server" />
<asp:CheckBox id="CheckBox3" runat="server" />
<asp:CheckBox id="CheckBox4" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:Panel id="Panel1" runat="server" />
<asp:Button id="exButton" runat="server" />
<asp:Button id="quitButton" runat="server" />
<input type="hidden" id="hiddenError" runat="server" />
</form>
</body>
</html>
