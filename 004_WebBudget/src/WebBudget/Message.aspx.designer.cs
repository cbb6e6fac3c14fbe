namespace WebBudget
{
  public partial class Message
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
  }
}
