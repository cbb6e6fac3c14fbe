namespace WebBudget
{
    public partial class widget
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl wi_title;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
