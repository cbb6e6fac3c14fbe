/*
 * Runs a two-step document intake driven by a stored procedure whose name, connection, mode and
 * sample flag come from WBCache. On the first mode 0 request, execSql lists candidate documents in
 * a grid with checkboxes and caches that list. The Load click writes the checked links into
 * #tmpLinks on the same cached connection, switches the cached mode to 1 and calls execSql again.
 * The procedure then returns a summary table plus one result table per summary row, and each
 * result table is shown under its own caption in a generated DataGrid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebBudget;
using System.Data.SqlClient;

namespace SaveLoadDocs {
    /// <summary>
    /// Summary description for doceodcontrol.
    /// </summary>
    public class doceodcontrol : System.Web.UI.Page {

        /// <summary>
        /// DS is shared by both steps. Mode 0 fills it with the candidate list; mode 1 fills it
        /// with a summary table plus one result table per summary row.
        /// </summary>
        protected DataSet DS = new DataSet();
        /// <summary>
        /// The connection is taken from WBCache on each request. The Load step creates #tmpLinks on
        /// it and the procedure runs on it, so the temp table is visible to the procedure only
        /// because both run in the same SQL session.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection cn;

        protected System.Data.SqlClient.SqlDataAdapter DAsql = new System.Data.SqlClient.SqlDataAdapter();

        /// <summary>
        /// nMode is 0 for the listing step and 1 after Load. It is cached under eodnMode, so later
        /// requests resume in mode 1.
        /// </summary>
        protected int nMode;
        protected int sampleData;

        protected string cTableLink = "";

        /// <summary>
        /// Procedure output split on '&amp;': the first part is a caption and the remaining parts
        /// are column names.
        /// </summary>
        protected string cText;
        protected int bExcess;
        protected int bAllowSave;

        protected string ProcName = "";

        protected System.Web.UI.WebControls.Label lbError;

        protected System.Web.UI.WebControls.Button btSave;

        protected System.Web.UI.WebControls.Button btLoad;

        protected System.Web.UI.WebControls.Button btClose;

        #region Web Form Designer generated code

        protected System.Web.UI.WebControls.DataGrid dg;

        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        // The event handler method that handles the Load event for the Page class.
        protected void Page_Load(object sender, System.EventArgs e) {
            // No-cache keeps the browser from showing a stored copy of either step.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            cn = WebBudget.WBCache.Get("eodconn") as System.Data.SqlClient.SqlConnection;
            // The unboxing casts throw if eodnMode or eodsampleData is missing from WBCache, so
            // the cache must be filled before the page opens.
            nMode = (int)WebBudget.WBCache.Get("eodnMode");
            sampleData = (int)WebBudget.WBCache.Get("eodsampleData");
            ProcName = WebBudget.WBCache.Get("ProcName") as string;

            btClose.Attributes["onclick"] = "window.close();return false;";

            // The client handler disables Load and Close and shows a wait message. A disabled
            // button is not submitted with the form, so the explicit postback reference is what
            // raises btLoad_Click on the server.
            btLoad.Attributes.Add("onclick", "javascript:"
                + btLoad.ClientID + ".disabled=true;"
                + btClose.ClientID + ".disabled=true;"
                + lbError.ClientID + ".innerHTML ='Идет прием документов, пожалуйста, подождите...';"
                + GetPostBackEventReference(btLoad));

            // The list is built only on a first request in mode 0. Postbacks rely on the grid's
            // view state, and after Load the cached mode stays 1.
            if (!IsPostBack && nMode == 0) {

                btSave.Visible = false;

                lbError.ForeColor = Color.Black;

                execSql(DS);

                // For example, cText "Caption&A&B" sets the label to Caption and renames columns 1
                // and 2 to A and B. Column 0 keeps its name; it holds the link that btLoad_Click
                // reads.
                string[] tmp = cText.Split("&".ToCharArray());
                lbError.Text = tmp[0];

                for (int i = 1; i < tmp.Length; i++)
                    DS.Tables[0].Columns[i].ColumnName = tmp[i];

                dg.DataSource = DS;
                dg.DataBind();

                // The list is cached so btLoad_Click can map each grid row index back to its link
                // in column 0 of table 0.
                WebBudget.WBCache.Set(DS, "eodDS");

            };
        }

        override protected void OnInit(EventArgs e) {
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
        private void InitializeComponent() {
            this.btLoad.Click += new System.EventHandler(this.btLoad_Click);
            this.dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dg_ItemDataBound);
        }
        #endregion

        private void execSql(DataSet DS) {
            SqlCommand cmd = new SqlCommand(ProcName, cn);

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = UserID.CmdTimeout;

            cmd.Parameters.Add(new SqlParameter("@sampleData", System.Data.SqlDbType.SmallInt));
            cmd.Parameters["@sampleData"].Direction = ParameterDirection.Input;
            cmd.Parameters["@sampleData"].Value = sampleData;

            cmd.Parameters.Add(new SqlParameter("@nMode", System.Data.SqlDbType.SmallInt));
            cmd.Parameters["@nMode"].Direction = ParameterDirection.Input;
            cmd.Parameters["@nMode"].Value = nMode;

            cmd.Parameters.Add(new SqlParameter("@cTableLink", System.Data.SqlDbType.VarChar, 100));
            cmd.Parameters["@cTableLink"].Direction = ParameterDirection.Input;
            cmd.Parameters["@cTableLink"].Value = cTableLink;

            cmd.Parameters.Add(new SqlParameter("@cText", System.Data.SqlDbType.VarChar, 2500));
            cmd.Parameters["@cText"].Direction = ParameterDirection.Output;

            cmd.Parameters.Add(new SqlParameter("@bExcess", System.Data.SqlDbType.SmallInt));
            cmd.Parameters["@bExcess"].Direction = ParameterDirection.Output;

            cmd.Parameters.Add(new SqlParameter("@bAllowSave", System.Data.SqlDbType.SmallInt));
            cmd.Parameters["@bAllowSave"].Direction = ParameterDirection.Output;

            // Tables are removed from last to first so each index stays valid while the collection
            // shrinks. The dataset is emptied before every fill.
            for (int i = DS.Tables.Count; i > 0; i--)
                DS.Tables.Remove(DS.Tables[i - 1].TableName);

            try {
                DAsql.SelectCommand = cmd;
                DAsql.Fill(DS);

                // In mode 1, table 0 lists the result tables and table i+1 is renamed after row
                // i's cResultTable. For example, rows R1 and R2 name tables 1 and 2 R1 and R2,
                // which btLoad_Click then finds by name.
                if (nMode == 1)
                    if (DS.Tables.Count > 0)
                        for (int i = 0; i < DS.Tables[0].Rows.Count; i++)
                            DS.Tables[i + 1].TableName = DS.Tables[0].Rows[i]["cResultTable"].ToString();

                // Output parameters are read only after Fill has consumed every result set. A
                // DBNull output becomes an empty string, which Convert.ToInt16 rejects with a
                // FormatException.
                cText = cmd.Parameters["@cText"].Value.ToString();
                bExcess = System.Convert.ToInt16(cmd.Parameters["@bExcess"].Value.ToString());
                bAllowSave = System.Convert.ToInt16(cmd.Parameters["@bAllowSave"].Value.ToString());
            } catch (SqlException Exp) {
                string strMess = "";

                // Each SQL error's message, line, source and procedure are appended to HelpLink as
                // HTML lines before the exception is rethrown. The rethrown SqlException is not
                // caught by the following catch block.
                foreach (SqlError err in Exp.Errors) {
                    strMess = strMess + string.Format("Message: {0} LineNumber: {1}  Source: {2} Procedure: {3} <br>", err.Message, err.LineNumber, err.Source, err.Procedure);
                }

                Exp.HelpLink += "<br>" + strMess;

                throw Exp;
            } catch (Exception ex) {
                // Other exceptions get their message and the procedure name appended to HelpLink
                // before being rethrown.
                ex.HelpLink += string.Format("<br> {0} - {1}", ex.Message, cmd.CommandText);

                throw ex;
            }
        }

        /// <summary>
        /// Writes the checked rows' links into #tmpLinks, switches to mode 1, reruns the procedure
        /// and shows one caption and one grid per summary row.
        /// </summary>
        private void btLoad_Click(object sender, EventArgs e) {
            DataSet DS1 = WebBudget.WBCache.Get("eodDS") as System.Data.DataSet;

            DataGridItem dgx;

            cTableLink = "#tmpLinks";

            // The script drops any #tmpLinks left on the connection and recreates it, then gains
            // one insert per checked row. With no box checked, the table stays empty.
            string strSql = string.Format("if object_id( 'tempdb..{0}') is not null drop table {0} create table {0} (link int) ", cTableLink);

            // Row i of dg is taken to match row i of the cached table, so the cached list must not
            // change between listing and Load. Every row must contain a CheckBox with ID checkBox.
            for (int i = 0; i < dg.Items.Count; i++) {
                dgx = dg.Items[i];
                CheckBox CB = (CheckBox)dgx.FindControl("checkBox");

                if (CB.Checked)
                    strSql = strSql + string.Format("insert {0} (link) values({1}) ", cTableLink, DS1.Tables[0].Rows[i][0].ToString());
            }

            SqlCommand cmdLinks = new SqlCommand(strSql, cn);
            // ExecuteNonQuery needs cn to be open already. The temp table lives as long as that
            // connection's session, which lets the procedure call below read it.
            cmdLinks.ExecuteNonQuery();

            // Caching mode 1 makes later requests skip the listing branch in Page_Load.
            nMode = 1;
            WebBudget.WBCache.Set(nMode, "eodnMode");

            btSave.Visible = false;
            btLoad.Visible = false;

            execSql(DS);

            lbError.ForeColor = Color.Black;
            lbError.Text = cText;

            dg.Visible = false;

            System.Web.UI.WebControls.Label[] lb = new Label[DS.Tables[0].Rows.Count];
            DataGrid[] dgm = new DataGrid[DS.Tables[0].Rows.Count];

            string[] tmp;
            string cHeaderEOD;
            int iExcess;
            int iAllowSave;
            string cResTable;

            for (int i = 0; i < DS.Tables[0].Rows.Count; i++) {
                // Each summary row carries its own caption and column names, excess flag, save
                // flag and result table name.
                tmp = DS.Tables[0].Rows[i]["cText"].ToString().Split("&".ToCharArray());
                cHeaderEOD = tmp[0];
                iExcess = System.Convert.ToInt16(DS.Tables[0].Rows[i]["bExcess"].ToString());
                iAllowSave = System.Convert.ToInt16(DS.Tables[0].Rows[i]["bAllowSave"].ToString());
                cResTable = DS.Tables[0].Rows[i]["cResultTable"].ToString();

                lb[i] = new System.Web.UI.WebControls.Label();
                lb[i].Text = cHeaderEOD;
                // A bExcess of 1 shows that table's caption in red.
                if (iExcess == 1) {
                    lb[i].ForeColor = Color.Red;
                } else {
                    lb[i].ForeColor = Color.Black;
                }


                // Renaming here starts at column 0: "Head&X&Y" names columns 0 and 1 X and Y. The
                // listing step starts at column 1 instead.
                for (int j = 1; j < tmp.Length; j++)
                    DS.Tables[DS.Tables.IndexOf(cResTable)].Columns[j - 1].ColumnName = tmp[j];

                dgm[i] = new DataGrid();

                // DGM_ItemDataBound hides the last cell of non-data rows as each row is bound.
                dgm[i].ItemDataBound += new DataGridItemEventHandler(DGM_ItemDataBound);

                dgm[i].DataSource = DS.Tables[DS.Tables.IndexOf(cResTable)];

                dgm[i].Width = Unit.Percentage(100);
                dgm[i].GridLines = GridLines.Vertical;
                dgm[i].CellPadding = 3;
                dgm[i].BackColor = Color.White;
                dgm[i].BorderWidth = Unit.Pixel(1);
                dgm[i].BorderStyle = BorderStyle.None;
                dgm[i].BorderColor = Color.FromName("#999999");
                dgm[i].AlternatingItemStyle.BackColor = Color.Gainsboro;
                dgm[i].ItemStyle.ForeColor = Color.Black;
                dgm[i].ItemStyle.BackColor = Color.FromName("#EEEEEE");

                dgm[i].HeaderStyle.Font.Bold = true;
                dgm[i].HeaderStyle.ForeColor = Color.White;
                dgm[i].HeaderStyle.BackColor = Color.FromName("#000084");

                dgm[i].FooterStyle.ForeColor = Color.Black;
                dgm[i].FooterStyle.BackColor = Color.FromName("#CCCCCC");

                dgm[i].DataBind();
                dgm[i].Visible = true;

                // After binding, the first cell of every data row is hidden.
                for (int j = 0; j < dgm[i].Items.Count; j++)
                    dgm[i].Items[j].Cells[0].Visible = false;

                // The grids are added only during this click, so they are not recreated on a later
                // postback.
                PlaceHolder1.Controls.Add(lb[i]);
                PlaceHolder1.Controls.Add(dgm[i]);
            }

            // Puts the listing back in the cache unchanged.
            WebBudget.WBCache.Set(DS1, "eodDS");
        }

        private void DGM_ItemDataBound(object sender, DataGridItemEventArgs e) {
            // ItemIndex -1 marks header, footer and other non-data rows, and their last cell is
            // hidden here. Data rows lose their first cell in btLoad_Click instead.
            if (e.Item.ItemIndex == -1)
                e.Item.Cells[e.Item.Cells.Count - 1].Visible = false;
        }

        private void dg_ItemDataBound(object sender, DataGridItemEventArgs e) {
            // Hides the second column of every row of the listing grid, header included.
            e.Item.Cells[1].Visible = false;
        }
    }
}
