<%@ Page Language="C#" Inherits="UserManagerViewForm" %>
<html>
<head runat="server"><title id="pageTitle" runat="server"></title></head>
<body>
<form id="formRegisterview" runat="server">
<asp:Table id="Table1" runat="server">
<asp:TableRow id="reg_data" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="login" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="date" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="sost" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="org_data" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="prav_form" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="Name_org" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="name_org_kr" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="status_gos" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="phone_org" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="fax_org" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="email_org" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="inn_org" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="kpp" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="fio_ruk" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="dol_ruk" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="doc" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="tel_ruk" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="info" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="lich_data" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="FIO" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="inn" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="phone" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="fax" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="Email" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="pasport" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="pasport_seria" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="pasport_number" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="date_vydach" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="kem_vyd" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="reg_adr" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="kod_oksm" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="oksm_name" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="adr" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="Post_adr" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="adr_str" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="kont_face" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="fio_kont" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="dol_kont" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="tel_kont" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="bank_rekv" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="bank" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="rs" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="dopInfo" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
<asp:TableRow id="doverInfo" runat="server"><asp:TableCell runat="server" /><asp:TableCell runat="server" /></asp:TableRow>
</asp:Table>
<asp:Label id="labelName" runat="server" />
<asp:Label id="labelMethod" runat="server" />
<asp:Label id="labelBuyer" runat="server" />
<asp:Label id="labelProdCount" runat="server" />
<asp:Label id="labelProdPlace" runat="server" />
<asp:Label id="labelProdDate" runat="server" />
<asp:Label id="labelLotCount" runat="server" />
<asp:Label id="labelRegValue" runat="server" />
<asp:Label id="labelStartValue" runat="server" />
<asp:Label id="labelDocumentState" runat="server" />
<asp:Label id="labelOperatorInfo" runat="server" />
<asp:Label id="labelSiteTimeTable" runat="server" />
<asp:Label id="labelClickCount" runat="server" />
<input type="hidden" id="hihPwdChangeCode" runat="server" />
<input type="hidden" id="sign" runat="server" />
<input type="hidden" id="signString" runat="server" />
<input type="hidden" id="pwd" runat="server" />
<input type="hidden" id="link" runat="server" />
<input type="hidden" id="status" runat="server" />
<input type="hidden" id="keyIP" runat="server" />
<asp:Panel id="pnlPwdChangeInfo" runat="server" Visible="false"><asp:Label id="pwdChangeInfo" runat="server" /><asp:Button id="btnShowPwdEcp" runat="server" /></asp:Panel>
<asp:Panel id="pwdChange" runat="server">
<asp:TextBox id="textPassword" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator id="requiredPassword" runat="server" ControlToValidate="textPassword" />
<asp:RegularExpressionValidator id="pwdMask" runat="server" ControlToValidate="textPassword" />
<asp:TextBox id="textPasswordConfirm" runat="server" TextMode="Password" />
<asp:CompareValidator id="comparePasswords" runat="server" ControlToValidate="textPasswordConfirm" ControlToCompare="textPassword" />
</asp:Panel>
<div id="nonregister" runat="server"><asp:Button id="btnSetLogin" runat="server" /></div>
<div id="noncorrect" runat="server"><asp:Button id="btnSetProblem" runat="server" /></div>
<div id="delete" runat="server"><asp:Button id="btnDeleteUser" runat="server" /></div>
<div id="stopregister" runat="server"><asp:Button id="btnStopRegister" runat="server" /></div>
<div id="startregister" runat="server"><asp:Button id="btnStartRegister" runat="server" /></div>
<div id="sentRegMail" runat="server"><asp:Button id="btnSentMailReg" runat="server" /></div>
<asp:Button id="btnChangePwd" runat="server" OnClick="btnChangePwd_Click" />
</form>
</body>
</html>
