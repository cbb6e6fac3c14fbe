<%@ Page Language="C#" Inherits="WebBudget.FormAzAccState" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form2" runat="server">
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<asp:Panel id="pnContainer" runat="server" />
<asp:Button id="btForPostBackForExportToExcel" runat="server" OnClick="btForPostBackForExportToExcel_Click" />
<asp:Panel id="uwg_fundament" runat="server">
<igtbl:UltraWebGrid id="uwg" runat="server" />
</asp:Panel>
</form>
</body>
</html>
