public partial class FormRedirect {
    
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
