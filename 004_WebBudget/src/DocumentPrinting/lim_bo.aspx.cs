/*
 * Builds a printable HTML report for a list of documents. The ids in the "print" query parameter
 * go into a temporary table, and a stored query kept as a property of document "stDoc" reads from
 * it. Page_Load adds a total column and header and footer values on the first row, serializes the
 * table to XML and runs it through an XSLT template. It writes the result to a folder named after
 * the current date and time and redirects the browser to that file. GetTemplatePath keeps a
 * template chosen through "templ" inside the templates directory.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using static WebBudget.Lib;
using System.Xml;
using System.Xml.Xsl;
using System.Text;
using System.IO;
using System.Xml.XPath;
using System.Globalization;


namespace DocumentPrinting
{
    public partial class lim_bo : System.Web.UI.Page
    {
        /// <summary>
        /// Does the whole job in one pass: query, enrich, transform, write, redirect; there is no
        /// postback handling.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off caching so every request rebuilds the report from current data.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            SqlConnection conn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
            //получить запрос на печать
            string doc_id = Request.QueryString["stDoc"];
            //Считать присланные данные для документов 
            DataTable data = new DataTable("data");
            // The stored SQL text is expected to contain the [m.TempTable] placeholder, which is
            // replaced below with the temporary table name.
            string Qry = WebBudget.Lib.Sql.get_prop(conn, doc_id, "PRINT_SELECT_RECORDS_SQL");


            //Заменяем таблицу [m.TempTable] на временную и формируем ее заранее
            //Выбираем контейнер для данных документов.
            string[] docPrintLink = Request.QueryString["print"].Split(',');
            // Second copy of the raw entries, used only to name the output file.
            string[] docPrintLink2 = Request.QueryString["print"].Split(',');
            // The "#" prefix makes a local temporary table; Substring throws if the session id is
            // shorter than 16 characters.
            string tbl = "#t" + Session.SessionID.Substring(0, 16);
            string ins = "";
            int recOrder = 0;
            // Entries that are not integers are skipped, and recOrder counts only accepted ones,
            // so "12, x,15" inserts (12,1) and (15,2).
            foreach (string docPrint in docPrintLink)
            {
                int linkValue;
                if (!int.TryParse(docPrint.Trim(), out linkValue))
                    continue;
                recOrder++;
                ins += String.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tbl, linkValue.ToString(), recOrder.ToString());
            }
            //формируем запрос получения данных по документам.
            Qry = "exec " + Qry.Replace("[m.TempTable]", tbl);
            // Create, inserts, exec and drop go out as one batch, so the temporary table exists on
            // the same connection for the whole exec.
            Qry = String.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tbl) + ins + Qry + String.Format("\r\n DROP TABLE {0}", tbl); ;
            // Every double quote in the batch becomes two single quotes.
            Qry = Qry.Replace("\"", "''");
            WebBudget.Lib.Sql.execSql(data, conn, Qry);
            // Null SUMMA3 values become 0 before the sum column is added, so every row is counted
            // as a number.
            foreach (DataRow dr in data.Rows)
                if (dr["SUMMA3"] == DBNull.Value)
                    dr["SUMMA3"] = 0;
            //Добавили данные запроса подучения данных по документам.

            data.Columns.Add();
            // The aggregate expression covers all rows and shows the same value in each; SUMMA3
            // values of 100 and 250.5 give Summa 350.5 on every row.
            data.Columns[data.Columns.Count - 1].Expression = "Sum(summa3)";
            data.Columns[data.Columns.Count - 1].ColumnName = "Summa";

            // This and the following added columns are filled only on the first row; other rows
            // stay null and are left out of the XML.
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Data4";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["date"] != DBNull.Value)
                {
                    data.Rows[0]["Data4"] = WebBudget.Lib.Comm.dateprop1(Convert.ToDateTime(data.Rows[0]["date"].ToString()), true, false);
                }
                else
                {
                    data.Rows[0]["Data4"] = "";
                }
            }

            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Org";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["corr3_name"] != DBNull.Value)
                {
                    // The trimmed name is followed directly by the account in parentheses, so "X "
                    // and "123" give "...X(123)".
                    data.Rows[0]["Org"] = "Организация: " + data.Rows[0]["corr3_name"].ToString().Trim() + "(" + data.Rows[0]["caccount3"].ToString() + ")";
                }
                else
                {
                    data.Rows[0]["Org"] = "";
                }
            }


            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Min";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["dep_n"] != DBNull.Value)
                {
                    data.Rows[0]["Min"] = "Министерство, ведомство: " + data.Rows[0]["dep_n"].ToString().Trim();
                }
                else
                {
                    data.Rows[0]["Min"] = "";
                }
            }



            // Footer text is a template whose placeholders are replaced below with organisation
            // details and configured signer names.
            string footer = WebBudget.Lib.Sql.get_prop(conn, doc_id, "NASTR_XL_FOOTER");
            DataSet ds2 = new DataSet("ds");
            // Takes the first row of the "rekv" table; if that table has no rows, this throws.
            WebBudget.Lib.Sql.getRekv(ds2, conn);
            string name = ds2.Tables["rekv"].Rows[0]["name"].ToString();
            string inn = ds2.Tables["rekv"].Rows[0]["inn"].ToString();
            string code_orfk = ds2.Tables["rekv"].Rows[0]["code_orfk"].ToString();

            // Only the combined CR+LF pair is used below; a lone LF in the footer is left as it
            // is.
            String strlineFeed = "" + ((char)10);
            String strCaretFeed = "" + ((char)13);
            String strCRLF = strCaretFeed + strlineFeed;

            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_NAME", name);
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_INN", inn);
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_USER_MAKER", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_DOL", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_USER_DOL", "CHAR_VALUE"));
            // ZAM_CHEF_FIO is replaced before CHEF_FIO, and likewise ZAM_BUH_FIO before BUH_FIO
            // and ZAM_BOSS_FIO before BOSS_FIO; otherwise the shorter placeholder would match
            // inside the longer one.
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_CHEF_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_BUH_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "CHEF_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_CHEF_DEP_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_BOSS_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_ZAM_BOSS_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BOSS_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_BOSS_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BUH_FIO", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_BUH_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "RASH_DATE", WebBudget.Lib.Sql.get_prop(conn, "NASTR_RASH_DATE", "DATE_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_PHONE", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_COFK", code_orfk);
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "CHEF_DOL", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_CHEF_DEP_DOL", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BUH_DOL", WebBudget.Lib.Sql.get_prop(conn, "NASTR_REPORT_BUH_DOL", "CHAR_VALUE"));
            // Line breaks become a marker text that passes through XML serialization; the same
            // marker is turned into a real <br/> in the transformed output before the file is
            // written.
            footer = footer.Replace(strCRLF, "&#60;br/&#62;");

            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Footer";
            if (data.Rows.Count > 0)
            {
                data.Rows[0]["Footer"] = footer;
            }
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Data0";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["date"] != DBNull.Value)
                {
                    // Same date as Data4, but formatted with the last flag set to true and
                    // indented with a fixed run of spaces.
                    data.Rows[0]["Data0"] = "                   " + WebBudget.Lib.Comm.dateprop1(Convert.ToDateTime(data.Rows[0]["date"].ToString()), true, true);
                }
                else
                {
                    data.Rows[0]["Data0"] = "";
                }
            }


            NumberFormatInfo nf = new NumberFormatInfo();
            nf.NumberDecimalDigits = 2;
            DataSet ds = new DataSet("ds");
            ds.Tables.Add(data);
            XmlDocument doc = new XmlDocument();
            // GetXml produces a "ds" root with one "data" element per row and one child element
            // per non-null column; this is the input the XSLT sees.
            doc.LoadXml(ds.GetXml());

            XslCompiledTransform xtr = new XslCompiledTransform();

            string un = Request.QueryString["templ"];
            //нет пользовательского шаблона
            string templName = "lim_bo";
            // With no "templ" value, templates\lim_bo.xslt is used.
            if (un == null || un.Trim() == "")
                xtr.Load(Server.MapPath(string.Format(@"templates\{0}.xslt", templName)));
            else
            {
                string userTempl = GetTemplatePath(un);
                // A template name that resolves outside the templates folder or to a missing file
                // falls back to the default; the warning logs the default path.
                if (userTempl == null || !File.Exists(userTempl))
                {
                    WebBudget.Logger.Warn(@"Не найден пользовательский шаблон:" + Server.MapPath(String.Format(@"templates\{0}.xslt", templName)));
                    xtr.Load(Server.MapPath(String.Format(@"templates\{0}.xslt", templName)));
                }
                else
                    xtr.Load(userTempl);
            }


            Random r = new Random();
            // The raw first entry is used even if it was skipped as non-numeric; "15" plus Next()
            // = 12345 gives "1512345.htm".
            string DocNum = Path.GetFileName(docPrintLink2[0].Trim());
            DocNum += r.Next();
            DocNum += ".htm";

            XsltArgumentList args = new XsltArgumentList();
            StringBuilder results = new StringBuilder();
            TextWriter tw = new StringWriter(results);
            
            
            xtr.Transform(doc, args, tw);
            // Folder has minute resolution and uses the server culture's short date and time
            // formats, with '.' and ':' replaced by underscores.
            string MonthFoldName = DateTime.Now.ToShortDateString().Replace('.','_') + "_" + DateTime.Now.ToShortTimeString().Replace(':','_');
            //иначе в передпросмотре не отображаются стили
            string fileName = WebBudget.PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + templName + "\\" + MonthFoldName);
            // Removes a file left by an earlier request that got the same random name.
            FileInfo fi = new FileInfo(fileName + "\\" + DocNum);
            if (fi.Exists)
                fi.Delete();

            
            // Written as UTF-16.
            System.IO.File.WriteAllText(fileName + "\\" + DocNum, results.ToString().Replace("&#60;br/&#62;", "<br/>"), System.Text.Encoding.GetEncoding("utf-16"));

            // Redirect ends the response, so nothing after this line in the request runs.
            Response.Redirect(WebBudget.PathProvider.Current.MapUserVirtualPrint(@"HTMLREPS\" + templName + "\\" + MonthFoldName) + "\\" + DocNum);
        }

        private string GetTemplatePath(string name)
        {
            // Full path with exactly one trailing separator, so a sibling such as "templates2"
            // cannot pass the prefix check.
            string baseDir = Path.GetFullPath(Server.MapPath("templates")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments; "..\x.xslt" lands outside baseDir and yields
            // null.
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        /// <summary>
        /// Runs InitializeComponent, which is empty, before the base class raises Init.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}
