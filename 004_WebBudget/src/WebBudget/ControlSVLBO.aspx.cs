/*
 * Shows in a grid the rows returned by the web_temp_collection procedure in mode 7. The call
 * carries a temporary link table holding the single value 1; the page then binds the result, hides
 * the ACCOUNT column and replaces column captions with names read from an XML settings file.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.Shared;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace WebBudget
{
    public class ControlSVLBO : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
        protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            StringCollection vitg_temp_table;
            vitg_temp_table = new StringCollection();
            // These statements are sent with the same call, so the procedure can read
            // #iia_temp_link_table.
            vitg_temp_table.Add("create table #iia_temp_link_table(link int)");
            vitg_temp_table.Add("insert into #iia_temp_link_table values(1)");

            SqlCommand command1 = new SqlCommand("web_temp_collection");
            command1.CommandType = CommandType.StoredProcedure;
            command1.Parameters.Add("@nMode", SqlDbType.Int);
            command1.Parameters["@nMode"].Value = 7;
            // The parameter size equals the length of the table name, so the name fits exactly.
            command1.Parameters.Add("@cTable", SqlDbType.VarChar, "#iia_temp_link_table".Length);
            command1.Parameters["@cTable"].Value = "#iia_temp_link_table";

            DataSet data;
            try { data = WebBudget.SqlCommon.ExecuteDataSet(command1, new StringCollection[] { vitg_temp_table }); }
            catch (Exception exp)
            {
                // Text is appended to HelpLink before the exception is thrown again.
                exp.HelpLink = exp.HelpLink + "<br>Ошибкка.";
                throw exp;
            }

            this.UltraWebGrid1.DataSource = data;
            this.UltraWebGrid1.DataBind();
            // The ACCOUNT column is hidden only when the grid has columns and that key exists, so
            // an empty result does not fail at this point.
            if (UltraWebGrid1.Columns.Count != 0) if (this.UltraWebGrid1.Columns.FromKey("account".ToUpper()) != null) UltraWebGrid1.Columns.FromKey("account".ToUpper()).Hidden = true;

            UltraGridColumn column;
            XmlDocument columns = new XmlDocument();
            string error;
            // A missing or malformed settings file is tolerated: its message goes into error, the
            // document stays empty and no captions are renamed.
            try { columns.Load(Server.MapPath("Settings\\ControlSVLBOColumns.xml")); }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            XmlNode node = null;
            if (columns.ChildNodes.Count != 0)
                for (int i = 0; i < this.UltraWebGrid1.Columns.Count; i++)
                {
                    column = this.UltraWebGrid1.Columns[i];
                    // Looks up the russianName attribute of the Column element whose name matches
                    // the current caption; a column with no match keeps its caption.
                    node = columns.SelectSingleNode(string.Format("//ROOT/Column[@name = '{0}']/@russianName", column.Header.Caption));
                    if (node != null)
                    {
                        column.Header.Caption = node.Value;
                    }
                }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
