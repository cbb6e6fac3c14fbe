/*
 * Login page. It sets the title, shows a notice read from a file beside the page, clears the
 * session, and passes the CryptoService warning message to client script as _sm.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Allabex.Core.MetaData;
using Allabex.Core;

namespace WebBudget
{
	public partial class LogIn : System.Web.UI.Page
	{
		protected global::System.Web.UI.WebControls.Literal pageTitle;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl infoLogin;
		protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        #region Web Form Designer generated code

        protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// Placeholders 0 to 3 join into 13.1.1.6515-13.02.00, and placeholder 4 puts the
			// ComplexName app setting at the front.
			this.pageTitle.Text = string.Format("::: {4}. Версия {0}-{1}{2}{3} :::\t\tРегистрация в системе.", 
                "13.1.1.6515",
                "13",
                ".02",
                ".00",
                System.Configuration.ConfigurationManager.AppSettings["ComplexName"]
            );
			this.infoLogin.InnerHtml = Utils.GetTextFromFile(Context.Server.MapPath("loginInfo.txt"));
			// Opening the login page drops every value stored in the current session.
			Session.RemoveAll();

            Page.ClientScript.RegisterArrayDeclaration("_sm",
                UtilsConvert.ConvertJsonNS(CryptoService.GetWarningMessageBeforeCertEnd)
                );
		}

		#endregion
	}
}
