<%@ Page Language="C#" Inherits="WebBudget.FormReportGroup" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbTitle" runat="server" />
<asp:ImageButton id="sep1" runat="server" />
<asp:ImageButton id="btUp" runat="server" />
<asp:ImageButton id="btDown" runat="server" />
<asp:ImageButton id="sep2" runat="server" />
<igtbl:UltraWebGrid id="uwg" runat="server" />
<asp:Button id="btExecute" runat="server" />
<asp:Button id="btExit" runat="server" />
</form>
</body>
</html>
