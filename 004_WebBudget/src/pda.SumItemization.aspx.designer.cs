public partial class pda_SumItemization {
    
    protected global::System.Web.UI.WebControls.HyperLink hlBack;
    protected global::System.Web.UI.WebControls.PlaceHolder DOC;
}
