public partial class pda_Diagram {
    
    protected global::System.Web.UI.WebControls.HyperLink hlBack;
    protected global::System.Web.UI.WebControls.Label lblTitle;
    protected global::Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
    protected global::System.Web.UI.WebControls.PlaceHolder ctypes;
    protected global::System.Web.UI.WebControls.PlaceHolder pers;
}
