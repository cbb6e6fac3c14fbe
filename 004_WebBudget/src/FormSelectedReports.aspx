<%@ Page Language="C#" Inherits="FormSelectedReports" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebTab" TagPrefix="igtab" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<asp:Label id="lbText" runat="server" />
<asp:Button id="downloadURL" runat="server" OnClick="downloadURL_Click" />
<igtab:UltraWebTab id="uwta" runat="server" />
</form>
</body>
</html>
