namespace WebBudget
{
    public partial class FormDispenseSplit
    {
        /// <summary>
        /// Form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
