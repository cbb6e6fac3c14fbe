<%@ Page Language="C#" Inherits="WebBudget.UserSettingsFmtEditUtils" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label4" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:ListBox id="selectedListBox" runat="server" />
<asp:Button id="AddButton" runat="server" />
<asp:ListBox id="allListBox" runat="server" />
<asp:Button id="RemoveButton" runat="server" />
<asp:CheckBox id="checkBox1" runat="server" />
<asp:CheckBox id="checkBox2" runat="server" />
<asp:CheckBox id="checkBox3" runat="server" />
<asp:CheckBox id="checkBox4" runat="server" />
<asp:CheckBox id="checkBox5" runat="server" />
<asp:CheckBox id="checkBox6" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:TextBox id="fieldPrefix" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:TextBox id="fieldPostfix" runat="server" />
<asp:Panel id="Panel1" runat="server" />
<asp:Button id="executeButton" runat="server" />
<asp:Button id="saveButton" runat="server" />
<asp:Button id="quitButton" runat="server" />
<asp:Label id="Label22" runat="server" />
<asp:TextBox id="stringDividerBox" runat="server" />
<asp:Label id="Label21" runat="server" />
<asp:TextBox id="stringPrefixBox" runat="server" />
<asp:Label id="Label20" runat="server" />
<asp:TextBox id="stringPostfixBox" runat="server" />
<asp:Label id="Label19" runat="server" />
<asp:TextBox id="groupPrefixBox" runat="server" />
<asp:Label id="Label18" runat="server" />
<asp:TextBox id="groupPostfixBox" runat="server" />
<asp:RadioButton id="innTextBoxRadio" runat="server" />
<asp:TextBox id="innTextBox" runat="server" />
<asp:RadioButton id="innDropDownRadio" runat="server" />
<asp:DropDownList id="innDropDown" runat="server" />
<asp:Panel id="Panel4" runat="server" />
<asp:RadioButton id="kppuTextBoxRadio" runat="server" />
<asp:RadioButton id="kppuDropDownRadio" runat="server" />
<asp:TextBox id="kppuTextBox" runat="server" />
<asp:DropDownList id="kppuDropDown" runat="server" />
<asp:Panel id="Panel5" runat="server" />
<asp:CheckBox id="divideCheck" runat="server" />
<asp:Panel id="Panel6" runat="server" />
<asp:Panel id="Panel2" runat="server" />
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<asp:Button id="fieldButton" runat="server" />
<asp:Button id="propButton" runat="server" />
<asp:Button id="helpButton" runat="server" />
<asp:Panel id="Panel3" runat="server" />
<asp:TextBox id="TextBox3" runat="server" />
</form>
</body>
</html>
