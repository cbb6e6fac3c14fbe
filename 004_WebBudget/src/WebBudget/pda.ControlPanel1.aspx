<%@ Page Language="C#" Inherits="WebBudget.Pda_ControlPanel1" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="tbDate1" runat="server" />
<asp:Button id="btRecalculate" runat="server" OnClick="btRecalculate_Click" />
<asp:Label id="LabelToDate" runat="server" />
<asp:HyperLink id="HyperLink_G_F_IN1" runat="server" />
<asp:Label id="lbl_G_F_IN1" runat="server" />
<asp:HyperLink id="HyperLink_G_M_IN1" runat="server" />
<asp:Label id="lbl_G_M_IN1" runat="server" />
<asp:HyperLink id="HyperLink_G_INC1" runat="server" />
<asp:Label id="lbl_G_INC1" runat="server" />
<asp:HyperLink id="HyperLink_G_S_INC1" runat="server" />
<asp:Label id="lbl_G_S_INC1" runat="server" />
<asp:HyperLink id="HyperLink_G_EXP1" runat="server" />
<asp:Label id="lbl_G_EXP1" runat="server" />
<asp:HyperLink id="HyperLink_G_S_EXP1" runat="server" />
<asp:Label id="lbl_G_S_EXP1" runat="server" />
<asp:HyperLink id="HyperLink_G_S_LIM1" runat="server" />
<asp:Label id="lbl_G_S_LIM1" runat="server" />
<asp:HyperLink id="HyperLink_G_O_LIM1" runat="server" />
<asp:Label id="lbl_G_O_LIM1" runat="server" />
<asp:HyperLink id="HyperLink_G_F_OUT1" runat="server" />
<asp:Label id="lbl_G_F_OUT1" runat="server" />
<asp:HyperLink id="HyperLink_G_M_OUT1" runat="server" />
<asp:Label id="lbl_G_M_OUT1" runat="server" />
<asp:HyperLink id="HL_11_itemization" runat="server" />
<asp:HyperLink id="HL_12_itemization" runat="server" />
<asp:HyperLink id="HL_13_itemization" runat="server" />
<asp:HyperLink id="HL_14_itemization" runat="server" />
<asp:HyperLink id="HL_21_itemization" runat="server" />
<asp:HyperLink id="HL_32_itemization" runat="server" />
<asp:Literal id="NewsHTML" runat="server" />
</form>
</body>
</html>
