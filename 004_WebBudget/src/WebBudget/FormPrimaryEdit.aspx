<%@ Page Language="C#" Inherits="WebBudget.FormPrimaryEdit" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="Form1" runat="server">
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<asp:Panel id="pnContainer" runat="server" />
</form>
</body>
</html>
