/*
 * Handles handheld login. Each load clears the session, and a postback authenticates the typed
 * user against the configured server and database. On success the page stores screen and browser
 * values from hidden fields in cookies when the browser supports them. It then redirects to one of
 * two control panel pages, chosen by the user's panel type. On failure it shows the error text,
 * and on first load it fills the user name from a cookie.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	public class Pda_LogIn : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		protected Literal pageTitle;
		protected HtmlInputHidden ScrWidth;
		protected HtmlInputHidden ScrHeight;
		protected HtmlInputHidden ServerUrl;
		protected HtmlInputHidden Browser;
		protected TextBox tbUser;
		protected TextBox tbPassword;
		protected Button btOk;
		protected Literal lbInfo;
		protected HtmlForm WebBudgetAuth;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			{
				pageTitle.Text =
					String.Format(
						"::: АРМ Руководителя. Версия {0}-{1}{2}{3} :::\t\tРегистрация в системе.",
						"2.2.0.0", "059", ".00",
						".00");
			}
			Logger.Info("Запуск сессии.");

			HttpBrowserCapabilities browser = Request.Browser;

			// The session is cleared on every load, postbacks included, so any earlier login state
			// is gone before Authorize runs.
			HttpContext.Current.Session.RemoveAll();

			if (Page.IsPostBack)
			{
				// An empty return value means the login succeeded.
				string strErrLogin = Authorize(tbUser.Text, tbPassword.Text, ServerUrl.Value.Trim());

				if (string.IsNullOrEmpty(strErrLogin))
				{
					if (Request.Browser.Cookies)
					{
						Response.SetCookie(new HttpCookie("ScrWidth", ScrWidth.Value));
						Response.SetCookie(new HttpCookie("ScrHeight", ScrHeight.Value));
						Response.SetCookie(new HttpCookie("Browser", Browser.Value));
					}
					//
					if (UserID.Current.ControlPanelType == 0)
					{
						Response.Redirect("pda.ControlPanel.aspx");
					}
					else
					{
						Response.Redirect("pda.ControlPanel1.aspx");
					}
				}
				else
				{
					lbInfo.Text = strErrLogin;
				}
			}

			if (Request.Browser.Cookies && !IsPostBack)
			{
					HttpCookie ck = Request.Cookies[WBConst.COOKIE_NAME];
					tbUser.Text = (ck != null) ? ck.Values["user"] : "";
			}

			// Password mode keeps the field masked, and the typed value is not sent back on
			// postback.
			tbPassword.TextMode = TextBoxMode.Password;
		}

		/// <summary>
		/// The name and password are trimmed before login. A QueryResult with a negative Result
		/// returns its Message, one with zero or more returns an empty string, and any other result
		/// object is turned into text.
		/// </summary>
		public string Authorize(string name, string pass, string realServerAddress)
		{
			string serv = ConfigurationManager.AppSettings["server"];
			string dbName = ConfigurationManager.AppSettings["database"];

			bool cacheSchemas = Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheSchemas"], "yes");
			bool cacheDicts = Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheDicts"], "yes");
			bool cacheToolBars = Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheToolBars"], "yes");

			object result = LoginManager.Login(name.Trim(), pass.Trim(), dbName, serv, realServerAddress, "1", false);
			Allabex.Webservice.Lib.QueryResult qr = result as Allabex.Webservice.Lib.QueryResult;
			return qr == null ? result.ToString() : (qr.Result < 0 ? qr.Message : "");
		}

        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return ((ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
	}

}
