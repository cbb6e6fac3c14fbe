/*
 * Builds a printable HTML report for the documents picked by the user. It reads the document ids
 * from the query string and loads them into a temporary table, keeping the order they were picked
 * in. It then runs the selection procedure set up for the document type, adds header, total and
 * footer columns to the result, and renders it with an XSLT template into a file that the browser
 * is redirected to. ToSqlNumber turns each id into an integer literal or NULL before it goes into
 * SQL text. MapTemplatePath accepts a template chosen by the caller only if it lies inside the
 * templates folder; otherwise the default izm_lim_bo.xslt is used.
 */
namespace DocumentPrinting
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Xml.Xsl;
    using static WebBudget.Lib;
    using System.Web.Mail;
    using System.Xml;
    using System.Data.SqlClient;

    public partial class izm_lim_bo : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label corr2_name;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label10;
        protected System.Web.UI.WebControls.Table Table1;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Table Table2;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;


        protected void Page_Load(object sender, System.EventArgs e)
        {
            // No caching means a repeated request runs the whole query and writes a new file again
            // instead of showing an old copy.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            SqlConnection cn12 = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
            string doc = Request.QueryString["stDoc"];
            string sql, mask_period;
            DataTable data = new DataTable("data");

            // The stored text names a procedure and its arguments and may contain the
            // [m.TempTable] placeholder, which is replaced further down.
            sql = Sql.get_prop(cn12, doc, "PRINT_SELECT_RECORDS_SQL");
            string[] ids = (Request.QueryString["print"]).Split(',');
            // Only the first element of this split is used, and only to look up the month for the
            // period caption.
            string[] ids_mm = (Request.QueryString["print"]).Split(',');
            mask_period = "";
            // The two document types in this branch read the month from the 7703076 column; every
            // other type reads it from the 7703078 column. Both queries take the month link from
            // the first selected id.
            if (doc == "DOCUMENTS_7703076" || doc == "DOCUMENTS_T7703076")
            {

                mask_period = Sql.execSqlScalar(cn12, "SELECT convert (varchar (11),PERIOD) FROM S_PERIOD  WHERE LINK= (SELECT TOP 1 convert (numeric (20, 2), VALUE) FROM REM1_APP WHERE OBJECT = dbo.OBJ_ID('COLUMN_DOC_7703076_MONTH') AND LINK_UP =" + ToSqlNumber(ids_mm[0]) + ")");
            }
            else
            {
                mask_period = Sql.execSqlScalar(cn12, "SELECT convert (varchar (11),PERIOD) FROM S_PERIOD  WHERE LINK= (SELECT TOP 1 convert (numeric (20, 2), VALUE) FROM REM1_APP WHERE OBJECT = dbo.OBJ_ID('COLUMN_DOC_7703078_MONTH') AND LINK_UP =" + ToSqlNumber(ids_mm[0]) + ")");
            }


            // The leading # makes this a local SQL Server temporary table, seen only by this
            // connection. The name comes from the first 16 characters of the session id.
            string temp_table = "#t" + Session.SessionID.Substring(0, 16);
            string temp_table_txt = "";

            int i = 0;
            // Each id gets a REC_ORDER from 1 upward in the order picked, so ids "7,3" give rows
            // (7,1) and (3,2). An id that is not an integer is inserted as NULL.
            foreach (string id in ids)
            {
                i += 1;
                temp_table_txt += String.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", temp_table, ToSqlNumber(id), i.ToString());
            }

            // The create, the inserts, the procedure call and the drop are sent as one batch, so
            // the procedure can read the table that was just filled.
            sql = "exec " + sql.Replace("[m.TempTable]", temp_table);

            //Сформирум процедуру, которая создаст временную таблицу 
            //#t83c8e8e1 с идентификаторами выбранных для печати документов,
            //снабженных порядковыми номерами в порядке выбора
            sql = String.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", temp_table) + temp_table_txt + sql + String.Format("\r\n DROP TABLE {0}", temp_table);

            //Реализуем новый вызов хранимой процедуры для выбранных документов 
            //с учетом порядка их следования в пользовательском выборе
            sql = sql.Replace("\"", "''");

            // The whole batch runs in a single call, and its result set fills data.
            Sql.execSql(data, cn12, sql);


            //добавим поле Summa с заменой нулевых значений на ноль
            foreach (DataRow row in data.Rows)
            {
                // This replaces missing SUMMA3 values with 0, so every row shows a number.
                if (row["SUMMA3"] == DBNull.Value) row["SUMMA3"] = 0;
            }
            // A column added without a name gets a default name and is renamed on the next lines.
            // Every column added below is reached the same way, as the last one in the collection.
            data.Columns.Add();
            // An aggregate with no child relation covers the whole table, so every row holds the
            // same grand total. For SUMMA3 values 10, null and 5 the total is 15.
            data.Columns[data.Columns.Count - 1].Expression = "Sum(summa3)";
            data.Columns[data.Columns.Count - 1].ColumnName = "Summa";

            // Period
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Period";
            // Header values are written only to the first row. With no rows the columns still
            // exist but stay empty.
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["date"] != System.DBNull.Value)
                {
                    // Because the comparisons only test the reference, a null mask_period does not
                    // throw; a null or empty value falls to the caption with the year alone.
                    if (mask_period != "" & mask_period != null)
                    {
                        // With a month text of "M" and a date in year Y, the caption reads "на M Y
                        // г.".
                        data.Rows[0]["Period"] = "на " + mask_period.Trim() + " " + (Convert.ToDateTime(data.Rows[0]["date"].ToString())).Year + " г.";
                    }
                    else
                        data.Rows[0]["Period"] = "на " + (Convert.ToDateTime(data.Rows[0]["date"].ToString())).Year + " г.";
                }
                else
                {
                    data.Rows[0]["Period"] = "";
                }
            }

            // Data4
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Data4";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["date"] != System.DBNull.Value)
                {
                    data.Rows[0]["Data4"] = Comm.dateprop1(Convert.ToDateTime(data.Rows[0]["date"].ToString()), true, false);

                }
                else
                {
                    data.Rows[0]["Data4"] = "";
                }
            }

            //Org - Организация
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Org";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["corr3_name"] != System.DBNull.Value)
                {
                    // The organisation name is trimmed and followed by caccount3 in parentheses.
                    data.Rows[0]["Org"] = "Организация: " + data.Rows[0]["corr3_name"].ToString().Trim() + "(" + data.Rows[0]["caccount3"].ToString() + ")";
                }
                else
                {
                    data.Rows[0]["Org"] = "";
                }
            }

            //Min - министерство отдел
            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Min";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["dep_n"] != System.DBNull.Value)
                {
                    data.Rows[0]["Min"] = "Министерство, ведомство: " + data.Rows[0]["dep_n"].ToString().Trim();
                }
                else
                {
                    data.Rows[0]["Min"] = "";
                }
            }


            #region заполняем подвал из параметров и настроечной таблицы
            String footer = Sql.get_prop(cn12, doc, "NASTR_XL_FOOTER");

            DataSet dsRekv = new DataSet("ds");
            // The first row of the rekv table supplies the organisation name, INN and code, so
            // that table must have at least one row.
            Sql.getRekv(dsRekv, cn12);

            String f_org_name = dsRekv.Tables["rekv"].Rows[0]["name"].ToString();
            String f_org_inn = dsRekv.Tables["rekv"].Rows[0]["inn"].ToString();
            String f_org_cofk = dsRekv.Tables["rekv"].Rows[0]["code_orfk"].ToString();

            String f_REPLACER = String.Format("{0}{1}", '\r', '\n');

            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_NAME", f_org_name);
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_INN", f_org_inn);
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_FIO", Sql.get_prop(cn12, "NASTR_REPORT_USER_MAKER", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_DOL", Sql.get_prop(cn12, "NASTR_REPORT_USER_DOL", "CHAR_VALUE"));
            // ZAM_CHEF_FIO is replaced before CHEF_FIO, and ZAM_BOSS_FIO and ZAM_BUH_FIO before
            // BOSS_FIO and BUH_FIO. Reversing this would let a substring replacement of a shorter
            // token cut into the longer one that contains it.
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_CHEF_FIO", Sql.get_prop(cn12, "NASTR_REPORT_ZAM_CHEF_DEP_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_BUH_FIO", Sql.get_prop(cn12, "NASTR_REPORT_ZAM_BUH_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "CHEF_FIO", Sql.get_prop(cn12, "NASTR_REPORT_CHEF_DEP_NAME", "CHAR_VALUE"));

            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "ZAM_BOSS_FIO", Sql.get_prop(cn12, "NASTR_REPORT_ZAM_BOSS_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BOSS_FIO", Sql.get_prop(cn12, "NASTR_REPORT_BOSS_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BUH_FIO", Sql.get_prop(cn12, "NASTR_REPORT_BUH_NAME", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "RASH_DATE", Sql.get_prop(cn12, "NASTR_RASH_DATE", "DATE_VALUE"));

            //значения параметров организации
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_PHONE", Sql.get_prop(cn12, "NASTR_REPORT_USER_PHONE", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "USER_COFK", f_org_cofk);

            //значения параметров администрации
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "CHEF_DOL", Sql.get_prop(cn12, "NASTR_REPORT_CHEF_DEP_DOL", "CHAR_VALUE"));
            footer = WebBudget.Lib.Comm.replaceCsIS(footer, "BUH_DOL", Sql.get_prop(cn12, "NASTR_REPORT_BUH_DOL", "CHAR_VALUE"));

            // Line breaks become a text marker instead of a tag. Once serialized to XML and
            // transformed, the marker appears with its ampersands escaped, and the write step
            // turns it back into a real <br/>.
            footer = footer.Replace(f_REPLACER, "&#60;br/&#62;");

            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Footer";
            if (data.Rows.Count > 0)
            {
                data.Rows[0]["Footer"] = footer;
            }

            #endregion

            data.Columns.Add();
            data.Columns[data.Columns.Count - 1].ColumnName = "Data0";
            if (data.Rows.Count > 0)
            {
                if (data.Rows[0]["date"] != System.DBNull.Value)
                {
                    // The leading spaces are part of the value the template receives.
                    data.Rows[0]["Data0"] = "                   " + WebBudget.Lib.Comm.dateprop1(Convert.ToDateTime(data.Rows[0]["date"].ToString()), true, true);
                }
                else
                {
                    data.Rows[0]["Data0"] = "";
                }
            }


            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalDigits = 2;

            DataSet ds = new DataSet("ds");
            ds.Tables.Add(data);


            XmlDocument doc_r = new XmlDocument();
            // The XML root is "ds" and each result row becomes a "data" element, the structure the
            // template matches against.
            doc_r.LoadXml(ds.GetXml());
            XslCompiledTransform t = new XslCompiledTransform();

            string templ = Request.QueryString["templ"];
            string file = "izm_lim_bo";
            // A missing or blank templ uses the default template. A templ that resolves outside
            // the templates folder, or names a file that does not exist, is logged and also falls
            // back to the default.
            if (templ == null || templ.Trim() == "")
            {
                t.Load(Server.MapPath(String.Format("templates\\{0}.xslt", file)));
            }
            else
            {
                string templPath = MapTemplatePath(templ);
                if (templPath == null || !File.Exists(templPath))
                {
                    WebBudget.Logger.Warn("Не найден пользовательский шаблон:" + Server.MapPath(String.Format("templates\\{0}.xslt", file)));
                    t.Load(Server.MapPath(String.Format("templates\\{0}.xslt", file)));
                }
                else
                {
                    t.Load(templPath);
                }

            }




            Random ar = new Random();
            // GetFileName drops any directory part of the first id. The random non-negative number
            // follows it, so id "15" with 123 gives "15123.htm".
            string fileName1 = Path.GetFileName((string)ids[0]);
            string urlr = fileName1 + ar.Next() + ".htm";
            StringBuilder sb = new StringBuilder();
            TextWriter Twrtr = new StringWriter(sb);
            t.Transform(doc_r, null, Twrtr);

            string cc, dd;
            // The folder name comes from the current culture's short date and time. Dots and
            // colons are swapped for underscores, so a culture that writes them that way yields a
            // name of digits and underscores.
            cc = DateTime.Now.ToShortDateString().Replace('.', '_');
            dd = "_";
            cc += dd + DateTime.Now.ToShortTimeString().Replace(':', '_');
            FileInfo fi17 = new FileInfo(WebBudget.PathProvider.Current.MapUserPhisicalPrint("HTMLREPS\\" + file + "\\" + cc) + "\\" + urlr);
            if (fi17.Exists) fi17.Delete();
            // After the marker is turned back into a <br/> tag, the page is saved as UTF-16. The
            // same relative path is mapped to a physical folder for writing and to a virtual one
            // for the redirect.
            File.WriteAllText(WebBudget.PathProvider.Current.MapUserPhisicalPrint("HTMLREPS\\" + file + "\\" + cc) + "\\" + urlr, sb.ToString().Replace("&amp;#60;br/&amp;#62;", "<br/>"), System.Text.Encoding.GetEncoding("utf-16"));
            // Redirect ends this response; the browser then loads the saved file.
            Response.Redirect(WebBudget.PathProvider.Current.MapUserVirtualPrint("HTMLREPS\\" + file + "\\" + cc) + "\\" + urlr);
        }

        private string MapTemplatePath(string templ)
        {
            // The trailing separator makes the prefix test match whole folder names only, so a
            // sibling folder such as "templates2" does not pass.
            string baseDir = Path.GetFullPath(Server.MapPath("templates")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves any ".." parts, so a templ such as "..\x.xslt" ends up outside
            // baseDir and null is returned.
            string path = Path.GetFullPath(Server.MapPath(String.Format("templates\\{0}", templ)));
            if (path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }
            return null;
        }

        private static string ToSqlNumber(string value)
        {
            long number;
            // Surrounding whitespace is trimmed and a leading sign is allowed. For example, " 42 "
            // becomes "42", while "abc", null or a value beyond the long range becomes NULL.
            if (value != null && long.TryParse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return "NULL";
        }



        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The designer step runs first, then base.OnInit raises the Init event.
            base.OnInit(e);
        }

        /// <summary>
        /// This method is required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
