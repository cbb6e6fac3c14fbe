/*
 * Server side of the KBK form; the load handler only switches off caching so each visit reloads
 * the page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Summary description for KBK.
    /// </summary>
    public partial class FormKBK : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }
    }
}
