<%@ Page Language="C#" Inherits="WebBudget.Pda_ControlPanel" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="tbDate1" runat="server" />
<asp:Button id="btRecalculate" runat="server" OnClick="btRecalculate_Click" />
<asp:Label id="LabelToDate" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_f_in1" runat="server" /><asp:Label id="lbl_s_f_in1" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_f_out1" runat="server" /><asp:Label id="lbl_s_f_out1" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_inctgt1" runat="server" /><asp:Label id="lbl_s_inctgt1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_11_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_incoth1" runat="server" /><asp:Label id="lbl_s_incoth1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_12_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_exp1" runat="server" /><asp:Label id="lbl_s_exp1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_13_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_incu1" runat="server" /><asp:Label id="lbl_s_incu1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_14_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_ofr1" runat="server" /><asp:Label id="lbl_s_ofr1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_21_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_in1" runat="server" /><asp:Label id="lbl_s_in1" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_inc1" runat="server" /><asp:Label id="lbl_s_inc1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_32_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_a_exp1" runat="server" /><asp:Label id="lbl_s_a_exp1" runat="server" EnableViewState="false" /><asp:HyperLink id="HL_33_itemization" runat="server" EnableViewState="false" />
<asp:HyperLink id="HyperLink_s_out1" runat="server" /><asp:Label id="lbl_s_out1" runat="server" EnableViewState="false" />
<asp:Literal id="NewsHTML" runat="server" />
</form>
</body>
</html>
