/*
 * Report page. The ten query values dt, rl, vl, dc, pn, pv, sl, tc, fd and m go unchanged, in that
 * order, to the Report constructor, and its model reaches client script as the JSON array
 * _reportModel. Responses are not cached.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Summary description for FormReport.
    /// </summary>
    public partial class FormReport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            String dt = Request.QueryString["dt"];
            String rl = Request.QueryString["rl"];
            String vl = Request.QueryString["vl"];
            String dc = Request.QueryString["dc"];
            String pn = Request.QueryString["pn"];
            String pv = Request.QueryString["pv"];
            String sl = Request.QueryString["sl"];
            String tc = Request.QueryString["tc"];
            String fd = Request.QueryString["fd"];
            String m = Request.QueryString["m"];
            // Any query value that is absent arrives here as null.
            Report report = new Report(dt, rl, vl, dc, pn, pv, sl, tc, fd, m);
            ClientScript.RegisterArrayDeclaration("_reportModel", UtilsConvert.ConvertJsonNS(report.Model));
        }
    }
}
