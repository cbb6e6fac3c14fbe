namespace WebBudget {
    
    
    public partial class Migrated_Error {
        
        protected global::System.Web.UI.WebControls.Label lbError;
        
        protected global::System.Web.UI.WebControls.Button btClose;
        
        protected global::System.Web.UI.WebControls.Button btBack;
        
        protected global::System.Web.UI.WebControls.DataGrid dg;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
