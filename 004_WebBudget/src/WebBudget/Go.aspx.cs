/*
 * Signs the posted user in when no one is logged in, then redirects to the query-string target
 * with the user's complex mask appended as cc. The target must first pass IsLocalUrl.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace WebBudget
{
    public partial class Go : System.Web.UI.Page
    {
        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Disabling caching makes each visit run the login and redirect again.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string user = Request.Form["u"].Trim();
            string pass = Request.Form["p"].Trim();
            string redirect = Request.QueryString["r"].Trim();

            // Checked before login, so a rejected target throws before the credentials are used.
            if (!IsLocalUrl(redirect))
                throw new Exception("Недопустимый адрес перенаправления.");

            //если текущий пользователь не авторизован то авторизуем
            if (UserID.Current == null || Utils.IsStringEmpty(UserID.Current.Name))
                LoginManager.Login(user, pass, Request.Url.AbsoluteUri.Split(new string[] { "Go.aspx" }, StringSplitOptions.None)[0]);

            //определяем ограничения пользователя по маске
            string mask = UsersSettings.GetObjPropValue("NASTR_USER_COMPLEX_MASK", "int_value", 0); //значение идентификатора комплекса
            // A zero setting is sent as the literal text null.
            mask = Utils.IsStringsEqual(mask,0) ? "null" : mask; //если равно нулю то маска устанавливает null

            //добавляем к адресу для перенаправления идентификатор комплекса
            Logger.Info(string.Format("Перенаправление от GO?{0}", redirect));
            // For mask 5, "/rep.aspx" becomes "/rep.aspx?cc=5" and "/rep.aspx?x=1" becomes
            // "/rep.aspx?x=1&cc=5".
            redirect += (redirect.IndexOf("?") == -1 ? "?cc=" : "&cc=") + mask;

            //перекидываем куда нужно
            Response.Redirect(redirect);
        }

        private bool IsLocalUrl(string url)
        {
            // These prefixes are rejected up front because browsers may read them as a link to
            // another host.
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
                return false;
            if (!uri.IsAbsoluteUri)
                return true;
            // Absolute URLs pass only when scheme, host and port match the current request,
            // ignoring case.
            return Uri.Compare(uri, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
