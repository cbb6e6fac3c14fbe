<%@ Page Language="C#" Inherits="VALSANO.Procurement.UI.Pages.FormLoginAdd" %>
<html>
<head><title></title></head>
<body>
<form id="UserRegisterForm" runat="server">
<asp:Panel id="panelForm" runat="server">
<asp:Panel id="panelLogin" runat="server">
<asp:TextBox id="textDesiredLogin" runat="server" />
<input type="hidden" id="hihLogin" runat="server" />
<asp:TextBox id="textPassword" runat="server" />
<asp:TextBox id="textPasswordConfirm" runat="server" />
</asp:Panel>
<asp:Panel id="panelLegalAdress" runat="server">
<table>
<tr id="divBuyer" runat="server"><td><asp:DropDownList id="slBuyer" runat="server" /></td></tr>
<tr id="divBuyerPodv" runat="server"><td><asp:DropDownList id="slBuyerPodv" runat="server" /></td></tr>
</table>
<asp:TextBox id="userfio" runat="server" />
<asp:TextBox id="dolzh" runat="server" />
<asp:TextBox id="phone" runat="server" />
<asp:TextBox id="email" runat="server" />
</asp:Panel>
<asp:Button id="ButtonSave" runat="server" />
</asp:Panel>
<input type="hidden" id="ddl2link" runat="server" />
<input type="hidden" id="ddl3link" runat="server" />
<input type="hidden" id="ddl4link" runat="server" />
</form>
</body>
</html>
