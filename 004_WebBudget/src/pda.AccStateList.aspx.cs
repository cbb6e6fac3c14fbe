/*
 * Lists account-state documents on a handheld page. It points the back link at the control panel
 * that matches the user's type, then adds one linked icon for each row that dbo.LIST returns for
 * DOCUMENTS_ACCSTATE. Each icon opens pda.AccState.aspx, with the row's link passed as varn.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;


public partial class pda_AccStateList : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.PlaceHolder DOC;
    protected System.Web.UI.WebControls.HyperLink hlBack;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Type 0 goes back to pda.ControlPanel.aspx, and any other value goes to
        // pda.ControlPanel1.aspx.
        if (WebBudget.UserID.Current.ControlPanelType == 0)
        {
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";
        }
        else
        {
            hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
        }
        string sql_alldocsgroup = @"exec dbo.LIST @cObjCode='DOCUMENTS_ACCSTATE',@RID=null";
        DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(sql_alldocsgroup);
        // A null or empty result leaves the placeholder with no items and no trailing breaks.
        if ((ds == null) || (ds.Tables.Count == 0)) return;
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            string strTemp = String.Format(@"<span style='{2}'><a href='pda.AccState.aspx?varn={0}' style='display:block;text-align:center;width:100px;height:120px'><img src='images/acc_state.jpg'><br />{1}</a></span>", dr["link"], dr["name"],"float:left");
            DOC.Controls.Add(new LiteralControl(strTemp));
        }
        // The line breaks push the content that follows below the floated icons.
        DOC.Controls.Add(new LiteralControl("<BR /><BR /><BR /><BR /><BR /><BR />"));


    }

}
