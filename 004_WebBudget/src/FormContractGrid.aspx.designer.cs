public partial class FormContractGrid
{
  protected global::System.Web.UI.HtmlControls.HtmlForm formContractGrid;
}
