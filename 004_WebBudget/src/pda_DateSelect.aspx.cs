/*
 * Lets a user pick a date on a calendar and returns to the calling page with it as the date query
 * value.
 */
using System;
using Allabex.Core;
using Allabex.Core.Functions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class pda_DateSelect : System.Web.UI.Page
{
    
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            try
            {
                this.Calendar1.SelectedDate = Convert.ToDateTime(Request["initial"]);
                this.Calendar1.VisibleDate = this.Calendar1.SelectedDate;
            }
            catch { }
            // The opener is kept in a hidden field so it survives the calendar's postback; a bad
            // initial value leaves the calendar's default.
            this.Opener.Value = Request["opener"];
        }
    }
    protected void Calendar1_SelectionChanged(object sender, EventArgs e)
    {
        string opener = this.Opener.Value;
        if (!IsLocalUrl(opener))
            opener = string.Empty;
        Response.Redirect(opener+"?date="+this.Calendar1.SelectedDate.ToShortDateString());
    }

    private static bool IsLocalUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return true;
        if (url.TrimStart() != url || url.StartsWith("//")) return false;
        foreach (char c in url)
            if (char.IsControl(c) || c == '\\') return false;
        int colon = url.IndexOf(':');
        int end = url.IndexOfAny(new[] { '/', '?', '#' });
        return colon < 0 || (end >= 0 && colon > end);
    }
}
