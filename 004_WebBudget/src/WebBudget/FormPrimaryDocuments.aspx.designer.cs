namespace WebBudget {
    
    
    public partial class FormPrimaryDocuments {
        
        protected global::System.Web.UI.HtmlControls.HtmlTable table;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
