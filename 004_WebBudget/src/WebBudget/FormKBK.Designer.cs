namespace WebBudget
{
    public partial class FormKBK
    {
        /// <summary>
        /// Form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
