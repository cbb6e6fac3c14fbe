public partial class pda_DateSelect {
    
    protected global::System.Web.UI.WebControls.Calendar Calendar1;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden Opener;
}
