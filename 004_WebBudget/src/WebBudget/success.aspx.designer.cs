namespace WebBudget
{
    public partial class success
    {
        protected global::System.Web.UI.WebControls.Button btClose;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
