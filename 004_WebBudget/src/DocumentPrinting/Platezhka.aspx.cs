/*
 * Renders one payment order or memorial order as an HTML page for printing. Page_Load calls
 * newGen, which asks fillRowVals for a single row of 39 formatted strings. fillRowVals loads the
 * requested document links into a temporary table, runs the print query set up for the document
 * kind named by the stDoc query value, and merges the first data row with the user's print
 * settings. newGen places that row in a DataTable whose columns follow the array indexes,
 * transforms its XML with an XSLT template, saves the result under the user's print folder and
 * redirects the browser to it. fillRowVals sets the links field and newGen reads it afterwards, so
 * the two must run in that order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace DocumentPrinting
{
	/// <summary>
	/// Page that handles the print request; it reads the stDoc and print query values and an
	/// optional templ value.
	/// </summary>
	public class Platezhka : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Table Table2;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
        private string[] links;
        public System.Collections.Hashtable columnsTypes; // типы колонок в запросе на получение данных для печати 
        private static string newLine = System.Environment.NewLine;

        /// <summary>
        /// Gives the column the same caption and name; the type string must be a full type name
        /// such as "System.String" so that Type.GetType can resolve it.
        /// </summary>
        private void addColumn(DataTable dt, string name, string type)
        {
            DataColumn c = new DataColumn();
            c.DataType = Type.GetType(type);
            c.Caption = name;
            c.ColumnName = name;  
            dt.Columns.Add(c);
        }
        /// <summary>
        /// Преобразует ИНН в набор цифр
        /// </summary>
        /// <param name="inn">
        /// Исходное значение ИНН
        /// </param>
        /// <returns>
        /// Строка состоящая из цифр ИНН или пустая строка
        /// </returns>
        private string m_inn_norm(string inn)
        {
            string res = "";
            string str_orig = inn;
            // Keeps only the digit characters, in order: "77-01 234" gives "7701234", and input
            // with no digits gives "".
            for (int i = 0; i < str_orig.Length; i++)
            {
                char c = str_orig[i];
                if (char.IsDigit(c))
                {
                    res += c;
                }
            }
            return res;
        }

        /// <summary>
        /// Each index of the returned array feeds the newGen column with the same trailing number,
        /// so the indexes and that column list must change together.
        /// </summary>
        private object[] fillRowVals()
        {
            // One slot for each of the 39 columns added in newGen; a slot not assigned below stays
            // null and reaches the template as a missing value.
            object[] vals = new object[39];

            WebBudget.UserID w_UserID = WebBudget.UserID.Current;
            SqlConnection myConnCheck = new SqlConnection(w_UserID.ConnectionString);
            string row_id = Request.QueryString["stDoc"];
            
            // The query text is a system property of the document kind; its [m.TempTable] marker
            // is replaced below with the temporary table name.
            string SprocName = WebBudget.SqlCommon.GetSystemObjectPropertyValue(row_id, "PRINT_SELECT_RECORDS_SQL"); 

            // print holds comma-separated integer document ids; int.Parse throws on any entry that
            // is not a number, which ends the request.
            links = Request.QueryString["print"].Split(','); 
            links = Request.QueryString["print"].Split(','); 
            // The table name is "#t" followed by the first 16 characters of the session id.
            string tempTableName = "#t" + Session.SessionID.Substring(0, 16);
            string trytmp = "";
            int ppp = 0;
            foreach (string i in links)
            {
                ppp++;
                // REC_ORDER keeps each link's position in the query string: print=12,15 inserts
                // (12,1) and (15,2).
                trytmp += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tempTableName, int.Parse(i.Trim()).ToString(), ppp.ToString());
            }
            SprocName = "exec " + SprocName.Replace("[m.TempTable]", tempTableName);
            // Everything runs as one batch: create the table, fill it, execute the configured
            // query, then drop the table.
            SprocName =
                string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tempTableName) +
                trytmp +
                SprocName +
                string.Format("\r\n DROP TABLE {0}", tempTableName);
            // Every double quote in the batch becomes two single quotes before it is executed.
            SprocName = SprocName.Replace("\"", "''");

            columnsTypes = new Hashtable();
            
            DataSet dw = WebBudget.SqlCommon.ExecuteDataSet(SprocName);
                    
            // Table 0 is renamed "data". For the four payment-order kinds the printed row is its
            // first row; for every other kind it is the first row of the second result set. An
            // empty table makes Rows[0] throw.
            dw.Tables[0].TableName = "data";
            DataRow dr;
            // во временной таблице лежат все данные (и zarplata,и sprav_doc)
            if (row_id.ToUpper() == "DOCUMENTS_0401002" || row_id.ToUpper() == "DOCUMENTS_T0401002" || row_id.ToUpper() == "DOCUMENTS_0401003" || row_id.ToUpper() == "DOCUMENTS_VID_PP")
                dr = dw.Tables["data"].Rows[0];
            else
                dr = dw.Tables[1].Rows[0];
            myConnCheck.Close();
            // note1 is a single space when the column is null, otherwise its text.
            string note1 = let(dr, "note1", " ", dr["note1"].ToString());
            // Per-user settings for this document kind; any of them may come back null, and only
            // nastrViewPL is turned into "" here.
            string nastrLinePL = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_LINE_PL");
            string nastrCodePL = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_CODE_PL");
            string nastrValuePL = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_VALUE_PL");
            string nastrViewPL = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_VIEW_PL");
            if (nastrViewPL == null) { nastrViewPL = ""; }
            string nastrTimePL = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_TIME_PL");
            string nastrViewOper = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_VIEW_OPER");
            string nastr_month_word = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_MONTH_WORD");
            string nastr_long_year = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_LONG_YEAR");
            string nastr_pad_kop = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_PAD_KOP");
            string nastr_sum_sign = WebBudget.SqlCommon.GetUserObjectPropertyValue(row_id, "NASTR_SUM_SIGN");

            // summa1 is an expression column computing Sum(summa) over the whole table, so every
            // row, dr included, holds the total of all selected documents: 100 and 250.50 give
            // 350.5.
            if (row_id.ToUpper() == "DOCUMENTS_0401002" || row_id.ToUpper() == "DOCUMENTS_T0401002" || row_id.ToUpper() == "DOCUMENTS_0401003" || row_id.ToUpper() == "DOCUMENTS_VID_PP") 
                dw.Tables["data"].Columns.Add("summa1", Type.GetType("System.Double"), "Sum(summa)");
            else
                dw.Tables[1].Columns.Add("summa1", Type.GetType("System.Double"), "Sum(summa)");

            // A missing date prints as a single space, so the template still receives a value.
            if (dr["date_ibank"] != DBNull.Value)
                vals[0] = WebBudget.NewLib.dateprop1(Convert.ToDateTime(dr["date_ibank"]), true, false);
            else vals[0] = " ";
            if (dr["date_acpt"] != DBNull.Value)
                vals[1] = WebBudget.NewLib.dateprop1(Convert.ToDateTime(dr["date_acpt"]), true, false);
            else vals[1] = " ";
            vals[2] = let(dr, "number", " ", dr["number"].ToString().Trim());
            // Only the document date follows the long-year setting; the other two dates always
            // pass true.
            if (dr["date"] != DBNull.Value)
                vals[3] = WebBudget.NewLib.dateprop1(Convert.ToDateTime(dr["date"]), nastr_long_year == "1", false);
            else vals[3] = " ";
            vals[4] = let(dr, "view_Pl", " " + nastrViewPL, dr["view_Pl"].ToString());
            vals[5] = let(dr, "paystatus", " ", " " + dr["paystatus"].ToString());
            // Slots 6 and 7 both format the same total. Only slot 6 applies the kopeck padding
            // setting, and the second argument is true for slot 6 and false for slot 7.
            if (dr["summa1"] != DBNull.Value)
                vals[6] = WebBudget.NewLib.summaprop1(Convert.ToDouble(dr["summa1"]), true, nastr_pad_kop == "1", nastr_sum_sign == "1");
            else vals[6] = " ";


            vals[8] = let(dr, "ccorr1", "", dr["ccorr1"].ToString());
            // When paystatus is present, a missing cppu1 prints as "0" instead of empty; slot 16
            // applies the same rule to cppu2.
            if (dr["paystatus"] != DBNull.Value)
                vals[9] = let(dr, "cppu1", "0", dr["cppu1"].ToString().Trim());
            else vals[9] = let(dr, "cppu1", "", dr["cppu1"].ToString().Trim());

            if (dr["summa1"] != DBNull.Value)
                vals[7] = WebBudget.NewLib.summaprop1(Convert.ToDouble(dr["summa1"]), false, false/*pad_kop*/, nastr_sum_sign == "1");
            else vals[7] = " ";

            vals[10] = let(dr, "corr_n1", "", dr["corr_n1"].ToString().Trim());
            // An account equal to the twenty-zero string prints blank, the same as a missing one.
            if (dr["caccount1"].ToString() != "00000000000000000000")
                vals[11] = let(dr, "caccount1", " ", dr["caccount1"].ToString().Trim());
            else vals[11] = let(dr, "caccount1", " ", " ");

            vals[12] = let(dr, "bank_n1", " ", dr["bank_n1"].ToString().Trim());
            vals[13] = let(dr, "bic1", " ", dr["bic1"].ToString());
            vals[14] = let(dr, "ks1", " ", dr["ks1"].ToString());

            vals[19] = let(dr, "bank_n2", " ", dr["bank_n2"].ToString().Trim());
            vals[20] = let(dr,"bic2", " ", " " + dr["bic2"].ToString());
            vals[21] = let(dr, "ks2", " ", dr["ks2"].ToString());
           

            vals[15] = let(dr, "ccorr2", "", dr["ccorr2"].ToString());
            if (dr["paystatus"] != DBNull.Value)
                vals[16] = let(dr, "cppu2", "0", dr["cppu2"].ToString().Trim());
            else vals[16] = let(dr, "cppu2", "", dr["cppu2"].ToString().Trim());

            vals[17] = let(dr, "corr_n2", " ", dr["corr_n2"].ToString().Trim());
            if (dr["caccount2"].ToString() != "00000000000000000000")
                vals[18] = let(dr, "caccount2", " ", " " + dr["caccount2"].ToString().Trim());
            else vals[18] = " ";

            // A missing line_pl falls back to the user's NASTR_LINE_PL setting after a leading
            // space.
            vals[25] = let(dr, "line_pl", " " + nastrLinePL, dr["line_pl"].ToString());
            // A setting of "0" leaves the field null, so the template gets no value for it. A null
            // setting counts as empty.
            if ((nastrCodePL ?? "").Trim() != "0") vals[26] = " " + nastrCodePL/*code_pl*/;
            if ((nastrValuePL ?? "").Trim() != "0") vals[24] = " " + nastrValuePL;

            // The time setting is copied unconditionally; a null setting gives a single space.
            vals[23] = " " + nastrTimePL;
            // An operation type that is null, empty or "0" defaults to "01".
            if (nastrViewOper == null | nastrViewOper == "" | nastrViewOper == "0") nastrViewOper = "01";
            vals[22] = " " + nastrViewOper;

            // When paystatus is present, a missing field prints as two spaces, otherwise as one;
            // slots 27 to 31 and slot 33 all follow this rule.
            if (dr["paystatus"] != DBNull.Value)
                vals[27] = let(dr, "paycincome", "  ", " " + dr["paycincome"].ToString());
            else vals[27] = let(dr, "paycincome", " ", " " + dr["paycincome"].ToString());
            if (dr["paystatus"] != DBNull.Value)
                vals[28] = let(dr, "paycate", "  ", " " + dr["paycate"].ToString());
            else vals[28] = let(dr, "paycate", " ", " " + dr["paycate"].ToString());
            if (dr["paystatus"] != DBNull.Value)
                vals[29] = let(dr, "payreason", "  ", " " + dr["payreason"].ToString().Trim());
            else vals[29] = let(dr, "payreason", " ", " " + dr["payreason"].ToString().Trim());
            if (dr["paystatus"] != DBNull.Value)
                vals[30] = let(dr, "payperiod", "  ", " " + dr["payperiod"].ToString().Trim());
            else vals[30] = let(dr, "payperiod", " ", " " + dr["payperiod"].ToString().Trim());
            if (dr["paystatus"] != DBNull.Value)
                vals[31] = let(dr, "payincnumb", "  ", " " + dr["payincnumb"].ToString().Trim());
            else vals[31] = let(dr, "payincnumb", " ", " " + dr["payincnumb"].ToString().Trim());

            // pay_date is reformatted as a short date; a null column gives "" through ToString, so
            // this step is skipped.
            string pay_date = "";
            if (dr["pay_date"] != null && dr["pay_date"].ToString() != "")
            {
                DateTime da = Convert.ToDateTime(dr["pay_date"].ToString().Trim());
                    pay_date = da.ToShortDateString();
            }
            // Slot 32 uses payincdate when it is neither null nor empty, and otherwise the
            // reformatted pay_date; paystatus changes only the default used when the chosen column
            // is null.
            if (dr["paystatus"] != DBNull.Value)
            {
                if (dr["payincdate"] != DBNull.Value)
                {
                    if (dr["payincdate"].ToString() != "")
                    {
                        vals[32] = let(dr, "payincdate", "  ", " " + dr["payincdate"].ToString().Trim());
                    }
                    else
                    {
                        vals[32] = let(dr, "pay_date", "  ", " " + pay_date);
                    }

                }
                else
                {
                    vals[32] = let(dr, "pay_date", "  ", " " + pay_date);
                }
            }
            else if (dr["payincdate"] != DBNull.Value)
            {
                if (dr["payincdate"].ToString() != "")
                {
                    vals[32] = let(dr, "payincdate", " ", " " + dr["payincdate"].ToString().Trim());
                }
                else
                {
                    vals[32] = let(dr, "pay_date", " ", " " + pay_date);
                }
            }
            else
            {
                vals[32] = let(dr, "pay_date", " ", " " + pay_date);
            }

            if (dr["paystatus"] != DBNull.Value)
                vals[33] = let(dr, "payinctype", "  ", " " + dr["payinctype"].ToString().Trim());
            else vals[33] = let(dr, "payinctype", " ", " " + dr["payinctype"].ToString().Trim());

            // note1 is split at the first "НДС": "Оплата НДС 20%" puts "Оплата " in slot 34 and
            // "НДС 20%" in slot 35. When there is no match, the whole note goes to slot 34 and
            // slots 35 to 38 get a single space.
            int pointNDS = note1.IndexOf("НДС");
            if (pointNDS > -1)
            {
                vals[34] = note1.Substring(0, pointNDS);
                vals[35] = note1.Substring(pointNDS);
            }
            else
            {
                vals[34] = note1;
                vals[35] = " ";
                vals[36] = " ";
                vals[37] = " ";
                vals[38] = " ";
            }

            return vals;
        }

        private void newGen()
        {
            string row_id = Request.QueryString["stDoc"];

            // These column names become XML element names in ds.GetXml(), and the XSLT templates
            // select them by those names; each trailing number is the fillRowVals index.
            DataTable dt = new DataTable("data");
            addColumn(dt, "DATE_IBANK", "System.String");//0
            addColumn(dt, "DATE_ACPT", "System.String");//1
            addColumn(dt, "NUMBER", "System.String");//2
            addColumn(dt, "DATE", "System.String");//3
            addColumn(dt, "view_pl", "System.String");//4
            addColumn(dt, "pay_status", "System.String");//5
            addColumn(dt, "SUMMA1", "System.String");//6
            addColumn(dt, "SUMMA2", "System.String");//7
            addColumn(dt, "CCORR1", "System.String");//8
            addColumn(dt, "CPPU1", "System.String");//9
            addColumn(dt, "CORR_N1", "System.String");//10
            addColumn(dt, "CACCOUNT1", "System.String");//11
            addColumn(dt, "BANK_N1", "System.String");//12
            addColumn(dt, "BIC1", "System.String");//13
            addColumn(dt, "KS1", "System.String");//14
            addColumn(dt, "CCORR2", "System.String");//15
            addColumn(dt, "CPPU2", "System.String");//16
            addColumn(dt, "CORR_N2", "System.String");//17
            addColumn(dt, "CACCOUNT2", "System.String");//18
            addColumn(dt, "BANK_N2", "System.String");//19
            addColumn(dt, "BIC2", "System.String");//20
            addColumn(dt, "KS2", "System.String");//21
            addColumn(dt, "view_op", "System.String");//22
            addColumn(dt, "time_pl", "System.String");//23
            addColumn(dt, "value_pl", "System.String");//24
            addColumn(dt, "linePl", "System.String");//25
            addColumn(dt, "code_pl", "System.String");//26
            addColumn(dt, "paycincome", "System.String");//27
            addColumn(dt, "paycate", "System.String");//28
            addColumn(dt, "payreason", "System.String");//29
            addColumn(dt, "payperiod", "System.String");//30
            addColumn(dt, "payincnumb", "System.String");//31
            addColumn(dt, "payincdate", "System.String");//32
            addColumn(dt, "payinctype", "System.String");//33
            addColumn(dt, "primech", "System.String"); //34
            addColumn(dt, "primech1", "System.String"); //35
            addColumn(dt, "primech2", "System.String"); //36
            addColumn(dt, "primech3", "System.String"); //37
            addColumn(dt, "primech4", "System.String"); //38
            // fillRowVals runs here, and it also sets links, which the file name below uses.
            dt.Rows.Add(fillRowVals());//39 столбцов
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);

               XmlDocument doc = new XmlDocument();
               doc.LoadXml(ds.GetXml());

            XslCompiledTransform xsl = new XslCompiledTransform();

            string templateName = "";
            // The four payment-order kinds use the plat template and every other kind uses
            // memorder; the same name also picks the output subfolder.
            if (row_id.ToUpper() == "DOCUMENTS_0401002" || row_id.ToUpper() == "DOCUMENTS_T0401002" || row_id.ToUpper() == "DOCUMENTS_0401003" || row_id.ToUpper() == "DOCUMENTS_VID_PP")
                templateName = "plat";
            else
                templateName = "memorder";

            // выбор шаблона печатной формы
            string fileTemplateName = Request.QueryString["templ"];
            string fileTemplatePath = null;
            // A non-blank templ value is resolved inside the templates folder. If the path leaves
            // that folder or the file does not exist, the default template is loaded and a warning
            // naming the default path is logged.
            if (fileTemplateName != null && fileTemplateName.Trim() != "")
                fileTemplatePath = getTemplatePath(fileTemplateName);
            if (fileTemplateName == null || fileTemplateName.Trim() == "")
            {
                xsl.Load(Server.MapPath(string.Format("templates\\{0}.xslt", templateName)));
            }
            else if (fileTemplatePath == null || !File.Exists(fileTemplatePath))
            {
                WebBudget.Logger.Warn("Не найден пользовательский шаблон:" + Server.MapPath(string.Format("templates\\{0}.xslt", templateName)));
                xsl.Load(Server.MapPath(string.Format("templates\\{0}.xslt", templateName)));
            }
            else xsl.Load(fileTemplatePath);

            // The output name is the first requested link followed by a random number: link 12 and
            // 845123 give "12845123.htm".
            Random rnd = new Random();
            string link = links[0];

            string fileName = link + rnd.Next().ToString() + ".htm";


            StringBuilder stringBuilder = new StringBuilder();
            TextWriter ms = new StringWriter(stringBuilder);
            // The transform writes into a StringBuilder, and no parameters are passed to the
            // stylesheet.
            xsl.Transform(doc, null, ms);
            // The subfolder name is the current short date and time, with dots and colons replaced
            // by underscores.
            string reportPath = DateTime.Now.ToShortDateString().Replace('.', '_') + "_" + DateTime.Now.ToShortTimeString().Replace(':', '_');
            FileInfo file = new FileInfo(WebBudget.PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + templateName + @"\" + reportPath) + @"\" + fileName);
            if (file.Exists)
            {
                file.Delete();
            }
            // Escaped <br/> tags produced by the transform are turned back into real line breaks,
            // and the page is saved as UTF-16.
            File.WriteAllText(WebBudget.PathProvider.Current.MapUserPhisicalPrint(@"HTMLREPS\" + templateName + @"\" + reportPath) + @"\" + fileName, stringBuilder.ToString().Replace("&#60;br/&#62;", "<br/>"), Encoding.GetEncoding("utf-16"));
            // The browser is redirected to the virtual path of the same file, which ends the
            // request.
            Response.Redirect(WebBudget.PathProvider.Current.MapUserVirtualPrint(@"HTMLREPS\" + templateName + @"\" + reportPath) + @"\" + fileName);
        }

        /// <summary>
        /// Returns the full path of fileTemplateName under the templates folder, or null when the
        /// combined path resolves outside it, as "..\\web.config" would. The separator is appended
        /// first so that a sibling folder such as "templates2" cannot pass the prefix check.
        /// </summary>
        private string getTemplatePath(string fileTemplateName)
        {
            string baseDir = Path.GetFullPath(Server.MapPath("templates"));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileTemplateName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                return null;
            return fullPath;
        }

        /// <summary>
        /// Returns val1 when the column is DBNull and val2 otherwise. Callers build val2 before the
        /// call, which works for a null column because ToString on DBNull returns "".
        /// </summary>
        private string let(DataRow dr, string ColumnName, string val1, string val2)
        {
            string res;
            if (dr[ColumnName] == DBNull.Value)
                res = val1;
            else
                res = val2;
            return res;
        }

        /// <summary>
        /// Caching is turned off so that each request builds the form again instead of showing a
        /// stored copy.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            newGen();

        }

        protected override void OnInit(EventArgs e)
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

        protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
        protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }
    }
}
