using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace WebBudget
{
    public partial class CustomErrMessage : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marked no-cache so a back navigation or a proxy never shows a message left over from
            // an earlier request.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // The "as" cast gives null when the session key is absent or holds a non-string, and
            // the label then renders empty.
            string mes = Session["CustomErrMessage"] as string;
            Label1.Text = mes;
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

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
}
}
