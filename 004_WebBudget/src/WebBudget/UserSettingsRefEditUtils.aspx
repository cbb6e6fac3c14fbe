<%@ Page Language="C#" Inherits="WebBudget.UserSettingsRefEditUtils" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label9" runat="server" />
<igtbar:UltraWebToolbar id="uwt1" runat="server" />
<igtbl:UltraWebGrid id="uwg1" runat="server" />
<asp:Button id="exButton" runat="server" />
<asp:Button id="quitSort" runat="server" />
<asp:Panel id="Panel1" runat="server" />
<igtbl:UltraWebGrid id="uwg3" runat="server">
<Bands>
<igtbl:UltraGridBand>
<Columns>
<igtbl:UltraGridColumn Key="FIELD" HeaderText="Поле" />
<igtbl:UltraGridColumn Key="COMPARE" HeaderText="Условие" />
<igtbl:UltraGridColumn Key="VALUE" HeaderText="Значение" />
</Columns>
</igtbl:UltraGridBand>
</Bands>
</igtbl:UltraWebGrid>
<asp:Button id="resetButton" runat="server" />
<asp:Panel id="Panel3" runat="server" />
<igtbar:UltraWebToolbar id="uwt2" runat="server" />
<igtbl:UltraWebGrid id="uwg2" runat="server" />
<asp:Panel id="Panel2" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:RadioButtonList id="directionList" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:RadioButtonList id="searchPositionList" runat="server" />
<asp:Panel id="Panel6" runat="server" />
<asp:CheckBox id="fullCorr" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Button id="searchButton" runat="server" />
<asp:Label id="Label7" runat="server" />
<asp:Button id="selectButton" runat="server" />
<asp:Label id="Label8" runat="server" />
<asp:Button id="quitSearch" runat="server" />
<asp:Panel id="Panel4" runat="server" />
</form>
</body>
</html>
