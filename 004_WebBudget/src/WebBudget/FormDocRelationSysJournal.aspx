<%@ Page Language="C#" Inherits="WebBudget.FormDocRelationSysJournal" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<body>
<form id="form1" runat="server">
<asp:ImageButton id="btExit" runat="server" />
<asp:Label id="nameD" runat="server" />
<igtbl:UltraWebGrid id="uwg" runat="server" OnInitializeLayout="uwg_InitializeLayout" />
</form>
</body>
</html>
