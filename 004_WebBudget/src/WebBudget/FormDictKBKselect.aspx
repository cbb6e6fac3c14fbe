<%@ Page Language="C#" Inherits="WebBudget.FormDictKBKselect" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
<asp:Button id="btBK" runat="server" />
<asp:Button id="btAddon" runat="server" />
<asp:Panel id="pnGrid" runat="server">
<asp:ImageButton id="ibBegin" runat="server" />
<asp:ImageButton id="ibPrev" runat="server" />
<asp:TextBox id="tbPageNumber" runat="server" />
<asp:ImageButton id="ibNext" runat="server" />
<asp:ImageButton id="ibEnd" runat="server" />
<asp:Label id="lbCurrentPage" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:Label id="lbTotalPages" runat="server" />
<asp:Label id="lbTotalCountRecords" runat="server" />
<asp:ImageButton id="ibSave" runat="server" />
<asp:ImageButton id="ibFilter" runat="server" />
<asp:Label id="captFilt" runat="server" />
<igtbl:UltraWebGrid id="uwgDictionary" runat="server" />
</asp:Panel>
<asp:Panel id="pnControls" runat="server" />
<asp:Button id="btExecute" runat="server" />
</form>
</body>
</html>
