<%@ Page Language="C#" Inherits="WebBudget.FormDocRelation" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebNavigator" TagPrefix="ignav" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:ImageButton id="sep1" runat="server" />
<asp:ImageButton id="btSysJ" runat="server" />
<asp:ImageButton id="btUnload" runat="server" />
<asp:Label id="NameDocumnet" runat="server" />
<ignav:UltraWebTree id="uwtTree" runat="server" />
</form>
</body>
</html>
