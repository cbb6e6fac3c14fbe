<%@ Page Language="C#" Inherits="WebBudget.FormMaps" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Button id="Button2" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:ImageButton id="imDate" runat="server" />
<asp:Label id="lbDate" runat="server" />
<asp:ImageButton id="btPlanD" runat="server" />
<asp:ImageButton id="btPlanR" runat="server" />
<asp:ImageButton id="btInpayments" runat="server" />
<asp:ImageButton id="btMonitoring" runat="server" />
<asp:ImageButton id="btSettings" runat="server" />
<asp:ImageButton id="btExit" runat="server" />
<asp:Label id="NameMap" runat="server" />
<asp:Image id="MapImg" runat="server" />
<igtbl:UltraWebGrid id="uwg" runat="server" />
<asp:Label id="KoordXY" runat="server" />
</form>
</body>
</html>
