/*
 * Prepares the administrator login page. Each load first empties the session, so anything stored
 * by earlier pages is gone before login starts. The OK and About buttons are wired to client-side
 * script and never post back. When the browser supports cookies, the user, server, database and
 * connection-type fields are prefilled from the settings cookie. Finally the certificate-expiry
 * warning is published to the page script as the array "_sm".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace WebBudget
{
    public partial class FormAdminLogin : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.TextBox tbUser;
        protected System.Web.UI.WebControls.Image Image2;
        protected System.Web.UI.WebControls.TextBox tbPassword;
        protected System.Web.UI.WebControls.Image Image3;
        protected System.Web.UI.WebControls.TextBox tbServer;
        protected System.Web.UI.WebControls.Image Image4;
        protected System.Web.UI.WebControls.TextBox tbDataBase;
        protected System.Web.UI.WebControls.RadioButton sType0;
        protected System.Web.UI.WebControls.RadioButton sType1;
        protected System.Web.UI.WebControls.Button btOK;
        protected System.Web.UI.WebControls.Button btAbout;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //обнуляем все ранее созданные сессии
            HttpContext.Current.Session.RemoveAll();

            // The trailing "return false" stops the button from submitting the form, so the login
            // itself is done entirely by the client function LoginAdmin.
            btOK.Attributes["onclick"] = "LoginAdmin();return false";
            btAbout.Attributes["onclick"] = string.Format("ShowWin('{0}','О программе'); return false;", LoginManager.HTMLInfoApplication);

            if (Request.Browser.Cookies)
            {
                // When the settings cookie is absent, every text field is set to an empty string
                // and both radio buttons end up unchecked.
                HttpCookie settingsCookie = Request.Cookies[WBConst.COOKIE_NAME];
                tbUser.Text = settingsCookie == null ? "" : settingsCookie.Values["user"];
                tbServer.Text = settingsCookie == null ? "" : settingsCookie.Values["server"];
                tbDataBase.Text = settingsCookie == null ? "" : settingsCookie.Values["database"];
                // The stored sType value is compared with "0" and "1" separately, so any other
                // value or a missing key leaves both radio buttons unchecked.
                sType0.Checked = settingsCookie != null && Utils.IsStringsEqual(settingsCookie.Values["sType"], "0");
                sType1.Checked = settingsCookie != null && Utils.IsStringsEqual(settingsCookie.Values["sType"], "1");
            }            

            // The warning object is converted to JSON and emitted as a client-side array named
            // "_sm" for the login page script to read.
            ClientScript.RegisterArrayDeclaration("_sm", UtilsConvert.ConvertJsonNS(CryptoService.GetWarningMessageBeforeCertEnd));
        }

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
