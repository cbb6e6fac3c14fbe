namespace WebBudget
{
    public partial class Pda_ControlPanel1
    {
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox tbDate1;
        protected global::System.Web.UI.WebControls.Button btRecalculate;
        protected global::System.Web.UI.WebControls.Label LabelToDate;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_F_IN1;
        protected global::System.Web.UI.WebControls.Label lbl_G_F_IN1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_M_IN1;
        protected global::System.Web.UI.WebControls.Label lbl_G_M_IN1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_INC1;
        protected global::System.Web.UI.WebControls.Label lbl_G_INC1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_S_INC1;
        protected global::System.Web.UI.WebControls.Label lbl_G_S_INC1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_EXP1;
        protected global::System.Web.UI.WebControls.Label lbl_G_EXP1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_S_EXP1;
        protected global::System.Web.UI.WebControls.Label lbl_G_S_EXP1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_S_LIM1;
        protected global::System.Web.UI.WebControls.Label lbl_G_S_LIM1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_O_LIM1;
        protected global::System.Web.UI.WebControls.Label lbl_G_O_LIM1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_F_OUT1;
        protected global::System.Web.UI.WebControls.Label lbl_G_F_OUT1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink_G_M_OUT1;
        protected global::System.Web.UI.WebControls.Label lbl_G_M_OUT1;
        protected global::System.Web.UI.WebControls.HyperLink HL_11_itemization;
        protected global::System.Web.UI.WebControls.HyperLink HL_12_itemization;
        protected global::System.Web.UI.WebControls.HyperLink HL_13_itemization;
        protected global::System.Web.UI.WebControls.HyperLink HL_14_itemization;
        protected global::System.Web.UI.WebControls.HyperLink HL_21_itemization;
        protected global::System.Web.UI.WebControls.HyperLink HL_32_itemization;
        protected global::System.Web.UI.WebControls.Literal NewsHTML;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
