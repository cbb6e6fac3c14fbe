public partial class FormSelectedReports {
    
    protected global::System.Web.UI.WebControls.Label lbText;
    protected global::Infragistics.WebUI.UltraWebTab.UltraWebTab uwta;
}
