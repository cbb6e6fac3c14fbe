<%@ Page Language="C#" Inherits="WebBudget.FormMapDetails" %>
<%@ Register TagPrefix="igtab" Namespace="Infragistics.WebUI.UltraWebTab" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="lbText" runat="server" />
<igtab:UltraWebTab id="uwta" runat="server">
<Tabs>
<igtab:Tab />
<igtab:Tab />
<igtab:Tab />
</Tabs>
</igtab:UltraWebTab>
</form>
</body>
</html>
