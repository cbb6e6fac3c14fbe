<%@ Page Language="C#" Inherits="FormAnalitics" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<body>
<form id="form1" runat="server">
<igtbl:UltraWebGrid id="analiticGrid" runat="server" />
<asp:Button id="SetButton" runat="server" />
<asp:Button id="QuitButton" runat="server" />
<asp:Button id="SelectAllButton" runat="server" />
<asp:Button id="DeselectAllButton" runat="server" />
</form>
</body>
</html>
