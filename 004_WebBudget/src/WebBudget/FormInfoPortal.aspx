<%@ Page Language="C#" Inherits="WebBudget.FormInfoPortal" %>
<html>
<body>
<form id="form1" runat="server">
<asp:ScriptManager id="myScriptManager" runat="server" />
<asp:ImageButton id="ibShowDocuments" runat="server" />
<asp:ImageButton id="ibNavigator" runat="server" />
<asp:ImageButton id="ibNastr" runat="server" />
<asp:ImageButton id="ibMessage" runat="server" />
<asp:ImageButton id="ibExit" runat="server" />
<asp:Label id="lbUserInfo" runat="server" />
<asp:Label id="lbDate" runat="server" />
<asp:Panel id="pnNews" runat="server">
<asp:Label id="lbBlockNewsName" runat="server" />
<asp:ImageButton id="refreshNews" runat="server" OnClick="refreshNews_Click" />
<asp:ImageButton id="settingsNews" runat="server" />
<asp:UpdatePanel id="blockNews" runat="server"><ContentTemplate>
<asp:Panel id="pnGridNews" runat="server" />
</ContentTemplate></asp:UpdatePanel>
</asp:Panel>
<asp:Panel id="pnAccs" runat="server">
<asp:Label id="lbBlockAccsName" runat="server" />
<asp:ImageButton id="refreshAccs" runat="server" />
<asp:ImageButton id="settingsAccs" runat="server" />
<asp:UpdatePanel id="blockAccs" runat="server"><ContentTemplate>
<asp:Panel id="pnGridAccs" runat="server" />
</ContentTemplate></asp:UpdatePanel>
</asp:Panel>
</form>
</body>
</html>
