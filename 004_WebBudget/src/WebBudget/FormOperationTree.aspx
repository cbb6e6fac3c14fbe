<%@ Page Language="C#" Inherits="WebBudget.FormOperationTree" %>
<%@ Register TagPrefix="ignav" Namespace="Infragistics.WebUI.UltraWebNavigator" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<ignav:UltraWebTree id="uwtTree" runat="server" />
</form>
</body>
</html>
