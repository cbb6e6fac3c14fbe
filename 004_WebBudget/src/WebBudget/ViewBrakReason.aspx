<%@ Page Language="C#" Inherits="WebBudget.ViewBrakReason" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<igtbl:UltraWebGrid id="UltraWebGrid1" runat="server" />
</form>
</body>
</html>
