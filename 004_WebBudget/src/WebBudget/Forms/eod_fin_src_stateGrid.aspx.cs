/*
 * Shows a change history for the record passed as dl. Page_Load stores dl in a hidden field and
 * appends the HTML-encoded name parameter to the heading; it then binds the grid and sets the page
 * title. BindDataToGrid calls GZW_CHANGE_DOC_MODE in get mode and keeps its first table as head
 * data and its second as grid rows. FillAuctionRequisites reads that head table, so it must run
 * after the binding.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WebBudget;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace WebBudget.Forms
{
    public class FormStateAnaliticHistory : System.Web.UI.Page
    {
        private DataTable m_headInfoTable;
        private DataTable m_listInfoTable;

        protected System.Web.UI.HtmlControls.HtmlGenericControl PageTitle;
        protected System.Web.UI.WebControls.Label labelHistoryHead;
        protected System.Web.UI.WebControls.GridView uwg;
        protected System.Web.UI.HtmlControls.HtmlInputHidden lotLink;
        protected System.Web.UI.WebControls.Panel panelStateHistory;
        protected System.Web.UI.HtmlControls.HtmlForm formStateAnalitic;

        protected void Page_Load(object sender, EventArgs e)
        {
            lotLink.Value = Request.Params["dl"];
            labelHistoryHead.Text += " " + HttpUtility.HtmlEncode(Request.Params["name"]);
            BindDataToGrid();
            FillAuctionRequisites();
        }

        /// <summary>
        /// Напольнение грида данными
        /// </summary>
        private void BindDataToGrid()
        {
            try
            {
                SqlParameter parametr = new SqlParameter("@nLink", lotLink.Value);
                SqlParameter parametr2 = new SqlParameter("@cMode", "get");
                SqlParameter[] cmdPars = { parametr, parametr2 };
                //Для отображения кода ЭЦП документа указывыается колнка link в процедуре, так как основному гриду (uwg).
                DataSet dataSet = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_CHANGE_DOC_MODE", 10000, cmdPars);
                m_listInfoTable = dataSet.Tables[1];
                m_headInfoTable = dataSet.Tables[0];               
                // Column 0 is visible only during DataBind so that its cells receive their text
                // for the loop below; it is hidden again before rendering.
                uwg.Columns[0].Visible = true;
                uwg.DataSource = m_listInfoTable;
                uwg.DataBind();
                for (int i = 0; i < uwg.Rows.Count; i++)
                {
                    (uwg.Rows[i].Cells[6].Controls[0] as System.Web.UI.WebControls.Button).Attributes["onclick"] = "GetEcpAnlitCode(" + uwg.Rows[i].Cells[0].Text + "); return false;";
                }
                uwg.Columns[0].Visible = false; 
            }
            catch (System.Data.SqlClient.SqlException x)
            {
                // The procedure name, message and line number are added to HelpLink before the
                // exception is passed on.
                x.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", x.Procedure, x.Message, x.LineNumber);
                throw x;
            }
        }

        /// <summary>
        /// Заполененение реквизитов аукциона
        /// </summary>
        private void FillAuctionRequisites()
        {
            // Without head rows the page title is left unchanged.
            if (m_headInfoTable != null && m_headInfoTable.Rows.Count > 0)
            {
                PageTitle.InnerHtml = labelHistoryHead.Text;
            }
        }
    }
}
