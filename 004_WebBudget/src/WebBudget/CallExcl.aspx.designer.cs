namespace WebBudget
{
  public partial class CallExcl
  {
    protected global::System.Web.UI.WebControls.Label lbObj;
    protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    protected global::System.Web.UI.WebControls.Label Label1;
  }
}
