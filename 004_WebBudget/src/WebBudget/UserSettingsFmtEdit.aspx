<%@ Page Language="C#" Inherits="WebBudget.UserSettingsFmtEdit" %>
<%@ Register TagPrefix="ignav" Namespace="Infragistics.WebUI.UltraWebNavigator" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Button id="executeButton" runat="server" />
<asp:Label id="Label7" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:RadioButton id="RadioButtonNOT" runat="server" />
<asp:RadioButton id="RadioButtonAND" runat="server" />
<asp:RadioButton id="RadioButtonOR" runat="server" />
<asp:Panel id="Panel2" runat="server" />
<ignav:UltraWebTree id="uwTree" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:DropDownList id="fieldDropDown" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:DropDownList id="compareDropDown" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:TextBox id="valueTextBox" runat="server" />
<asp:Panel id="Panel3" runat="server" />
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="fieldTextBox" runat="server" />
<asp:Panel id="Panel1" runat="server" />
<asp:Button id="saveButton" runat="server" />
<asp:Button id="quitButton" runat="server" />
<input type="hidden" id="hiddenError" runat="server" />
</form>
</body>
</html>
