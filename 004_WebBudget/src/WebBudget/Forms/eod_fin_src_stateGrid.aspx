<%@ Page Language="C#" Inherits="WebBudget.Forms.FormStateAnaliticHistory" %>
<html>
<body>
<form id="formStateAnalitic" runat="server">
<span id="PageTitle" runat="server"></span>
<input type="hidden" id="lotLink" runat="server" />
<asp:Label id="labelHistoryHead" runat="server" />
<asp:Panel id="panelStateHistory" runat="server">
<asp:GridView id="uwg" runat="server" AutoGenerateColumns="false">
<Columns>
<asp:BoundField DataField="LINK" />
<asp:BoundField DataField="DATE_CHANGE" />
<asp:BoundField DataField="STATE_OLD" />
<asp:BoundField DataField="STATE_NEW" />
<asp:BoundField DataField="USER_NAME" />
<asp:BoundField DataField="NOTE" />
<asp:ButtonField ButtonType="Button" />
</Columns>
</asp:GridView>
</asp:Panel>
</form>
</body>
</html>
