<%@ Page Language="C#" Inherits="WebBudget.FormMapInpayments" %>
<%@ Register TagPrefix="igchart" Namespace="Infragistics.WebUI.UltraWebChart" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<igchart:UltraChart id="exGraph1" runat="server" />
</form>
</body>
</html>
