/*
 * Preselects the two radio lists of a diagram settings page from nastr.xml in the user's MAPCHART
 * folder by reading its name/value rows. The lists are left untouched when the folder, the file or
 * its rows are missing.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;

public class SelectDiagramType : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.WebControls.Label Label1;
    protected System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
    protected System.Web.UI.WebControls.Label Label2;
    protected System.Web.UI.WebControls.RadioButtonList RadioButtonList2;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile) base.Context.Profile;
        }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax) this.Context.ApplicationInstance;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

        string nastrFile = string.Format(@"{0}\MAPCHART",WebBudget.PathProvider.Current.UserPhisical);

        if (!System.IO.Directory.Exists(nastrFile) || !System.IO.File.Exists(nastrFile + @"\nastr.xml"))
        {
            return;
        }

        DataSet ds = new DataSet();
        ds.ReadXml(nastrFile + @"\nastr.xml");
        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            // A later matching row overwrites an earlier one, so the last diagramType or capacity
            // row in the file wins.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (row["name"].ToString().Trim() == "diagramType")
                {
                    // diagramType is stored 1-based, so a value of 2 selects index 1, the second
                    // item.
                    RadioButtonList1.SelectedIndex = Convert.ToInt32(row["value"]) - 1;
                }
                if (row["name"].ToString().Trim() == "capacity")
                {
                    // capacity is used directly as a 0-based index, so a value of 0 selects the
                    // first item.
                    RadioButtonList2.SelectedIndex = Convert.ToInt32(row["value"]);
                }
            }
        }
    }
}
