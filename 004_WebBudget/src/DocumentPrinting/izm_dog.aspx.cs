/*
 * Builds a printable page for a budget contract-change document, identified by the "stDoc" query
 * value, from the records listed in the "print" query value. Page_Load writes the chosen record
 * ids into a session-named SQL Server temp table and wraps the document's stored select script in
 * one batch that creates, fills, queries and drops that table. Each result row becomes one row of
 * Table2. The first result row fills the header labels. A footer template from the document
 * settings has its tokens replaced with the institution's details and the report signers before it
 * is shown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DocumentPrinting
{
	/// <summary>
	/// IRequiresSessionState gives the page session access, which Page_Load needs because the temp
	/// table name is taken from Session.SessionID.
	/// </summary>
	public class izm_dog : System.Web.UI.Page, IRequiresSessionState
	{
		/// <summary>
		/// These protected fields bind to the server controls with matching IDs in the page markup.
		/// Page_Load sets their Text, and Table2 gets one generated row per result record.
		/// </summary>
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label16;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.Label Label19;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.Label Label15;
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

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Turns off caching, so each print request runs the query again instead of showing an
			// earlier result.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			//текущий документ                                                                           
			SqlConnection c_sql = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
			// The document key is used as the first argument to get_prop when reading this
			// document's select script and footer template.
			string par_document = Request.QueryString["stDoc"];

			//данные по печатной форме
			DataTable dt = new DataTable("data");

			//получить скрипт для документа
			string sql = WebBudget.Lib.Sql.get_prop(c_sql, par_document, "PRINT_SELECT_RECORDS_SQL");

			//расписать в temp-таблицу все выбранные записи
			string link_list = Request.QueryString["print"];
			// Only the second Split result is kept. An absent "print" value makes link_list null
			// and Split then throws, so callers must always pass it.
			string[] Links = new string[link_list.Split(new Char[] {','}).Length];
			Links = link_list.Split(new Char[] {','});

			// A '#' name makes a local temp table that only this connection sees. The session ID
			// must have at least 16 characters, or Substring throws.
			string TempTableName = "#t" + Session.SessionID.Substring(0,16);
			string sql_build_temp = "";
			int i=0;
			// i is raised before the parse check, so REC_ORDER keeps each entry's place in the
			// original list. For "12,abc,7" the inserts are (12,1) and (7,3); "abc" is skipped but
			// still uses position 2.
			foreach(string link in Links)
			{
				i++;
				int link_id;
				if (!int.TryParse(link, out link_id))
					continue;
				sql_build_temp += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n",TempTableName,link_id,i);
			}

			//выполняем
			sql=sql.Replace(@"[m.TempTable]",TempTableName);
			// The script's [m.TempTable] placeholder now holds the temp table name. The batch runs
			// CREATE, the INSERTs, the script and DROP in that order, so the table exists only
			// while the script runs.
			sql=string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n",TempTableName) + 
				sql_build_temp +
				sql + 
				string.Format("\r\n DROP TABLE {0}",TempTableName);
            // Every double quote in the whole batch, the script text included, becomes two single
            // quotes before it is executed.
            sql = sql.Replace(@"""", @"''");
			WebBudget.Lib.Sql.execSql(dt, c_sql, sql);

			//сгенерировать таблицу
            foreach (DataRow row in dt.Rows)
            {
                // Every record row has 18 cells with wrapping off. Cell 0 is a fixed caption on
                // green, cell 4 stays empty, cells 3 and 5–16 are yellow, and cell 17 holds
                // num_bo.
                TableRow tr = new TableRow();
                tr.HorizontalAlign = HorizontalAlign.Center;
                for (int j1 = 0; j1 < 18; j1++)
                {
                    tr.Cells.Add(new TableCell());
                    tr.Cells[j1].Wrap = false;
                }
                tr.Cells[0].Text = "Бюджетное обязательство";
                tr.Cells[0].BackColor = Color.FromArgb(128, 255, 128);
                // Joins the five code columns with ", " and encodes the result. A DBNull column
                // gives an empty string, so a missing code shows as an empty slot between commas.
                tr.Cells[1].Text = HttpUtility.HtmlEncode(row["cdep"].ToString() + ", " +
                    row["cdiv"].ToString() + ", " +
                    row["ctgt"].ToString() + ", " +
                    row["cexp"].ToString() + ", " +
                    row["citem"].ToString());

                tr.Cells[2].Text = HttpUtility.HtmlEncode(row["num_bo1"].ToString());
                tr.Cells[3].Text = HttpUtility.HtmlEncode(row["sum_bo"].ToString());
                tr.Cells[3].BackColor = Color.FromArgb(255, 255, 192);
                tr.Cells[4].Text = "";
                tr.Cells[5].Text = HttpUtility.HtmlEncode(row["month_1"].ToString());
                tr.Cells[6].Text = HttpUtility.HtmlEncode(row["month_2"].ToString());
                tr.Cells[7].Text = HttpUtility.HtmlEncode(row["month_3"].ToString());
                tr.Cells[8].Text = HttpUtility.HtmlEncode(row["month_4"].ToString());
                tr.Cells[9].Text = HttpUtility.HtmlEncode(row["month_5"].ToString());
                tr.Cells[10].Text = HttpUtility.HtmlEncode(row["month_6"].ToString());
                tr.Cells[11].Text = HttpUtility.HtmlEncode(row["month_7"].ToString());
                tr.Cells[12].Text = HttpUtility.HtmlEncode(row["month_8"].ToString());
                tr.Cells[13].Text = HttpUtility.HtmlEncode(row["month_9"].ToString());
                tr.Cells[14].Text = HttpUtility.HtmlEncode(row["month_10"].ToString());
                tr.Cells[15].Text = HttpUtility.HtmlEncode(row["month_11"].ToString());
                tr.Cells[16].Text = HttpUtility.HtmlEncode(row["month_12"].ToString());
                // Colours the twelve month cells, month_1 to month_12, which fill cells 5 to 16.
                for (int j = 5; j < 17; j++) { tr.Cells[j].BackColor = Color.FromArgb(255, 255, 192); }
                tr.Cells[17].Text = HttpUtility.HtmlEncode(row["num_bo"].ToString());
                Table2.Rows.Add(tr);
            }

			//дополнительное для графического заполнения
			string doc_name = WebBudget.Lib.Sql.get_prop(c_sql,par_document,@"NASTR_XL_FOOTER");

			System.Data.DataSet ds = new System.Data.DataSet("ds");
			// getRekv must leave a "rekv" table with at least one row in ds, because only Rows[0]
			// is read for the name, INN and code_orfk.
			WebBudget.Lib.Sql.getRekv(ds, c_sql);

			//атрибуты учреждения
			string USER_CREATOR = ds.Tables["rekv"].Rows[0]["name"].ToString();
			string USER_INN = ds.Tables["rekv"].Rows[0]["inn"].ToString();
			string USER_COFK = ds.Tables["rekv"].Rows[0]["code_orfk"].ToString();

			//для перевода строки на PC
			string cr_str = "\r".ToString() + "\n".ToString();

			Label1.Text = HttpUtility.HtmlEncode(USER_CREATOR);
			// All header labels read dt.Rows[0], so the script must return at least one row. The
			// text after the ';' is passed to dateprop inside its one string argument: ";4" here
			// and ";0" for the contract date.
			Label10.Text = "<div align=\"right\">журналу от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4")) + " № " + HttpUtility.HtmlEncode(dt.Rows[0]["number"].ToString()) + "</div>"; 
			Label11.Text = HttpUtility.HtmlEncode(dt.Rows[0]["corr_name"].ToString() + " " + dt.Rows[0]["code"].ToString());
			Label7.Text = "от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4")) + " № " + HttpUtility.HtmlEncode(dt.Rows[0]["number"].ToString());

			Label3.Text = "Договор от " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["dt_list"].ToString() + ";0")) + "г. № " + HttpUtility.HtmlEncode(dt.Rows[0]["num_list"].ToString());
			Label4.Text = "<div align=\"right\">Срок действия " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["period1"].ToString() + ";4")) + "</div>";
			Label12.Text = "Краткое содержание договора " + HttpUtility.HtmlEncode(dt.Rows[0]["note1"].ToString());
			Label13.Text = "Наименование поставщика " + HttpUtility.HtmlEncode(dt.Rows[0]["corr3_name"].ToString());
			Label19.Text = "<div align=\"right\">ИНН " + HttpUtility.HtmlEncode(dt.Rows[0]["ccorr"].ToString()) + "</div>";
			Label17.Text = "Условия оплаты поставки (предоплата, по факту поставки) " + HttpUtility.HtmlEncode(dt.Rows[0]["conditions"].ToString());
			Label18.Text = "Новая сумма по договору " + HttpUtility.HtmlEncode(dt.Rows[0]["sum_list"].ToString())
				+ " рублей, в т.ч. на текущий год " + HttpUtility.HtmlEncode(dt.Rows[0]["summa"].ToString()) + " рублей.";
			Label14.Text = "Основание для внесения изменений " + HttpUtility.HtmlEncode(dt.Rows[0]["basis"].ToString());
			Label15.Text = "Новый срок действия договора " + HttpUtility.HtmlEncode(WebBudget.Lib.Comm.dateprop(dt.Rows[0]["period"].ToString() + ";4"));

			// Each replaceCsIS call swaps one token in the footer template for a value. Signer
			// names and posts come from report settings, read by get_prop with the setting name
			// and the value column ("CHAR_VALUE" or "DATE_VALUE").
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,"USER_NAME",USER_CREATOR);
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"USER_INN",USER_INN);
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"USER_FIO",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_USER_MAKER","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"USER_DOL",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_USER_DOL","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name, @"ZAM_CHEF_FIO", WebBudget.Lib.Sql.get_prop(c_sql, @"NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name, @"ZAM_BUH_FIO", WebBudget.Lib.Sql.get_prop(c_sql, @"NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"CHEF_FIO",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_CHEF_DEP_NAME","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"ZAM_BOSS_FIO",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_ZAM_BOSS_NAME","CHAR_VALUE"));
			// BOSS_FIO, CHEF_FIO and BUH_FIO are replaced after ZAM_BOSS_FIO, ZAM_CHEF_FIO and
			// ZAM_BUH_FIO, since otherwise the shorter token would also match inside the longer
			// one and leave "ZAM_" in front of the value.
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"BOSS_FIO",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_BOSS_NAME","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"BUH_FIO",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_BUH_NAME","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"RASH_DATE",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_RASH_DATE","DATE_VALUE"));    
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"USER_PHONE",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_USER_PHONE","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"USER_COFK",USER_COFK);    
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"CHEF_DOL",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_CHEF_DEP_DOL","CHAR_VALUE"));
			doc_name = WebBudget.Lib.Comm.replaceCsIS(doc_name,@"BUH_DOL",WebBudget.Lib.Sql.get_prop(c_sql,@"NASTR_REPORT_BUH_DOL","CHAR_VALUE"));

			// Разделение в месте перехода строки
			doc_name=doc_name.Replace(cr_str,@"</p>" + cr_str + "<p>");

			// doc_name is assigned without HtmlEncode, so markup in the footer setting and in the
			// substituted values reaches the page as is.
			Label24.Text = doc_name;

			// The comparison is made after Trim, so " 1 " also matches. In that case the year that
			// god derives from the record date is added to the text; otherwise the text has no
			// year.
			if(dt.Rows[0]["sum_list"].ToString().Trim() == "1" )
			{
				Label26.Text = "<div align=\"right\">в обязательства на " + 
					WebBudget.Lib.Comm.god(dt.Rows[0]["date"].ToString()) + 
					" год в " + "</div>";
			}
			else
			{
				Label26.Text = "<div align=\"right\">в обязательства на год в " + 
					"</div>";
			}
			
			// The amount shown here is the record's current-year "summa", the same value Label18
			// reports after the new contract total.
			Label6.Text = "<div align=\"left\">Договор не принят на учет</div>" + 
				"<div align=\"right\">сумме " + 
				HttpUtility.HtmlEncode(dt.Rows[0]["summa"].ToString()) + 
				" рублей</div>";

			// The record date goes in the left label when on_bal trims to "0" and in the right
			// label for any other value. The other label keeps only the "Дата:" caption.
			if(dt.Rows[0]["on_bal"].ToString().Trim() == "0")
			{
				Label22.Text = "Дата: " + WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4");
				Label23.Text = "<div align=\"right\">Дата: </div>";
			}
			else
			{
				Label22.Text = "Дата: ";
				Label23.Text = "<div align=\"right\">Дата: " + WebBudget.Lib.Comm.dateprop(dt.Rows[0]["date"].ToString() + ";4") + "</div>";
			}
		}
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit raises the Init event. It is empty here.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
        /// <summary>
        /// Hides the base Profile with a typed one; the cast throws InvalidCastException if the
        /// context profile is not a DefaultProfile.
        /// </summary>
        new protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)base.Context.Profile; }
        }

        /// <summary>
        /// Exposes the application instance as the site's global_asax type through a direct cast,
        /// which throws if the running instance is of another type.
        /// </summary>
        new protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)base.Context.ApplicationInstance; }
        }
		#endregion
	}
}
