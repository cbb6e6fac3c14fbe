public partial class pda_Dictionary {
    
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden type;
    protected global::System.Web.UI.WebControls.TextBox filt;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden Opener;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden pagest;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden varn;
    protected global::System.Web.UI.WebControls.PlaceHolder DOC;
    protected global::System.Web.UI.WebControls.PlaceHolder phPaging;
}
