/*
 * Builds a printable HTML report for a set of records and sends the browser to the saved file. It
 * takes the document type's select SQL and wraps it in a batch that first fills a temp table with
 * the requested record ids in order. It runs the batch and adds total and formatted header
 * columns, filling the header values on the first row only. It fills footer placeholders from
 * stored settings, turns the table into XML and applies an XSLT template. It then writes the
 * result as a UTF-16 .htm file under the user's print folder and redirects to it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using static WebBudget.Lib;

namespace WebBudget.DocumentPrinting
{
	/// <summary>
	/// Summary description for izm_br
	/// </summary>
	public class izm_br : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.Label Label15;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Table Table2;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	
		#region Web Form Designer generated code
		/// <summary>
		/// Typed view of Context.Profile, cast to the generated profile class.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}


		protected ASP.global_asax ApplicationInstance
		{
			get { return (ASP.global_asax)Context.ApplicationInstance; }
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so designer wiring exists before the base
		/// class raises Init.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}

		#endregion

		/// <summary>
		/// Resolves a template name against the templates folder and returns null unless the full
		/// path stays inside that folder. The trailing separator added to baseDir stops a sibling
		/// folder such as "templates2" from passing the StartsWith check.
		/// </summary>
		private string ResolveTemplatePath(string templateName)
		{
			string baseDir = Path.GetFullPath(Server.MapPath("templates")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, templateName));
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			SqlConnection cn = new SqlConnection(UserID.Current.ConnectionString);
			string stDoc = Request.QueryString["stDoc"];
			// Reads the select SQL for this document type; it may contain the [m.TempTable] marker
			// that is swapped for the temp table name below.
			string strSql = Sql.get_prop(cn, stDoc, "PRINT_SELECT_RECORDS_SQL");

			// "print" is a comma-separated list of record ids. A missing parameter throws here.
			string[] printRecords = new string[Request.QueryString["print"].Split(',').Length];

			printRecords = Request.QueryString["print"].Split(',');
			// The '#' prefix makes a SQL Server local temp table, named from the first 16
			// characters of the session id.
			string tt = ("#t" + this.Session.SessionID.Substring(0, 16));
			string toins="";
			int i=0;
			foreach(string ss in printRecords)
			{
				i++;
				// REC_ORDER keeps the order the ids were given in. For "12,7" this yields
				// VALUES(12,1) and VALUES(7,2). A non-numeric id makes int.Parse throw before any
				// SQL runs.
				toins += String.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n",tt,int.Parse(ss),i.ToString());
			}
			strSql = " "+strSql.Replace("[m.TempTable]",tt);
			// The whole batch runs in one call, as create, inserts, select, then drop, so the temp
			// table lives only for that command.
			strSql = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n",tt)+toins+strSql+String.Format("\r\n DROP TABLE {0}",tt);
			// This replacement applies to the entire batch, including the generated inserts, not
			// just the stored SQL.
			strSql = strSql.Replace("\"","''");
			DataSet ds;
			DataTable dt = new DataTable("data");

			Sql.execSql(dt, cn, strSql); 	
	// *** Converting
			DataColumn dc;
	// *** code
				dc = new DataColumn("Summa");
				// An aggregate expression with no Child/Parent reference sums over every row of
				// the table. Each row therefore shows the same total.
				dc.Expression = "Sum(summa3)";
				dt.Columns.Add(dc);
				dc = new DataColumn("Skv1");
				dc.Expression = "Sum(kv_1)";
				dt.Columns.Add(dc);
				dc = new DataColumn("Skv2");
				dc.Expression = "Sum(kv_2)";
				dt.Columns.Add(dc);
				dc = new DataColumn("Skv3");
				dc.Expression = "Sum(kv_3)";
				dt.Columns.Add(dc);
				dc = new DataColumn("Skv4");
				dc.Expression = "Sum(kv_4)";
				dt.Columns.Add(dc);

				// The derived text columns below are filled on row 0 only. Other rows keep DBNull,
				// and an empty result leaves them all empty.
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Source";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["csrcf"] != System.DBNull.Value)
					{
						dt.Rows[0]["Source"] = dt.Rows[0]["csrcf"].ToString().Trim();
					}
					else
					{
						dt.Rows[0]["Source"] = "";
					}
					if (dt.Rows[0]["srcf_n"] != System.DBNull.Value)
					{
						// Source becomes csrcf and srcf_n joined by a space, both trimmed; a null
						// csrcf leaves a leading space.
						dt.Rows[0]["Source"] = (string)dt.Rows[0]["Source"] + " " + dt.Rows[0]["srcf_n"].ToString().Trim();
					}
				}
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Note1";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["note"] != System.DBNull.Value)
					{
						dt.Rows[0]["Note1"] = "По вопросу: " + dt.Rows[0]["note"].ToString();
					}
					else
					{
						dt.Rows[0]["Note1"] = "";
					}
				}
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Basis1";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["basis"] != System.DBNull.Value)
					{
						dt.Rows[0]["Basis1"] = "Основание: " + dt.Rows[0]["basis"].ToString();
					}
					else
					{
						dt.Rows[0]["Basis1"] = "";
					}
				}
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Number1";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["number"] != System.DBNull.Value)
					{
						dt.Rows[0]["Number1"] = "СПРАВКА - УВЕДОМЛЕНИЕ № " + dt.Rows[0]["number"].ToString();
					}
					else
					{
						dt.Rows[0]["Number1"] = "";
					}
				}
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Corr3_Name1";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["corr3_name"] != System.DBNull.Value)
					{
						dt.Rows[0]["Corr3_Name1"] = dt.Rows[0]["corr3_name"].ToString().Trim();
					}
					else
					{
						dt.Rows[0]["Corr3_Name1"] = "";
					}
					if (dt.Rows[0]["caccount3"] != System.DBNull.Value)
					{
						// Appends " : " and the account after the name, even when the name was
						// null and set to "".
						dt.Rows[0]["Corr3_Name1"] = (string)dt.Rows[0]["Corr3_Name1"] + " : " + dt.Rows[0]["caccount3"].ToString().Trim();
					}
				}
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Date4";
				if (dt.Rows.Count > 0)
				{
					if (dt.Rows[0]["date"] != System.DBNull.Value)
					{ 
						// The date goes through a string round trip before being passed to
						// Lib.Comm.dateprop1.
						dt.Rows[0]["Date4"] = Lib.Comm.dateprop1(Convert.ToDateTime(dt.Rows[0]["date"].ToString()), true, false);
					}
					else
					{
						dt.Rows[0]["Date4"] = "";
					}
				}
// Код

				string Footer = Sql.get_prop(cn, stDoc, "NASTR_XL_FOOTER");
				ds = new DataSet("ds");
				// The first row of the "rekv" table supplies name, INN and code_orfk. An empty
				// table makes these lookups throw.
				Sql.getRekv(ds, cn);

				string USER_NAME = ds.Tables["rekv"].Rows[0]["name"].ToString();
				string USER_INN = ds.Tables["rekv"].Rows[0]["inn"].ToString();
				string USER_COFK = ds.Tables["rekv"].Rows[0]["code_orfk"].ToString();
				// cr is "\r\n", the line break searched for in the footer.
				string cr = String.Empty + (char)13;
				cr += String.Empty + (char)10;

				Footer = Comm.replaceCsIS(Footer, "USER_NAME", USER_NAME);
				Footer = Comm.replaceCsIS(Footer, "USER_INN", USER_INN);
				Footer = Comm.replaceCsIS(Footer, "USER_FIO", Sql.get_prop(cn, "NASTR_REPORT_USER_MAKER", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "USER_DOL", Sql.get_prop(cn, "NASTR_REPORT_USER_DOL", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "ZAM_CHEF_FIO", Sql.get_prop(cn, "NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "ZAM_BUH_FIO", Sql.get_prop(cn, "NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE"));
				// The longer ZAM_ placeholders are replaced before CHEF_FIO, BOSS_FIO and BUH_FIO,
				// which are their endings. This way a substring replacement of a short name cannot
				// consume part of a longer one.
				Footer = Comm.replaceCsIS(Footer, "CHEF_FIO", Sql.get_prop(cn, "NASTR_REPORT_CHEF_DEP_NAME", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "ZAM_BOSS_FIO", Sql.get_prop(cn, "NASTR_REPORT_ZAM_BOSS_NAME", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "BOSS_FIO", Sql.get_prop(cn, "NASTR_REPORT_BOSS_NAME", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "BUH_FIO", Sql.get_prop(cn, "NASTR_REPORT_BUH_NAME", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "RASH_DATE", Sql.get_prop(cn, "NASTR_RASH_DATE", "DATE_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "USER_PHONE", Sql.get_prop(cn, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "USER_COFK", USER_COFK);
				Footer = Comm.replaceCsIS(Footer, "CHEF_DOL", Sql.get_prop(cn, "NASTR_REPORT_CHEF_DEP_DOL", "CHAR_VALUE"));
				Footer = Comm.replaceCsIS(Footer, "BUH_DOL", Sql.get_prop(cn, "NASTR_REPORT_BUH_DOL", "CHAR_VALUE"));
				// Line breaks become the escaped text "&#60;br/&#62;" so they pass through XML and
				// XSLT as plain text. After the transform they are turned back into real <br/>
				// tags.
				Footer = Footer.Replace(cr, "&#60;br/&#62;");
				dt.Columns.Add();
				dt.Columns[dt.Columns.Count - 1].ColumnName = "Footer";
				if (dt.Rows.Count > 0)
				{
					dt.Rows[0]["Footer"] = Footer;
				}
// Код

				string tempName = "izm_br";
	
				DataSet dsOut = new DataSet("ds");
				dsOut.Tables.Add(dt);
				XmlDocument xd = new XmlDocument();
				// GetXml gives a "ds" root with one "data" element per row; the templates read
				// this shape.
				xd.LoadXml(dsOut.GetXml());
				XslCompiledTransform xs = new XslCompiledTransform();
				//Загрузка шаблона из файла
				string userTemplate = Request.QueryString["templ"];
				string userTemplatePath = null;
				// If no "templ" parameter is given, the default templates\izm_br.xslt is used.
				if (userTemplate == null || userTemplate.Trim() == "")
				{
					xs.Load(Server.MapPath(string.Format(@"templates\{0}.xslt", tempName)));
				}
				else
					if ((userTemplatePath = ResolveTemplatePath(userTemplate)) == null || !System.IO.File.Exists(userTemplatePath))
					{
						// Просто ссылка была неверная со стороны пользователя - это нормальная ситуация
						// а вот файл стандартного шаблона отсутствует - должен быть
						Logger.Warn("Не найден пользовательский шаблон:"+Server.MapPath(string.Format(@"templates\{0}.xslt", tempName)));
						xs.Load(Server.MapPath(string.Format(@"templates\{0}.xslt", tempName)));
					}
					else
					{
						xs.Load(userTemplatePath);
					}
				Random rnd = new Random();
				string fName =  printRecords[0];
				// The file name is the first record id followed by a random int, for example "12"
				// + "48392" gives "1248392.htm".
				string file = fName + rnd.Next().ToString() + ".htm";
				System.Text.StringBuilder sb=new System.Text.StringBuilder();
				TextWriter tw=new StringWriter(sb);
				xs.Transform(xd, null, tw);
	
				string dd = System.DateTime.Now.ToShortDateString().Replace('.','_');
			
				string hh ="_";

				// The folder name uses the current culture's short date and time, with '.' and ':'
				// replaced by '_' (for example 14:05 becomes 14_05). Files written within the same
				// minute share a folder.
				string DirPath = dd+hh+System.DateTime.Now.ToShortTimeString().Replace(':','_');
				FileInfo f = new FileInfo(PathProvider.Current.MapUserPhisicalPrint("HTMLREPS\\" + tempName + "\\" + DirPath) + "\\" + file);
				if(f.Exists)
				{
					f.Delete();
				}
				// The "&#60;br/&#62;" text left in the transform output is turned back into a real
				// tag before the file is written.
				System.IO.File.WriteAllText(PathProvider.Current.MapUserPhisicalPrint("HTMLREPS\\" + tempName + "\\" + DirPath) + "\\" + file,sb.ToString().Replace("&#60;br/&#62;","<br/>"),System.Text.Encoding.GetEncoding("utf-16"));
				// The redirect uses the virtual form of the same print path, so the browser opens
				// the file just written.
				Response.Redirect(PathProvider.Current.MapUserVirtualPrint("HTMLREPS\\" + tempName + "\\" + DirPath) + "\\" + file);
		}
	}
}
