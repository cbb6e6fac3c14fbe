/*
 * Sends a cached file to the browser as a download. The id query value selects two cache entries:
 * id plus filepath gives the server path, and id plus filename gives the name, which is
 * URI-escaped into the attachment header.
 */
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Allabex.Core.Configuration;

public partial class GetFile : System.Web.UI.Page
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected new void Page_Load(object sender, System.EventArgs e)
    {
        string id = Request.QueryString["id"];
        string filePath = WebBudget.WBCache.Get(id + "filepath") as string;
        string fileName = WebBudget.WBCache.Get(id + "filename") as string;

        HttpContext.Current.Response.Clear();
        HttpContext.Current.Response.ContentType = "file";
        HttpContext.Current.Response.HeaderEncoding = System.Text.Encoding.UTF8;
        HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + Uri.EscapeUriString(fileName));
        HttpContext.Current.Response.WriteFile(filePath);
        // Response.End stops the request here, so no page markup follows the file bytes.
        HttpContext.Current.Response.End();
    }
} 
