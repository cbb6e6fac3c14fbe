<%@ Page Language="C#" Inherits="WebBudget.UserSettingsOperEditUtils" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label6" runat="server" />
<input type="hidden" id="compareCode" runat="server" />
<asp:RadioButtonList id="elemTypeList" runat="server" />
<asp:Button id="insertButton" runat="server" />
<asp:Button id="cancelButton" runat="server" />
<asp:Panel id="panelInsert" runat="server" />
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="searchText" runat="server" />
<igtbl:UltraWebGrid id="uwg1" runat="server" />
<asp:Button id="exButton" runat="server" />
<asp:Button id="quitButton" runat="server" />
<asp:Label id="filterLabel" runat="server" />
<input type="hidden" id="hiddenValue" runat="server" />
<input type="hidden" id="hiddenFormat" runat="server" />
<asp:Panel id="panelSelect" runat="server" />
</form>
</body>
</html>
