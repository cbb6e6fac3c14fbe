/*
 * Renders a payment order as a printable page. Page_Load reads a comma-separated list of record
 * links from the query string and loads the records through a configurable stored-procedure batch
 * built around a temp table named after the session. It then looks up bank names and tax numbers
 * for the two accounts of the first record and writes formatted, HTML-encoded values into fixed
 * cells of Table2. Header fields come from the first returned row, while the sum is totalled over
 * every returned row. m_group_str, fed by m_get_param and m_nth_index, turns sorted rows into one
 * grouped text line, and m_get_prim applies it per link.
 */
namespace DocumentPrinting
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web.SessionState;
    using System.Web.UI;

    using Infragistics.WebUI.UltraWebGrid;
    using Infragistics.WebUI.UltraWebGrid.ExcelExport;
    using Infragistics.WebUI.UltraWebNavigator;

    using System.Data.SqlClient;
    using WebBudget;
    using System.CodeDom;

    public partial class check : System.Web.UI.Page
    {
        /// <summary>
        /// A new instance is created on every Page_Load and passed to WebBudget.Utils.GetDataTables
        /// together with the record query.
        /// </summary>
        public Hashtable columnsTypes;

        #region Объявление методов

        /// <summary>
        /// Returns item number num of a cSep-separated list, or "" for an empty list or when
        /// the list has no such item.
        /// </summary>
        private string m_get_param(string cList, int num, string cSep)
        {
            string cRes;
            if (cList == "")
            {
                cRes = "";
            }
            else
            {
                // Wrapping the list in separators puts item k between separator k+1 and separator
                // k+2. Example: "cdiv##(#.#." with "#" becomes "#cdiv##(#.#.#", and num 2 spans
                // the separators at 6 and 8, giving "(".
                cList = cSep + cList + cSep;
                int nBeg = m_nth_index(cList, cSep, num + 1);
                int nEnd = m_nth_index(cList, cSep, num + 2);
                // A missing start or end separator means num is past the last item, so the result
                // is "".
                if ((nBeg == -1) | (nEnd == -1))
                {
                    cRes = "";
                }
                else
                {
                    cRes = cList.Substring(nBeg + cSep.Length, nEnd - nBeg - cSep.Length);
                }
            }

            return cRes;
        }
        /// <summary>
        /// Returns the index of the n-th non-overlapping occurrence of sep in s, or -1 when there
        /// are fewer than n. For n of 0 or less the loop never runs and -1 comes back.
        /// </summary>
        private static int m_nth_index(string s, string sep, int n)
        {
            int pos = -1;
            for (int k = 0; k < n; k++)
            {
                // The first search starts at 0. Each later search starts just past the previous
                // match, so adjacent separators such as "##" count as two occurrences.
                pos = s.IndexOf(sep, pos < 0 ? 0 : pos + sep.Length);
                if (pos == -1)
                {
                    return -1;
                }
            }
            return pos;
        }
        /// <summary>
        /// Builds one text from the rows of dt. Rows are filtered by LINK and sorted, then runs of
        /// equal values are marked per column, and each marked cell is written with the surrounding
        /// text taken from its control row. Column j of dt is read by position and paired with
        /// control row j, so dt needs at least count columns plus a LINK column when v_link is
        /// given.
        /// </summary>
        private string m_group_str(System.Data.DataTable dt, string v_link, string v_div, string[,] v_i, int count)
        {
            //dt      - таблица
            //v_link  - номер проводки (если null - то все записи)
            //v_div   - разделитель между записями
            //v_i     - управляющий массив
            //count   - количество колонок в dt
            //поэлементное описание управляющего массива
            // 0-8          - элементы управляющий строки
            // 9-18         - маски для условий объединения
            // v_i[i,0][0+9] - пропускать запись если 0 или равно "0" или "false"
            // v_i[i,1][1+9] - признак поля-счета (если 0 или равно "0" или "false")
            // v_i[i,2][2+9] - префикс поля
            // v_i[i,3][3+9] - запись если по полю 1 запись
            // v_i[i,4][4+9] - запись если по полю несколько записей
            // v_i[i,5][5+9] - включать пустые записи
            // v_i[i,6][6+9] - пропускать если в итоговой строке есть записи
            // v_i[i,7][7+9] - брать все записи
            // v_i[i,8][8+9] - включать префикс для суммового поля

            string result = "";
            // Per control row, entries 0 to 4 are the "#"-separated items of v_i[i,0], and entries
            // 5 to 8 are "true" or "false" flags taken from the integer mask in v_i[i,1].
            string[,] rules = new string[count, 9];
            string myOrder = "";
            string myGroup = "";

            // получение правил группировки

            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    if (j < 5)
                    {
                        rules[i, j] = m_get_param(v_i[i, 0], j, "#");
                    }
                    else
                    {
                        // Entry 5 tests bit 16, entry 6 bit 8, entry 7 bit 4 and entry 8 bit 2. A
                        // mask of "8" therefore makes only entry 6 "true", "4" only entry 7, "2"
                        // only entry 8, and "0" leaves all four "false".
                        int bitValue = 1 << (9 - j);
                        rules[i, j] = ((Convert.ToInt32(v_i[i, 1]) & bitValue) == bitValue).ToString().ToLower();
                    }
                }
                if (myOrder != "")
                {
                    myOrder = myOrder + "," + rules[i, 1].Trim();
                }
                else
                {
                    myOrder = rules[i, 1].Trim();
                }
                // myGroup joins item 1 of every control row with commas and is passed as the sort
                // expression to DataTable.Select below.
                if (myGroup != "")
                {
                    myGroup = myGroup + "," + rules[i, 1].Trim();
                }
                else
                {
                    myGroup = rules[i, 1].Trim();
                }
            }

            // сортировка таблицы

            DataRow[] dtRows;
            // With v_link set, only rows whose LINK equals it are taken. The value is placed into
            // the filter text unquoted.
            if (v_link != null)
            {
                dtRows = dt.Select("LINK=" + v_link.Trim(), myGroup);
            }
            else
            {
                dtRows = dt.Select(null, myGroup);
            }

            int maxR = dtRows.Length;
            // ii[row, column] receives group markers: a group's first row holds its size, its last
            // row holds size plus 100. dii[row] counts how many columns end a group at that row.
            int[,] ii = new int[maxR, count];
            int[] dii = new int[maxR];
            for (int i = 0; i < maxR; i++)
            {
                dii[i] = 0;
                for (int j = 0; j < count; j++)
                {
                    ii[i, j] = 0;
                }
            }

            // идентификация групп автомат

            for (int j = 0; j < count; j++)
            {
                // cur is the first row of the group being scanned and old the row being tested, so
                // each column is walked once from top to bottom.
                int old = 0;
                int cur = old;
                while (old < maxR)
                {
                    // A group ends at the last row, where the short-circuit also keeps dtRows[old
                    // + 1] from being read. It also ends where the next row's value differs, or
                    // where an earlier column already ended a group at this row and entry 6 is
                    // "false". Example: values A, A, B end groups at rows 1 and 2.
                    if ((old == maxR - 1) || (((dii[old] > 0) && (rules[j, 6] == "false")) || (dtRows[old][j].ToString() != dtRows[old + 1][j].ToString())))
                    {
                        ii[cur, j] = old - cur + 1;
                        // For A, A, B this sets ii[0]=2 and ii[1]=102, then ii[2]=101, because a
                        // single-row group starts and ends on the same cell and the end marker
                        // overwrites the size.
                        ii[old, j] = old - cur + 1 + 100;
                        cur = old + 1;
                        dii[old] = dii[old] + 1;
                    }
                    old++;
                }
            }

            // сворачивание автоматных групп

            for (int j = count - 1; j >= 0; j--)
            {
                // Columns are processed right to left. total counts the non-zero markers since
                // firstR, the first row of the current group.
                int first = 0;
                int firstR = 0;
                int total = 0;
                for (int i = 0; i < maxR; i++)
                {
                    if (j < count)
                    {
                        try
                        {
                            if (ii[i, j] > 0)
                            {
                                total += 1;
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                    else
                    {
                        total += 1;
                    }
                    // A value above 100 marks a group's last row. The group collapses to one
                    // non-zero cell whose value is the marker count: 1 for a one-row group and 2
                    // for any longer one, so a value above 1 below means several rows.
                    if ((ii[i, j] > 100))
                    {
                        // With entry 8 "false" the count is kept on the group's first row; with
                        // "true" it is kept on the last row. Example: markers 2 and 102 become 2
                        // and 0, or 0 and 2.
                        if (rules[j, 8] == "false")
                        {
                            ii[i, j] = 0;
                            if (total == 0)
                            {
                                ii[firstR, j] = 1;
                            }
                            else
                            {
                                ii[firstR, j] = total;
                            }
                        }
                        else
                        {
                            ii[firstR, j] = 0;
                            if (total == 0)
                            {
                                ii[i, j] = 1;
                            }
                            else
                            {
                                ii[i, j] = total;
                            }
                        }
                        firstR = i + 1;
                        total = 0;
                    }
                }
            }

            // Each row adds its text to result. str1 is the text of the row, and str2 only records
            // whether any field of this row has been written yet.
            for (int i = 0; i < maxR; i++)
            {
                /* первоначальная конфигурация хвоста группы */
                string str1 = "";
                string str2 = "";

                for (int j = 0; j < count; j++)
                {
                    /* если не пропускать и есть что печатать */
                    if ((ii[i, j] > 0) || (rules[j, 7] == "true"))
                    {
                        // A null cell is treated as "". The next check then drops it unless entry
                        // 5 is "true".
                        string tmp;
                        if (dtRows[i][j] != DBNull.Value)
                        {
                            tmp = dtRows[i][j].ToString();
                        }
                        else
                        {
                            tmp = "";
                        }
                        

                        if ((tmp != "") || ((tmp == "") && (rules[j, 5] == "true")))
                        {
                            // The v_div separator is added before a row's first field only when
                            // result already holds text, so the output never starts with a
                            // separator.
                            if ((str1 == "") && (result != ""))
                            {
                                str1 += v_div;
                            }
                            // Entry 2 is written once per row, before that row's first field.
                            if (str2 == "")
                            {
                                str1 += rules[j, 2];
                            }
                            str1 = str1 + rules[j, 1] + tmp;
                            // Entry 4 follows values whose group spans several rows, entry 3
                            // follows single-row groups and cells included only because entry 7 is
                            // "true".
                            if (ii[i, j] > 1)
                            {
                                str1 += rules[j, 4];
                            }
                            else
                            {
                                str1 += rules[j, 3];

                            }
                            str2 += rules[j, 2];
                        }
                    }
                }
                result += str1;
            }

            return result;
        }

        /// <summary>
        /// Returns a table with one row per row of dt, holding its link and the grouped text of all
        /// rows of dt that share that link. A link present in several rows of dt yields several
        /// result rows with the same text.
        /// </summary>
        private System.Data.DataTable m_get_prim(System.Data.DataTable dt, string newName)
        {
            DataTable dtRes = new DataTable(newName);

            dtRes.Columns.Add("link", typeof(System.Int32));
            dtRes.Columns.Add("primech", typeof(System.String));

            // Each control row pairs a "#"-separated item text with a flag mask, in the shape
            // m_group_str reads, for nine positional columns of dt.
            String[,] i = new String[9, 2];

            //код         V_I[i,1][1]
            //каждый КБК  V_I[i,1][2] V_I[i,3] V_I[i,2] 
            //несколько   V_I[i,1][2] V_I[i,4] V_I[i,2]
            //итог группы V_I[i,2][8] 
            //итог всего  V_I[i,2][8]
            //код         V_I[i,2][7] 

            i[0, 0] = "cinc#(##) #) "; i[0, 1] = "0";	//инспекция
            // Traced through m_get_param, "cdiv##(#.#." gives items "cdiv", "", "(", ".", ".", and
            // the mask "8" sets only flag entry 6.
            i[1, 0] = "cdiv##(#.#.";   i[1, 1] = "8";	//раздел
            i[2, 0] = "cdep##(#.#.";   i[2, 1] = "8";	//отдел
            i[3, 0] = "ctgt##(#.#.";   i[3, 1] = "8";	//целевая
            i[4, 0] = "cexp##(#.#.";   i[4, 1] = "8";	//экон
            i[5, 0] = "citem##(#)#)";  i[5, 1] = "8";	//доп  
            i[6, 0] = "cadd_bk# Пр.###"; i[6, 1] = "0";//доп складной счет
            i[7, 0] = "note# ###"; i[7, 1] = "4";       //Примечание
            i[8, 0] = "csumma# ###"; i[8, 1] = "2";     //сумма prefix -  # 
            foreach (DataRow dr in dt.Rows)
            {
                object[] o = new object[2];
                o[0] = dr["link"];
                // Each call selects and groups all rows with this link again, so the work grows
                // with the square of the row count for one link.
                o[1] = m_group_str(dt, dr["link"].ToString(), "; ",  i, 9);
                dtRes.Rows.Add(o);
            }
            return dtRes;
        }

        /// <summary>
        /// Writes val1 into the cell when the column is null and val2 otherwise. Both texts are
        /// computed by the caller before the call, whichever one is used.
        /// </summary>
        private void let(System.Data.DataRow dr, string ColumnName, TableCell tc, string val1, string val2)
        {
            if (dr[ColumnName] == DBNull.Value)
            {
                tc.Text = val1;
            }
            else
            {
                tc.Text = val2;

            }
        }

        #endregion
     
        #region Обработчики событий

        /// <summary>
        /// Builds the page from query parameters stDoc (the document type whose properties hold the
        /// SQL and print settings) and print (comma-separated record links). Only the first link
        /// and the first returned row drive the header cells.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Turns off response caching, so every request rebuilds the page from current data.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            DataSet ds, res, res1;
            string caccount2, caccount2l;
            UserID u;
            u = WebBudget.UserID.Current;
            System.Data.SqlClient.SqlConnection cn = new SqlConnection(u.ConnectionString);


            //Вытаскивание из строки print значения Link.  
            string stDoc = Request.QueryString["stDoc"];
            // The property text is run as a procedure call after [m.TempTable] is replaced with
            // the temp table name.
            string cSQL = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "PRINT_SELECT_RECORDS_SQL");

            string dddd = Request.QueryString["print"];

            string[] aa = new String[dddd.Split(',').Length];
            string ddddd = Request.QueryString["print"];
            aa = ddddd.Split(',');
            // TryParse leaves 0 when an item is not a whole number, so "12,abc" becomes "12" and
            // "0" before any item is put into SQL.
            for (int k = 0; k < aa.Length; k++)
            {
                int linkValue;
                int.TryParse(aa[k], out linkValue);
                aa[k] = linkValue.ToString();
            }
            // The temp table name is "#t" plus the first 16 characters of the session ID, so
            // concurrent sessions get different names.
            string tempTable = "#t" + Session.SessionID.Substring(0, 16);
            string insertScript = "";
            int i2 = 0;
            foreach (string s in aa)
            {
                i2 = i2 + 1;
                // REC_ORDER keeps each link's 1-based position in the print list, e.g. "12,7"
                // inserts (12,1) and (7,2).
                insertScript = insertScript + string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", tempTable, s, i2.ToString());
            }
            cSQL = "exec " + cSQL.Replace("[m.TempTable]", tempTable);
            // The whole batch creates the temp table, fills it, runs the procedure and drops the
            // table in one call.
            cSQL = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tempTable) + insertScript + cSQL + string.Format("\r\n DROP TABLE {0}", tempTable);
            // Double quotes in the batch become two single quotes, which SQL Server reads as one
            // quote inside a string literal.
            cSQL = cSQL.Replace("\"", "''");

            // Collects, for the first link, one comma-separated line per related row with its
            // bracketed codes, sum and reference note, returned as a single string.
            string cSQLN = string.Format("declare @str varchar(8000) set @str='' select @str = @str + case when @str <> '' then ', ' else '' end + case when inc.code is null then '' else '(' + inc.code + ')' end + case when dep.code is null and div.code is null and tgt.code is null and [exp].code is null and item.code is null and add_bk.code is null then '' else '(' + isnull(dep.code, '') + '.' + isnull(div.code, '') + '.' + isnull(tgt.code, '') + '.' + isnull([exp].code, '') + '.' + isnull(item.code, '') + '.' + isnull( add_bk.code, '') + ') = ' end + convert(varchar(20), isnull(summa, 0))  +  isnull(r2a.value + '' , '') from rem2 r2 inner join rem3 r3 on r3.link_up = r2.link left join S_KBK dep on dep.LINK = R3.DEPARTMENT left join S_KBK div on div.LINK = R3.DIVISION left join S_KBK tgt on tgt.LINK = R3.TARGET_ITEM left join S_KBK [exp] on [exp].LINK = R3.EXPEND left join S_KBK item on item.LINK = R3.ITEM left join S_KBK add_bk on add_bk.LINK = R3.ADD_BK left join S_KBK inc on inc.LINK = R3.INCOME left join rem2_app r2a on r2a.link_up =r2.link and r2a.object = dbo.obj_id('REFERENCE_NOTE') where r2.link_up = {0} select @str", aa[0]);
            string note = WebBudget.SqlCommon.GetScalar(cSQLN);
            columnsTypes = new Hashtable();
            ds = WebBudget.Utils.GetDataTables(cSQL, columnsTypes);
            ds.Tables[0].TableName = "data";
            // Only the first row of "data" supplies header fields. An empty result makes Rows[0]
            // throw.
            System.Data.DataRow dr = ds.Tables["data"].Rows[0];
                     

            // Reads the corr value of the first link from rem1. A non-empty value enables the
            // payer-name lookup below.
            string ac1 = WebBudget.SqlCommon.GetScalar("select corr from rem1 where link=" + aa[0]);


            caccount2 = dr["caccount2"].ToString();
            caccount2l = dr["caccount2l"].ToString();
            res = new DataSet();
            string PlatBank = "";
            if ((caccount2 != "") & (caccount2 != null))
            {
                cn.Close();
                res = WebBudget.SqlCommon.ExecuteDataSet("select_dict_account @cFields = '[BANK_NAME] = (SELECT NAME FROM S_BANK WHERE LINK = A.BANK), [CBANK] = (select BIC from S_BANK where LINK = A.BANK)', @cWhere = ' A.OBJECT = dbo.obj_id(''DICTIONARY_ACCOUNT'')'");
                res.Tables[0].TableName = "add";
                res.Tables["add"].Select("caccount='" + caccount2 + "'");
                // PlatBank is the name of the correspondent that owns account caccount2.
                PlatBank = WebBudget.SqlCommon.GetScalar(string.Format("select name from s_corr where link = (select top 1 corr from s_account where account = '{0}')", caccount2.Replace("'", "''")));
            }

            res1 = new DataSet();
            string Platel = "";
            if ((ac1 != "") & (ac1 != null))
            {

                cn.Close();
                res1 = WebBudget.SqlCommon.ExecuteDataSet("SELECT_DICT_ACCOUNT @cWhere = ' A.OBJECT = dbo.obj_id(''DICTIONARY_PERSONAL_ACCOUNT'')'");
                res1.Tables[0].TableName = "add1";
                string cfilter = "corr=" + ac1;
                cn.Close();
                res1.Tables["add1"].Select(cfilter);
                // Platel is the name of the correspondent that owns account caccount2l, set only
                // when ac1 is non-empty.
                Platel = WebBudget.SqlCommon.GetScalar(string.Format("select name from s_corr where link = (select top 1 corr from s_account where account = '{0}')", caccount2l.Replace("'", "''")));
            }

            if ((caccount2l != "") & (caccount2l != null))
            {

                cn.Close();
                string Poluchatel = WebBudget.SqlCommon.GetScalar("select Name from s_corr where link = (select top 1 corr from s_account where account ='" + caccount2l.Replace("'", "''") + "')");
            }

            string cinnkpp2 = "";
            if (dr["caccount2"] != DBNull.Value)
            {
                // Builds a query for the INN and the REFERENCE_CPPU-linked code of the
                // correspondent that owns caccount2. Quotes in the account are doubled.
                cinnkpp2 = string.Format(@"select isnull( sc.inn, '') as inn, isnull( scc.cppu, '') as cppu 
 from s_corr sc 
 left join s_corr_cpp scc on scc.corr = sc.link and scc.object = dbo.obj_id( 'REFERENCE_CPPU') 
 where sc.link = (select top 1 corr from s_account where account = '{0}')", dr["caccount2"].ToString().Replace("'", "''"));
            }

            string cinnkpp2l = "";
            if ((caccount2l != "") & (caccount2l != null))
            {
             cinnkpp2l = string.Format(@"select isnull( sc.inn, '') as inn, isnull( scc.cppu, '') as cppu 
 from s_corr sc 
 left join s_corr_cpp scc on scc.corr = sc.link and scc.object = dbo.obj_id( 'REFERENCE_CPPU') 
 where sc.link = (select top 1 corr from s_account where account = '{0}')", caccount2l.Replace("'", "''"));
            }

            // "&nbsp" keeps an empty cell from collapsing when the tax numbers are missing.
            string cinnf = "&nbsp";        
            // The caccount2 lookup fills cinn and ckppf, and the caccount2l lookup fills cinnf and
            // ckpp.
            string ckppf = "&nbsp";
            string cinn = "&nbsp";
            string ckpp = "&nbsp";

            if (cinnkpp2 != "")
            {
                cn.Close();
                res = WebBudget.SqlCommon.ExecuteDataSet(cinnkpp2);
                res.Tables[0].TableName = "poluch";
                // Only the first row of each lookup is read. When the account has no
                // correspondent, the query returns no rows and the defaults stay.
                if ((res.Tables["poluch"].Rows.Count > 0) && (res.Tables["poluch"].Rows[0]["inn"] != DBNull.Value))
                {
                    // Values are HTML-encoded before going into cell text, which Table cells write
                    // out unencoded.
                    cinn = HttpUtility.HtmlEncode(res.Tables["poluch"].Rows[0]["inn"].ToString());
                }
                if ((res.Tables["poluch"].Rows.Count > 0) && (res.Tables["poluch"].Rows[0]["cppu"] != DBNull.Value))
                {
                    ckppf = HttpUtility.HtmlEncode(res.Tables["poluch"].Rows[0]["cppu"].ToString());
                }
            }

            if (cinnkpp2l != "")
            {
                cn.Close();
                res1 = WebBudget.SqlCommon.ExecuteDataSet(cinnkpp2l);
                res1.Tables[0].TableName = "platel";
                if ((res1.Tables["platel"].Rows.Count > 0) && (res1.Tables["platel"].Rows[0]["inn"] != DBNull.Value))
                {
                    // These two values from caccount2l go to the payer block (row 8), while those
                    // from caccount2 go to the recipient block (row 20).
                    cinnf = HttpUtility.HtmlEncode(res1.Tables["platel"].Rows[0]["inn"].ToString());
                }
                if ((res1.Tables["platel"].Rows.Count > 0) && (res1.Tables["platel"].Rows[0]["cppu"] != DBNull.Value))
                {
                    ckpp = HttpUtility.HtmlEncode(res1.Tables["platel"].Rows[0]["cppu"].ToString());
                }
            }




            cn.Close();
            // Print settings come from properties of the stDoc type. Flags count as on only when
            // the value is exactly "1".
            string snastr_lin = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc,"NASTR_LINE_PL");
            string snastr_cod = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_CODE_PL");
            string snastr_val = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_VALUE_PL");
            string snastr_vie = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_VIEW_PL");
            string snastr_tim = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_TIME_PL");
            string snastr_vieo = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_VIEW_OPER"); 
            string snastr_monW = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_MONTH_WORD");
            string snastr_lonG = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_LONG_YEAR");
            string snastr_kop = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_PAD_KOP");
            string snastr_sign = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_SUM_SIGN");
            string snastr_path = WebBudget.SqlCommon.GetUserObjectPropertyValue(stDoc, "NASTR_REPORT_PATH");

            // Sum(summa) is computed over every row of "data", so each row, including dr, holds
            // the total of all printed records. Example: rows of 100 and 50 give summa1 = 150.
            ds.Tables["data"].Columns.Add("summa1", typeof(System.Double), "Sum(summa)");

            
            Table2.Rows[0].Cells[0].Text = "&nbsp";
            Table2.Rows[0].Cells[2].Text = "&nbsp";

            //number === Номер          
            let(dr, "number", Table2.Rows[3].Cells[0], "ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № ", "ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № " + HttpUtility.HtmlEncode(dr["number"].ToString().Trim()));
            // The date is checked again inside the argument because it is converted before let
            // runs.
            let(dr, "date", Table2.Rows[3].Cells[1], "&nbsp", dr["date"] == DBNull.Value ? "&nbsp" : WebBudget.NewLib.dateprop1(System.Convert.ToDateTime(dr["date"].ToString()), snastr_lonG == "1", snastr_monW == "1"));
            Table2.Rows[3].Cells[3].Text = "&nbsp";
            Table2.Rows[3].Cells[5].Text = "&nbsp";

            //summa === Сумма          
            let(dr, "summa1", Table2.Rows[5].Cells[1], "&nbsp", WebBudget.NewLib.summaprop1(System.Convert.ToDouble(dr["summa1"].ToString()), true, snastr_kop == "1", snastr_sign == "1"));

            //////////////// Плательщик ////////////////
            Table2.Rows[8].Cells[0].Text = "ИНН " + cinnf;
            Table2.Rows[8].Cells[1].Text = "КПП " + ckpp;
            // The same total is formatted with the padding flag off, unlike the row 5 amount,
            // which uses the NASTR_PAD_KOP setting.
            let(dr, "summa1", Table2.Rows[8].Cells[3], "&nbsp", WebBudget.NewLib.summaprop1(System.Convert.ToDouble(dr["summa1"].ToString()), false, false, snastr_sign == "1"));

            string stp;
            string stp2;
            string stp3;          
            stp = string.Empty;
            stp2 = string.Empty;
            stp3 = string.Empty;

            // Row 9 shows the owner of caccount2, then the owner of caccount2l and caccount2l in
            // brackets. The bracketed parts stay empty when ac1 is empty, giving e.g. "&nbsp Name(
            // л/с )".
            if ((caccount2 != "") & (caccount2 != null))
            { stp = PlatBank; }
            if ((ac1 != "") & (ac1 != null))
            {
                stp2 = Platel;
                stp3 = caccount2l;
            }

            Table2.Rows[9].Cells[0].Text = string.Format("&nbsp {0}({1} л/с {2})", HttpUtility.HtmlEncode(stp), HttpUtility.HtmlEncode(stp2), HttpUtility.HtmlEncode(stp3));
            let(dr, "caccount2", Table2.Rows[11].Cells[1], "&nbsp", HttpUtility.HtmlEncode(dr["caccount2"].ToString().Trim()));

            //////////////// Банк получателя ////////////////
            Table2.Rows[14].Cells[0].Text = "&nbsp";
            // The city is appended to the bank name only when it is neither null nor empty.
            if (dr["bank2_city"] != DBNull.Value)
            {
                if (dr["bank2_city"].ToString() != "")
                {
                    let(dr, "bank2_n", Table2.Rows[14].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim() + " " + dr["bank2_city"].ToString().Trim()));
                }
                else
                {
                    let(dr, "bank2_n", Table2.Rows[14].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim()));
                }
            }
            else
            {
                let(dr, "bank2_n", Table2.Rows[14].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim()));
            }
            let(dr, "bank2_bic", Table2.Rows[14].Cells[2], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_bic"].ToString()));

            let(dr, "bank2_ks", Table2.Rows[15].Cells[1], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_ks"].ToString()));

            //////////////// Банк плательщика ////////////////
            if (dr["bank2_city"] != DBNull.Value)
            {
                // Rows 17 and 18 are filled from the same bank2_n, bank2_city, bank2_bic and
                // bank2_ks columns as rows 14 and 15.
                if (dr["bank2_city"].ToString() != "")
                {
                    let(dr, "bank2_n", Table2.Rows[17].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim() + " " + dr["bank2_city"].ToString().Trim()));
                }
                else
                {
                    let(dr, "bank2_n", Table2.Rows[17].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim()));
                }
            }
            else
            {
                let(dr, "bank2_n", Table2.Rows[17].Cells[0], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_n"].ToString().Trim()));
            }
            let(dr, "bank2_bic", Table2.Rows[17].Cells[2], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_bic"].ToString()));

            let(dr, "bank2_ks", Table2.Rows[18].Cells[1], "&nbsp", HttpUtility.HtmlEncode(dr["bank2_ks"].ToString()));

            Table2.Rows[20].Cells[0].Text = "ИНН " + cinn;
            Table2.Rows[20].Cells[1].Text = "КПП " + ckppf;

            Table2.Rows[21].Cells[0].Text = "&nbsp";
            if ((caccount2 != "") & (caccount2 != null))
            { Table2.Rows[21].Cells[0].Text = HttpUtility.HtmlEncode(PlatBank); }

            let(dr, "caccount2", Table2.Rows[20].Cells[3], "&nbsp", HttpUtility.HtmlEncode(dr["caccount2"].ToString().Trim()));
            Table2.Rows[24].Cells[3].Text = "&nbsp";

            Table2.Rows[25].Cells[5].Text = "&nbsp" + HttpUtility.HtmlEncode(snastr_cod);
            Table2.Rows[24].Cells[1].Text = "&nbsp" + HttpUtility.HtmlEncode(snastr_val);
            Table2.Rows[23].Cells[3].Text = "&nbsp" + HttpUtility.HtmlEncode(snastr_tim);
            // The NASTR_VIEW_OPER setting falls back to "01" when it is missing, empty or "0".
            if ((snastr_vieo == null) | (snastr_vieo == "") | (snastr_vieo == "0"))
            { snastr_vieo = "01"; }

            Table2.Rows[23].Cells[1].Text = "&nbsp" + HttpUtility.HtmlEncode(snastr_vieo);

            //Таблица с линиями 
            Table2.Rows[26].Cells[0].Text = "&nbsp";
            // The line row is cleared so each of its seven cells renders as a non-breaking space.
            Table2.Rows[26].Cells[1].Text = "&nbsp";
            Table2.Rows[26].Cells[2].Text = "&nbsp";
            Table2.Rows[26].Cells[3].Text = "&nbsp";
            Table2.Rows[26].Cells[4].Text = "&nbsp";
            Table2.Rows[26].Cells[5].Text = "&nbsp";
            Table2.Rows[26].Cells[6].Text = "&nbsp";

            // Row 27 holds the per-line text built by the query on the first link, encoded for
            // HTML.
            Table2.Rows[27].Cells[0].Text = HttpUtility.HtmlEncode(note);

       }

        #endregion

        #region -----------------Код, автоматически созданный Web Form Designer-----------------

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so anything it wires up is in place when
        /// Init handlers fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
        }

        #endregion
    }
}
