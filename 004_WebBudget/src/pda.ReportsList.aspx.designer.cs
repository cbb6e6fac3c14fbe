public partial class pda_ReportsList {
    
    protected global::System.Web.UI.WebControls.HyperLink hlBack;
    protected global::System.Web.UI.WebControls.PlaceHolder DOC;
}
