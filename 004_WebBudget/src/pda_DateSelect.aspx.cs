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
            this.Opener.Value = Request["opener"];
        }
    }
    protected void Calendar1_SelectionChanged(object sender, EventArgs e)
    {
        Response.Redirect(this.Opener.Value+"?date="+this.Calendar1.SelectedDate.ToShortDateString());
    }
}
