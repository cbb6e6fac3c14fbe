/*
 * Shows one message with an info or error icon. The m parameter picks the source of the text. Mode
 * "0" takes the txt query value, turns "_resh_" back into '#' and HTML-encodes it. Mode "1" takes
 * the posted txt and HTML-encodes it. Every other mode reads the text from WBCache by id and
 * clears the session entry with that id. Missing text falls back to a placeholder, and the markers
 * are stripped before display.
 */
using Allabex.Core;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Core.DomainObjects.Nodes;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebBudget;

public partial class FormShowMessage : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Image imMessage;
    protected System.Web.UI.WebControls.Label lbMessage;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
	/// <summary>
	/// Страница вывода сообщения.
	/// 2014-11-26
	/// </summary>	
	protected void Page_Load(object sender, EventArgs e)
	{
        this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        string mode = Utils.IsStringEmpty(Request.QueryString["m"]) ? "" : Request.QueryString["m"].Trim();
        string txt = "не извлечено сообщение";
        string id = Request.QueryString["id"];
        switch (mode)
        {
            case "0":
                txt = Request.QueryString["txt"];
                // An empty txt becomes an empty string, not the placeholder, because txt is not
                // null.
                txt = !Utils.IsStringEmpty(txt) ? HttpUtility.HtmlEncode(txt.Replace("_resh_","#")) : "";
                break;
            case "1":
                txt = HttpUtility.HtmlEncode(Request.Form["txt"]);
                break;
            case "2":
                // Mode "2" and the default branch do the same thing. The cached text is not
                // HTML-encoded.
                txt = WBCache.Get(Request.QueryString["id"]) as string;
                Session[id] = null;
                break;
            default:
                txt = WBCache.Get(Request.QueryString["id"]) as string;
                Session[id] = null;
                break;
        }

        if (txt == null)
            txt = "не извлечено сообщение";

        // The error icon appears only when the trimmed, lower-cased text starts with "#err#". For
        // example, "#ERR# Denied" gets the error icon and the label text " Denied". A marker found
        // elsewhere in the text still counts as info.
        bool isInfo = txt.Trim().ToLower().IndexOf("#err#") != 0;

        imMessage.ImageUrl = isInfo ? "images/info.png" : "images/error.jpg";

        // Only the exact forms "#err#", "#ERR#", "#msg#" and "#MSG#" are removed, so a mixed-case
        // marker such as "#Err#" stays in the shown text.
        lbMessage.Text = txt.Replace("#err#", "").Replace("#ERR#","").Replace("#msg#", "").Replace("#MSG#", "");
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
