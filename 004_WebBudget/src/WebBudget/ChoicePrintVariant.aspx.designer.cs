namespace WebBudget
{
  public partial class ChoicePrintVariant
  {
    protected global::System.Web.UI.WebControls.Panel pnContainer;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
  }
}
