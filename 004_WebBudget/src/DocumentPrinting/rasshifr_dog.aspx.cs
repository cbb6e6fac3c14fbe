/*
 * Renders a print form for the budget obligations that the caller selects. The query string names
 * a document type (stDoc) and gives a comma-separated list of record links (print). Page_Load
 * loads that document type's stored query template, stages the links in a per-session temporary
 * table, and runs create, insert, exec and drop as one SQL batch into a DataTable. Each result row
 * becomes a 17-cell row of Table2, while the first row alone fills the header and signature
 * labels. The footer HTML comes from another stored template, whose placeholders are filled from
 * the organisation details and the report settings.
 */
namespace DocumentPrinting
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;
    using System.Data;

    /// <summary>
    /// Панель для печати бюджетных обязательств
    /// </summary>
    public class rasshifr_dog : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Controls declared in the page markup. Page_Load writes only Label1, Label3, Label4,
        /// Label6, Label7, Label10 to Label13, Label17 to Label19, Label22 to Label24, Label26 and
        /// Table2.
        /// </summary>
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label10;
        protected System.Web.UI.WebControls.Label Label11;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label16;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Label Label12;
        protected System.Web.UI.WebControls.Label Label13;
        protected System.Web.UI.WebControls.Label Label19;
        protected System.Web.UI.WebControls.Label Label17;
        protected System.Web.UI.WebControls.Label Label18;
        protected System.Web.UI.WebControls.Table Table2;
        protected System.Web.UI.WebControls.Label Label24;
        protected System.Web.UI.WebControls.Label Label25;
        protected System.Web.UI.WebControls.Label Label26;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.Label Label20;
        protected System.Web.UI.WebControls.Label Label21;
        protected System.Web.UI.WebControls.Label Label22;
        protected System.Web.UI.WebControls.Label Label23;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Gives typed access to the current request's profile. The cast throws if the profile is
        /// of another type.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile) base.Context.Profile;
            }
        }
        /// <summary>
        /// Gives typed access to the running application object as ASP.global_asax.
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax) this.Context.ApplicationInstance;
            }
        }

        /// <summary>
        /// Builds the whole page in one pass on every request and reads no postback state, so each
        /// load reruns the query.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response as not cacheable, so every print request reaches the server and
            // reads current data.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            SqlConnection oConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);

            string docname = Request.QueryString["stDoc"];

            DataTable dt = new DataTable("data");
            // The stored template refers to the staged links through the [m.TempTable] marker,
            // which is replaced below.
            string query = WebBudget.Lib.Sql.get_prop(oConn, docname, "PRINT_SELECT_RECORDS_SQL");
            string prnt = Request.QueryString["print"];

            string[] prnt_arr = new string[prnt.Split(',').Length];
            prnt_arr = Request.QueryString["print"].Split(',');

            // A name starting with # makes SQL Server scope the table to the connection's session,
            // and the session ID prefix ties the name to this user session.
            string tempTable = "#t" + Session.SessionID.Substring(0, 16);
            string insert = "";
            int j = 0;

            // Entries that do not parse as integers after trimming are skipped without advancing
            // j, so REC_ORDER stays consecutive. For example, print="5, x,7" yields the rows (5,1)
            // and (7,2).
            foreach (string i in prnt_arr)
            {
                int link;
                if (!int.TryParse(i.Trim(), out link))
                {
                    continue;
                }
                j++;
                insert += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tempTable, link, j.ToString());
            }

            // Every [m.TempTable] in the template becomes the temp table name, and the exec prefix
            // turns the text into a procedure call.
            query = "exec " + query.Replace("[m.TempTable]", tempTable);

            // Create, inserts, exec and drop go out as one batch in a single execSql call, so the
            // exec sees the temp table created in the same session, and the table is dropped
            // inside that batch.
            query = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n",tempTable)+insert+query+string.Format("\r\n DROP TABLE {0}",tempTable);
            // Turns each double quote anywhere in the batch, template text included, into two
            // single quotes before execution.
            query = query.Replace("\"", "''");

            WebBudget.Lib.Sql.execSql(dt, oConn, query);
            /// print

            int i2 = 1;
            // Adds one Table2 row per result record, in the order the procedure returns them; an
            // empty result adds no rows.
            foreach (DataRow row in dt.Rows)
            {
                TableRow headrRow = new TableRow();
                headrRow.HorizontalAlign = HorizontalAlign.Center;

                // The 17 cells hold a caption, the classification codes, the obligation sum, a
                // blank spacer, twelve months and num_bo; none of them wrap.
                for (int j2 = 0; j2 < 17; j2++)
                {
                    headrRow.Cells.Add(new TableCell());
                    headrRow.Cells[j2].Wrap = false;

                }
                // Cells 4 to 15 receive month_1 to month_12 and share the pale yellow of the sum
                // cell.
                for (int j3 = 4; j3 < 16; j3++)
                {
                    headrRow.Cells[j3].BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
                }

                headrRow.Cells[0].Text = "Бюджетное обязательство";
                headrRow.Cells[0].BackColor = System.Drawing.Color.FromArgb(128, 255, 128);

                // Joins the five codes with a comma and a space before encoding, so the values A,
                // B, C, D and E print as "A, B, C, D, E".
                headrRow.Cells[1].Text = HttpUtility.HtmlEncode(row["cdep"].ToString() + ", " + row["cdiv"].ToString() + ", " + row["ctgt"].ToString() + ", " + row["cexp"].ToString() + ", " + row["citem"].ToString());
                headrRow.Cells[2].Text = HttpUtility.HtmlEncode(row["sum_bo"].ToString());
                headrRow.Cells[2].BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
                headrRow.Cells[3].Text = "";
                headrRow.Cells[4].Text = HttpUtility.HtmlEncode(row["month_1"].ToString());
                headrRow.Cells[5].Text = HttpUtility.HtmlEncode(row["month_2"].ToString());
                headrRow.Cells[6].Text = HttpUtility.HtmlEncode(row["month_3"].ToString());
                headrRow.Cells[7].Text = HttpUtility.HtmlEncode(row["month_4"].ToString());
                headrRow.Cells[8].Text = HttpUtility.HtmlEncode(row["month_5"].ToString());
                headrRow.Cells[9].Text = HttpUtility.HtmlEncode(row["month_6"].ToString());
                headrRow.Cells[10].Text = HttpUtility.HtmlEncode(row["month_7"].ToString());
                headrRow.Cells[11].Text = HttpUtility.HtmlEncode(row["month_8"].ToString());
                headrRow.Cells[12].Text = HttpUtility.HtmlEncode(row["month_9"].ToString());
                headrRow.Cells[13].Text = HttpUtility.HtmlEncode(row["month_10"].ToString());
                headrRow.Cells[14].Text = HttpUtility.HtmlEncode(row["month_11"].ToString());
                headrRow.Cells[15].Text = HttpUtility.HtmlEncode(row["month_12"].ToString());
                headrRow.Cells[16].Text = HttpUtility.HtmlEncode(row["num_bo"].ToString());

                Table2.Rows.Add(headrRow);
                i2++;

            }
            // Loads the footer template for this document type; it is HTML with named placeholders
            // that are filled below.
            string htmlFooter = WebBudget.Lib.Sql.get_prop(oConn, docname, "NASTR_XL_FOOTER");


            DataSet dsM = new DataSet("ds");
            // getRekv fills a table named rekv, and only its first row is read, for name, inn and
            // code_orfk.
            WebBudget.Lib.Sql.getRekv(dsM, oConn);
            string userCAPTION = dsM.Tables["rekv"].Rows[0]["name"].ToString();
            string userINN = dsM.Tables["rekv"].Rows[0]["inn"].ToString();
            string userCOFK = dsM.Tables["rekv"].Rows[0]["code_orfk"].ToString();

            // Built from char codes 10 and 13, so CR_LF is the two-character line break searched
            // for in the footer.
            var LF = "" + Convert.ToChar(10);
            var CR = "" + Convert.ToChar(13);
            var CR_LF = CR + LF;

            Label1.Text = HttpUtility.HtmlEncode(userCAPTION);
            // Every header field from here on comes from dt.Rows[0], so the query must return at
            // least one row, or this line throws. dateprop receives the date text and a selector
            // joined by a semicolon; this page passes 4 for most dates and 0 for the contract
            // date.
            Label10.Text = "<div align=\"right\">журналу от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4")) + " № " + HttpUtility.HtmlEncode(dt.Rows[0]["number"].ToString()) + "</div>";
            Label11.Text = HttpUtility.HtmlEncode(dt.Rows[0]["corr_name"].ToString() + " " + dt.Rows[0]["code"].ToString());
            Label7.Text = "от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4")) + " № " + HttpUtility.HtmlEncode(dt.Rows[0]["number"].ToString());

            Label3.Text = "Договор от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["dt_list"].ToString() + ";0")) + "г. № " + HttpUtility.HtmlEncode(dt.Rows[0]["num_list"].ToString());
            Label4.Text = "<div align=\"right\">Срок действия " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["period"].ToString() + ";4")) + "</div>";
            Label12.Text = "Краткое содержание договора " + HttpUtility.HtmlEncode(dt.Rows[0]["note1"].ToString());
            Label13.Text = "Наименование поставщика " + HttpUtility.HtmlEncode(dt.Rows[0]["corr3_name"].ToString());
            Label19.Text = "<div align=\"right\">ИНН " + HttpUtility.HtmlEncode(dt.Rows[0]["ccorr"].ToString()) + "</div>";
            Label17.Text = "Условия оплаты поставки (предоплата, по факту поставки) " + HttpUtility.HtmlEncode(dt.Rows[0]["conditions"].ToString());
            Label18.Text = "Общая сумма по договору " + HttpUtility.HtmlEncode(dt.Rows[0]["sum_list"].ToString()) + " рублей, в т.ч. на текущий год " + HttpUtility.HtmlEncode(dt.Rows[0]["summa"].ToString()) + " рублей.";
            // Values go into the footer as they are, without the HTML encoding used for the
            // labels. ZAM_CHEF_FIO, ZAM_BUH_FIO and ZAM_BOSS_FIO are filled before CHEF_FIO,
            // BUH_FIO and BOSS_FIO, which they contain. If replaceCsIS matches substrings,
            // swapping that order would leave "ZAM_" followed by the shorter value.
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_NAME", userCAPTION);
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_INN", userINN);
            // Report settings are looked up by name through get_prop. RASH_DATE reads the
            // DATE_VALUE column, and the others read CHAR_VALUE.
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_USER_MAKER", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_DOL", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_USER_DOL", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "ZAM_CHEF_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "ZAM_BUH_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "CHEF_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_CHEF_DEP_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "ZAM_BOSS_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_ZAM_BOSS_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "BOSS_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_BOSS_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "BUH_FIO", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_BUH_NAME", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "RASH_DATE", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_RASH_DATE", "DATE_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_PHONE", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "USER_COFK", userCOFK);
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "CHEF_DOL", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_CHEF_DEP_DOL", "CHAR_VALUE"));
            htmlFooter = WebBudget.Lib.Comm.replaceCsIS(htmlFooter, "BUH_DOL", WebBudget.Lib.Sql.get_prop(oConn, "NASTR_REPORT_BUH_DOL", "CHAR_VALUE"));
            // Each CRLF becomes a paragraph break, so "A\r\nB" turns into "A</p>\r\n<p>B".
            htmlFooter = htmlFooter.Replace(CR_LF, "</p>" + CR_LF + "<p>");
            Label24.Text = htmlFooter;

            // A sum_list of exactly "1" after trimming adds the year from god(date) to the
            // caption; any other value leaves the year out.
            if (dt.Rows[0]["sum_list"].ToString().Trim() == "1")
            {
                Label26.Text = "<div align=\"right\">в обязательства на " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.god(dt.Rows[0]["date"].ToString())) + " год в </div>";
            }
            else
            {
                Label26.Text = "<div align=\"right\">в обязательства на год в </div>";
            }

            // Set on every request with the current-year summa, whatever on_bal holds.
            Label6.Text = "<div align=\"left\">Договор не принят на учет</div><div align=\"right\">сумме " + HttpUtility.HtmlEncode(dt.Rows[0]["summa"].ToString()) + " рублей</div>";

            // An on_bal of "0" puts the document date on the left signature line and leaves the
            // right one blank. Any other value, including a database null (which prints as empty),
            // does the reverse.
            if ((dt.Rows[0]["on_bal"].ToString().Trim() == "0"))// Договор - Черновик
            {
                Label22.Text = "Дата: " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4"));
                Label23.Text = "<div align=\"right\">Дата: </div>";
            }
            else
            {
                Label22.Text = "Дата: ";
                Label23.Text = "<div align=\"right\">Дата: " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4")) + "</div>";
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so anything it wires up exists before the
        /// Init event is raised.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }        

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    

        }
        #endregion
    }
}
