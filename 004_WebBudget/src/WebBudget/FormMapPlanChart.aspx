<%@ Page Language="C#" Inherits="WebBudget.FormMapPlanChart" %>
<%@ Register TagPrefix="igchart" Namespace="Infragistics.WebUI.UltraWebChart" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="form1" runat="server">
<igchart:UltraChart id="exGraph" runat="server" />
</form>
</body>
</html>
