/*
 * Code-behind whose only server work is to mark every response as not cacheable, so the browser
 * asks for the page again each time.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Summary description for BoSelect.
    /// </summary>
    public partial class BoSelect : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }
    }
}
