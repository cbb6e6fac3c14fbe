<%@ Page Language="C#" Inherits="LanvoNo.Procurement.UI.UserRegister" %>
<html>
<head id="Head1" runat="server"><title id="pageTitle" runat="server"></title></head>
<body>
<form id="formRegister" runat="server">
<asp:HyperLink id="linkDocQuickstart" runat="server" />
<asp:Label id="LabelRegInfo" runat="server" />
<asp:Panel id="panelStatus" runat="server">
<asp:DropDownList id="dropStatus" runat="server">
<asp:ListItem Value="0" Text="Физическое лицо" />
<asp:ListItem Value="1" Text="Юридическое лицо" />
<asp:ListItem Value="2" Text="Индивидуальный предприниматель" />
</asp:DropDownList>
<asp:Button id="ButtonStatus" runat="server" OnClick="ButtonStatus_Click1" />
</asp:Panel>
<asp:Panel id="panelForm" runat="server" Visible="false">
<asp:Panel id="panelLogin" runat="server" Visible="false">
<asp:TextBox id="textDesiredLogin" runat="server" />
<input type="hidden" id="hihLogin" runat="server" />
<asp:TextBox id="textPassword" runat="server" />
<asp:TextBox id="textPasswordConfirm" runat="server" />
</asp:Panel>
<asp:Panel id="panelPrivate" runat="server" Visible="false">
<asp:TextBox id="personName" runat="server" />
<asp:TextBox id="personInn" runat="server" />
<asp:TextBox id="personPhone" runat="server" />
<asp:TextBox id="personFax" runat="server" />
<asp:TextBox id="personEMail" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:CheckBox id="smp2" runat="server" />
</asp:Panel>
<asp:Panel id="panelOrganization" runat="server" Visible="false">
<asp:DropDownList id="pravForm" runat="server" EnableViewState="false" />
<asp:TextBox id="orgShortName" runat="server" />
<asp:TextBox id="orgName" runat="server" />
<asp:Label id="lbsmp" runat="server" />
<asp:CheckBox id="smp" runat="server" />
<table><tr>
<td id="Td1_1" runat="server"><asp:TextBox id="corgstatus" runat="server" /><input type="hidden" id="gosState" runat="server" /></td>
<td id="Td2_2" runat="server"></td>
</tr></table>
<asp:TextBox id="orgPhone" runat="server" />
<asp:TextBox id="orgFax" runat="server" />
<asp:TextBox id="orgEmail" runat="server" />
<asp:TextBox id="orgINN" runat="server" />
<asp:TextBox id="orgKPP" runat="server" />
<asp:TextBox id="orgBossFIO" runat="server" />
<asp:TextBox id="orgBossPosition" runat="server" />
</asp:Panel>
<asp:Panel id="panelBanks" runat="server">
<asp:TextBox id="bankAccount" runat="server" />
</asp:Panel>
<asp:Panel id="panelLegalAdress" runat="server" Visible="false">
<asp:Label id="LabelAdress" runat="server" />
<table><tr>
<td id="Td3" runat="server"><asp:TextBox id="clegaloksm" runat="server" /><input type="hidden" id="oksmCode" runat="server" /></td>
<td id="Td4" runat="server"><asp:TextBox id="legalAdrStr" runat="server" /></td>
</tr></table>
</asp:Panel>
<asp:Panel id="PanelMailAdress" runat="server" Visible="false">
<asp:TextBox id="mailAdrStr" runat="server" />
</asp:Panel>
<asp:Panel id="panelContact" runat="server" Visible="false">
<asp:TextBox id="contactFIO" runat="server" />
<asp:TextBox id="contactPosition" runat="server" />
<asp:TextBox id="contactPhone" runat="server" />
</asp:Panel>
<asp:Panel id="panelExtInfo" runat="server">
<asp:TextBox id="doverFIO" runat="server" />
</asp:Panel>
<asp:Button id="ButtonSave" runat="server" />
<input type="button" id="ButtonClear" runat="server" />
</asp:Panel>
<input type="hidden" id="hihShow" runat="server" />
<input type="hidden" id="cbankName_dicts" runat="server" />
<input type="hidden" id="orgStatus_dicts" runat="server" />
<input type="hidden" id="legalOKSM_dicts" runat="server" />
<input type="hidden" id="orgForm_dicts" runat="server" />
<input type="hidden" id="m_documentCode" runat="server" />
<input type="hidden" id="sign" runat="server" />
<input type="hidden" id="signString" runat="server" />
<input type="hidden" id="userType" runat="server" />
<input type="hidden" id="userDoc" runat="server" />
<input type="hidden" id="userPwd" runat="server" />
<input type="hidden" id="sost" runat="server" />
</form>
</body>
</html>
