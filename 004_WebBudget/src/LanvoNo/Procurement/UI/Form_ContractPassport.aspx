<%@ Page Language="C#" Inherits="LanvoNo.Procurement.UI.FormContractPassport" %>
<html>
<head><title></title></head>
<body>
<div id="pageTitle" runat="server"></div>
<asp:Label id="ReportDate" runat="server" />
<asp:Label id="ContractName" runat="server" />
<asp:Label id="ContractSubj" runat="server" />
<asp:Label id="ContractGrbs" runat="server" />
<asp:Label id="ContractCustomer" runat="server" />
<asp:Label id="ContractPerformer" runat="server" />
<asp:Label id="ContractAmount" runat="server" />
<asp:Label id="ContractDateOrder" runat="server" />
<asp:Label id="ContractWayOrdering" runat="server" />
<asp:Label id="ContractFinanseSource" runat="server" />
<asp:Label id="ContractClaimNumber" runat="server" />
<asp:Label id="ContractAvanse" runat="server" />
<asp:Label id="stageReportDate" runat="server" />
<asp:Label id="stageContractNumber" runat="server" />
<asp:Label id="d_to_cord" runat="server" />
<asp:Label id="d_ret_cord" runat="server" />
<asp:Label id="d_ok_cord" runat="server" />
<asp:Label id="d_to_otv" runat="server" />
<asp:Label id="d_ret_otv" runat="server" />
<asp:Label id="d_ok_otv" runat="server" />
<asp:Label id="d_to_see" runat="server" />
<asp:Label id="d_ret_see" runat="server" />
<asp:Label id="d_ok_see" runat="server" />
<asp:Label id="d_to_fin" runat="server" />
<asp:Label id="d_ret_fin" runat="server" />
<asp:Label id="d_ok_fin" runat="server" />
<asp:Label id="d_to_zak" runat="server" />
<asp:Label id="d_ret_zak" runat="server" />
<asp:Label id="d_ok_zak" runat="server" />
<asp:Label id="proc_begin_date" runat="server" />
<asp:Label id="proc_end_date" runat="server" />
<asp:Label id="zbp_sum" runat="server" />
<asp:Label id="zbp_d_form" runat="server" />
<asp:Label id="zbp_d_vkl" runat="server" />
<asp:Label id="zbp_d_min" runat="server" />
<asp:Label id="zbp_s_min" runat="server" />
<asp:Label id="zbp_d_grbs" runat="server" />
<asp:Label id="zbp_s_grbs" runat="server" />
<asp:Label id="resultsum" runat="server" />
<table id="kbk"><% for (int i = 0; kbkCode != null && i < kbkCode.Length; i++) { %>
<tr><td><%: kbkCode[i] %></td><td><%: i < kbkName.Length ? kbkName[i] : "" %></td><td><%: i < kbkSumm.Length ? kbkSumm[i] : "" %></td></tr><% } %>
</table>
<table id="prod"><% for (int i = 0; prodName != null && i < prodName.Length; i++) { %>
<tr><td><%: i < prodInc.Length ? prodInc[i] : "" %></td><td><%: prodName[i] %></td><td><%: i < prodIzm.Length ? prodIzm[i] : "" %></td><td><%: i < prodCount.Length ? prodCount[i] : "" %></td></tr><% } %>
</table>
</body>
</html>
