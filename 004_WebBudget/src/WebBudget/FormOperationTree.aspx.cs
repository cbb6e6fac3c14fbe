/*
 * Shows an operations tree in a window that turns off caching and logs each time it opens. The
 * tree's content depends only on the oper query value, which is passed with the tree control to
 * OperationTree.Fill. Profile and ApplicationInstance give typed access to the current context.
 */
using System;

namespace WebBudget
{
    public class FormOperationTree : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree uwtTree;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            Logger.Info("Открыли форму дерева операций");
            string alias = Request.QueryString["alias"];
            // oper, rn, sc and dl must all be present in the query string, because calling
            // ToString on a missing value throws before the tree is filled. alias may be absent.
            string oper = Request.QueryString["oper"].ToString();
            string rn = Request.QueryString["rn"].ToString();
            string sc = Request.QueryString["sc"].ToString();
            string dl = Request.QueryString["dl"].ToString();
            // Only oper is passed on; OperationTree.Fill builds the nodes directly in uwtTree.
            OperationTree.Fill(oper, uwtTree);
        }

        #region Profile & ApplicationInstance

        /// <summary>
        /// Casts the request's profile to the default profile type.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion
    }
}
