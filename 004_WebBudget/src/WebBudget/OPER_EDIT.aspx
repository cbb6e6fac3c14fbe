<%@ Page Language="C#" Inherits="WebBudget.UserSettingsOperEdit" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="ignav" Namespace="Infragistics.WebUI.UltraWebNavigator" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<igtbar:UltraWebToolbar id="uwt1" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="searchValue" runat="server" />
<asp:Button id="upSearchButton" runat="server" />
<asp:Button id="downSearchButton" runat="server" />
<ignav:UltraWebTree id="operTree" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:DropDownList id="variableDL" runat="server" />
<asp:DropDownList id="operDL" runat="server" />
<asp:TextBox id="valueBox" runat="server" />
<asp:Button id="dictButton" runat="server" />
<asp:DropDownList id="ddList" runat="server" />
<input type="hidden" id="hiddenFormat" runat="server" />
<input type="hidden" id="hiddenAdmin" runat="server" />
<input type="file" id="fileControl" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Button id="importButton" runat="server" />
<input type="hidden" id="hiddenValue" runat="server" />
<asp:Panel id="importPanel" runat="server" />
<asp:Label id="dictValue" runat="server" />
<asp:Button id="sqlGenButton" runat="server" />
<asp:Button id="applyButton" runat="server" />
<asp:Button id="saveButton" runat="server" />
<asp:Button id="exitButton" runat="server" />
</form>
</body>
</html>
