/*
 * Builds a printable HTML report for a list of documents. It reads the SQL text stored for the
 * document type, runs it against a temporary table filled with the requested links, and adds
 * formatted columns to the first result row. The table is then turned into XML and transformed
 * with the default or a chosen XSLT template. The result is written to a file in the user's print
 * folder, and the browser is redirected to that file.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Web.Configuration;

namespace WebBudget
{
	/// <summary>
	/// Отчет для печати документа Список документов "Заявка на кассовый расход" документ формы "Заявка №1 НП"
	/// </summary>
	public class Rep1np18 : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			SqlConnection conn = new SqlConnection(UserID.Current.ConnectionString);
            string stDoc = Request.QueryString["stDoc"];
			
			// Fetches the select text stored under PRINT_SELECT_RECORDS_SQL for the stDoc type;
			// the text must contain the [m.TempTable] placeholder to read the links.
			string query = SqlCommon.GetScalar( string.Format("select dbo.get_val('{0}','PRINT_SELECT_RECORDS_SQL')", (stDoc ?? "").Replace("'", "''")) );
			// The print query value must be present: a comma-separated list of links, for example
			// "12,15".
			string linksForPrint = Request.QueryString["print"];
			string[] splitLinks = new string[(linksForPrint.Split(new char[1]{','})).Length];
			splitLinks = linksForPrint.Split(new char[1]{','});
			
			// The '#' prefix makes a session-local temporary table, named from the first 16
			// characters of the session ID.
			string tempTable = "#t" + Session.SessionID.Substring(0, 16);
			string insertValues = "";
			int recOrder = 0;
			foreach (string link in splitLinks)
			{
				recOrder++;
				// For "12,15" this gives two inserts with (12,1) and (15,2); REC_ORDER keeps the
				// requested order, and a part that is not a number is inserted as NULL.
				insertValues += String.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tempTable, ToSqlNumber(link), recOrder.ToString());
			}

			query = " " + query.Replace("[m.TempTable]", tempTable);

			// Create, inserts, the stored select and drop all run as one batch, because the
			// temporary table exists only on the connection that created it.
			query = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tempTable) + insertValues + query + string.Format("\r\n DROP TABLE {0}", tempTable);
			// Each double quote in the batch becomes two single quotes.
			query = query.Replace("\"", "''");
			
			DataTable dt = SqlCommon.ExecuteDataSet(query).Tables[0];
			// The added columns are filled only in the first row; with no rows they stay empty.
			dt.Columns.Add(); //Date , пример 28 апреля 2011
			dt.Columns[dt.Columns.Count-1].ColumnName = "Dateprop1";
			if (dt.Rows.Count > 0)
			{
				DateTime Dt = Convert.ToDateTime(dt.Rows[0]["date"]);
				dt.Rows[0]["Dateprop1"] = "от " + NewLib.dateprop1(Dt, true, true) + "г.";
			}

			dt.Columns.Add(); //Date , пример 28 апреля 2011
			dt.Columns[dt.Columns.Count-1].ColumnName = "Dateprop2";
			if (dt.Rows.Count > 0)
			{
				DateTime Dt = Convert.ToDateTime(dt.Rows[0]["date"]);
				dt.Rows[0]["Dateprop2"] = NewLib.dateprop1(Dt, true, false);
			}



			dt.Columns.Add(); 
			dt.Columns[dt.Columns.Count-1].ColumnName = "Platname1";
			if (dt.Rows.Count > 0)
			{
				// Platname1/Platinn1 and Platname2/Platinn2 are exclusive: the first pair is
				// filled when plat_passp is empty or blank, the second when it has text.
				if (dt.Rows[0]["plat_passp"] == DBNull.Value || dt.Rows[0]["plat_passp"].ToString().Trim() == "")
				{
					dt.Rows[0]["Platname1"] = dt.Rows[0]["plat_name"];
				}
				else
				{
					dt.Rows[0]["Platname1"] = "";
				}
			}

			dt.Columns.Add(); 
			dt.Columns[dt.Columns.Count-1].ColumnName = "Platinn1";
			if (dt.Rows.Count > 0)
			{
				if (dt.Rows[0]["plat_passp"] == DBNull.Value || dt.Rows[0]["plat_passp"].ToString().Trim() == "")
				{
					dt.Rows[0]["Platinn1"] = dt.Rows[0]["plat_inn"];
				}
				else
				{
					dt.Rows[0]["Platinn1"] = "";
				}
			}

			dt.Columns.Add();
			dt.Columns[dt.Columns.Count-1].ColumnName = "Platname2";
			if (dt.Rows.Count > 0)
			{
				if (dt.Rows[0]["plat_passp"] != DBNull.Value && dt.Rows[0]["plat_passp"].ToString().Trim() != "")
				{
					dt.Rows[0]["Platname2"] = dt.Rows[0]["plat_name"];
				}
				else
				{
					dt.Rows[0]["Platname2"] = "";
				}
			}

			dt.Columns.Add();
			dt.Columns[dt.Columns.Count-1].ColumnName = "Platinn2";
			if (dt.Rows.Count > 0)
			{
				if (dt.Rows[0]["plat_passp"] != DBNull.Value && dt.Rows[0]["plat_passp"].ToString().Trim() != "")
				{
					dt.Rows[0]["Platinn2"] = dt.Rows[0]["plat_inn"];
				}
				else
				{
					dt.Rows[0]["Platinn2"] = "";
				}
			}

			dt.Columns.Add();
			dt.Columns[dt.Columns.Count-1].ColumnName = "StrUt";
			if (dt.Rows.Count > 0)
			{
				// date_pd must hold a date here; a DBNull value makes Convert.ToDateTime throw,
				// while an empty number_pd just leaves the number blank.
				DateTime dateRed = Convert.ToDateTime(dt.Rows[0]["date_pd"]);
				string numberPD = "";
				if (dt.Rows[0]["number_pd"] != DBNull.Value)
				{
					numberPD = dt.Rows[0]["number_pd"].ToString().Trim();
				}
				dt.Rows[0]["StrUt"] = "Подлежат уточнению реквизиты платежного документа № " + numberPD + 
					" от " + NewLib.dateprop1(dateRed, true, true) + " г.";
			}

			dt.Columns.Add();
			dt.Columns[dt.Columns.Count-1].ColumnName = "StrSum";
			if (dt.Rows.Count > 0)
			{
				string strsum = "";
				if (dt.Rows[0]["summa_pd"] != DBNull.Value)
				{
					strsum = dt.Rows[0]["summa_pd"].ToString().Trim();
					strsum = NewLib.summaprop1(Convert.ToDouble(strsum), false, false, false).Trim();
				}
				dt.Rows[0]["StrSum"] = "на сумму " + strsum + " руб. о перечислении платежей на счет органа Федерального казначейства.";
			}


			

			const string templateName = "rep1np18";
			DataSet ds = new DataSet("ds");

			ds.Tables.Add(dt.Copy());
			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(ds.GetXml());
			XslCompiledTransform tran = new XslCompiledTransform();
			string templ = Request.QueryString["templ"];
			// templ must be present; blank means the default template, and a path that leaves the
			// templates folder or names a missing file is logged and replaced by the default.
			if(templ.Trim()=="")
			{
				tran.Load(Server.MapPath(string.Format(@"templates\{0}.xslt",templateName)));
			}
			else if(!IsInFolder(Server.MapPath("templates"), Path.Combine(Server.MapPath("templates"), templ))
				|| !System.IO.File.Exists(Path.GetFullPath(Path.Combine(Server.MapPath("templates"), templ))))
			{
				Logger.Warn("Не найден пользовательский шаблон:"+Server.MapPath(string.Format(@"templates\{0}.xslt",templateName)));
				tran.Load(Server.MapPath(string.Format(@"templates\{0}.xslt",templateName)));
			}
			else
			{
				tran.Load(Path.GetFullPath(Path.Combine(Server.MapPath("templates"), templ)));
			}

			Random random = new Random();
			// The file name is the first link as a number plus a random integer, and the folder
			// name is the current date and time with '.' and ':' replaced by '_'.
			string htmlString = ToSqlNumber(splitLinks[0]) + random.Next().ToString() + ".htm";
			StringBuilder sBuilder = new StringBuilder();
			TextWriter sWriter = new StringWriter(sBuilder);
			tran.Transform(xDoc, null, sWriter);
			string fileNameHTM = DateTime.Now.ToShortDateString().Replace('.', '_') + "_" + DateTime.Now.ToShortTimeString().Replace(':', '_');
			FileInfo fi = new FileInfo(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + templateName + @"\" + fileNameHTM) + @"\" + htmlString);
			if (fi.Exists)
			{
				fi.Delete();
			}
			// Written as UTF-16 after the escaped br tags are turned back into real ones; the
			// redirect then opens the file through its virtual path.
			File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + templateName + @"\" + fileNameHTM) + @"\" + htmlString, sBuilder.ToString().Replace("&#60;br/&#62;", "<br/>"), System.Text.Encoding.GetEncoding("utf-16"));
			Response.Redirect(@PathProvider.Current.MapUserVirtualPrint(@"HTMLREPS\" + templateName + @"\" + fileNameHTM) + @"\" + htmlString);
		}

		/// <summary>
		/// Приводит значение к числу для подстановки в запрос
		/// </summary>
		private static string ToSqlNumber(string value)
		{
			// Whole numbers pass through unchanged, and any other text, or null, becomes NULL.
			long number;
			return long.TryParse(value, out number) ? number.ToString() : "NULL";
		}

		/// <summary>
		/// Проверяет, что путь находится внутри указанной папки
		/// </summary>
		private static bool IsInFolder(string folder, string path)
		{
			// The root is made to end with one separator, so a sibling folder whose name starts
			// with "templates" does not count as inside it; the comparison ignores case.
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	
	}
}
