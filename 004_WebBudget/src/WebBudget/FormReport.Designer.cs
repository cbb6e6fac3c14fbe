namespace WebBudget
{
    public partial class FormReport
    {
        /// <summary>
        /// Form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
