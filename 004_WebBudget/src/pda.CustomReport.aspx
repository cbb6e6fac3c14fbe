<%@ Page Language="C#" Inherits="pda_CustomReport" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<html>
<body>
<form id="form1" runat="server">
<asp:HyperLink id="Back" runat="server" />
<asp:Label id="lblTitle" runat="server" />
<asp:PlaceHolder id="DOC" runat="server" />
<igchart:UltraChart id="UltraChart1" runat="server" />
</form>
</body>
</html>
