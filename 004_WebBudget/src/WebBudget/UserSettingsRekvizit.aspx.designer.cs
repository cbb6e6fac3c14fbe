namespace WebBudget
{
    public partial class UserSettingsRekvizit
    {
        protected global::System.Web.UI.WebControls.Label lbUser;
        protected global::System.Web.UI.WebControls.TextBox tbFIO;
        protected global::System.Web.UI.WebControls.TextBox tbState;
        protected global::System.Web.UI.WebControls.TextBox tbTelephone;
        protected global::System.Web.UI.WebControls.Button btSave;
        protected global::System.Web.UI.WebControls.Button btCancel;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}
