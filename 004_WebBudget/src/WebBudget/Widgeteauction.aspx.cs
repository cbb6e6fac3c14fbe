/*
 * Renders a widget from the GZW_GET_AUCTION_COUNT_WIDGET stored procedure. The procedure's first
 * result table gives the title, and each row of the second becomes a table row with one label cell
 * per column. Any error is logged, and the page then renders whatever was built before the error.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

using Allabex.Core.Repmaker;



namespace WebBudget
{
    public class Widgeteauction : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlGenericControl wi_title;
        protected HtmlTable table;
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                DataSet ds = SqlCommon.ExecuteDataSet(String.Format("EXECUTE [dbo].[GZW_GET_AUCTION_COUNT_WIDGET]"));
                if (ds == null) { throw new Exception("Сервер не вернул данные"); }
                // Two result tables are needed: the first for the title and the second for the
                // rows.
                if (ds.Tables.Count < 2) { throw new Exception("Сервер не вернул данные (число таблиц < 2)"); }


                HtmlTable tbl = (HtmlTable)this.Page.FindControl("table") as HtmlTable;
                // Only the first row's TITLE value is used, and it is set as raw HTML.
                wi_title.InnerHtml = ds.Tables[0].Rows[0]["TITLE"].ToString();

                foreach (DataRow item in ds.Tables[1].Rows)
                {
                    var row = new HtmlTableRow();
                    // Cells follow the procedure's column order, so changing the column order in
                    // the procedure changes the table layout.
                    for (int i = 0; i < ds.Tables[1].Columns.Count; i++)
                    {
                        HtmlTableCell cell = new HtmlTableCell();
                        Label text = new Label();
                        text.Text = String.Format("{0}", item[i].ToString());
                        text.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
                        text.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                        cell.Controls.Add(text);
                        row.Cells.Add(cell);
                    }
                    tbl.Rows.Add(row);
                }
              
                
                

            }
            catch (Exception ex)
            {
                // The exception is only logged, so the response still succeeds and may show a
                // partly filled table.
                Logger.Error(String.Format("Ошибка при отрисовке виджета [{0}]", ex));
            }
        }



        protected new System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }

        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
    }
}
