namespace WebBudget
{
    public partial class FormDocRelationSysJournal
    {
        protected global::System.Web.UI.WebControls.ImageButton btExit;
        protected global::System.Web.UI.WebControls.Label nameD;
        protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
