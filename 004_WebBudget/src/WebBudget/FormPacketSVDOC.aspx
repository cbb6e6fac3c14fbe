<%@ Page Language="C#" Inherits="WebBudget.FormPacketSVDOC" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Panel id="Panel2" runat="server" />
<asp:Button id="btPacket" runat="server" />
<asp:Label id="lbText" runat="server" />
<igtbl:UltraWebGrid id="uwg1" runat="server" />
</form>
</body>
</html>
