namespace WebBudget
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Infragistics.WebUI.UltraWebGrid;
    using Infragistics.WebUI.Shared;



    public class DocWait : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected System.Web.UI.WebControls.Label lbStatus;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile) base.Context.Profile;
            }
        }
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax) this.Context.ApplicationInstance;
            }
        }

        /// <summary>
        /// Passes the rn query value unchanged to DocSave.aspx. If rn is missing, the target gets
        /// an empty "rn=". Response.Redirect(string) ends the current response, so nothing after it
        /// runs.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string rn = Request.QueryString["rn"];
            Response.Redirect("DocSave.aspx?rn=" + rn);
        }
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
