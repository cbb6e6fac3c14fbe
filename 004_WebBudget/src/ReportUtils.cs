/*
 * Builds the data behind a report's control panel and loads report templates. getReportControls
 * checks that the report and variant codes are integers. It then has FixOtbors bring the user's
 * filter in line with the report's standard selections, and has getVariantTables list or create
 * saved variants. Next it loads the query objects and appends tables through addTree, addDictParam
 * and getSelectedLinks in that order. The result is wrapped in ReportControls and cached.
 * GetTemplateDataSet reads a template from the database, or from a file in the user's report
 * directory when the database returns no tables, and fills a header describing its source.
 */
using AjaxPro;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Infragistics.WebUI.UltraWebGrid;
using WebBudget;
using Allabex.CellConvert;
using Allabex.Core.Repmaker.Cache;


/// <summary>
/// Summary description for ReportUtils.
/// </summary>
public class ReportUtils
{
    #region Объекты запроса

    /// <summary>
    /// Очистка фильтра.
    /// </summary>
    /// <param name="repNum">Код отчёта</param>
    private static void FixOtbors(string repNum)
    {
        // Takes this user's newest filter on the report (highest orders); null when there is none,
        // which skips the loop and goes straight to creating one.
        object t = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", UserID.Current.UID, repNum));
        bool b = true;
        // Each newest filter whose selections differ from the standard ones is deleted and the
        // next newest is fetched. This repeats until one matches (b becomes false) or none remain
        // (t is null). E.g. with filters at orders 3 and 2, where 3 is stale and 2 matches: 3 is
        // deleted, 2 is fetched and kept.
        while (t != null && b)
        {
            if (!UFequalSF1(t.ToString(), repNum)) 
            { 
                deleteUF1(t.ToString()); 
            }
            else
            {
                b = false;
            }
            if (b)
            {
                // Same query as before the loop; only the deletion just done makes it return a
                // different row, so it must come after deleteUF1.
                t = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", UserID.Current.UID, repNum));
            }
        }
        // Reached with t null only when every filter was deleted or none existed, so the user ends
        // up with one filter that mirrors the standard selections.
        if (t == null) 
        { 
            t = createUserFilter1(repNum); 
        }
    }

    /// <summary>
    /// Проверка, что строка является целым числом.
    /// </summary>
    /// <param name="value">Проверяемая строка.</param>
    /// <returns>Число да, нет нет.</returns>
    private static bool isSqlNumber(string value)
    {
        long number;
        // Default integer parsing accepts surrounding whitespace and a leading sign; null, empty,
        // fractional or out-of-range strings give false.
        return long.TryParse(value, out number);
    }

    /// <summary>
    /// Создание набора данных для управляющих элементов отчёта.
    /// </summary>
    /// <param name="link">Код отчёта</param>
    /// <param name="variant">Вариант отчёта</param>
    /// <returns>ReportControls</returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static Allabex.Reports.ReportControls getReportControls(string link, string variant)
    {
        // The report code must be numeric; the variant may be empty but must be numeric if given.
        // Either failure returns null before any database work.
        if (!isSqlNumber(link) || (!string.IsNullOrEmpty(variant) && !isSqlNumber(variant)))
        {
            return null;
        }

        // очистка пользовательского фильтра
        FixOtbors(link);

        // Variants are loaded before the query objects; getVariantTables may create a variant as a
        // side effect.
        DataSet ds = getVariantTables(link, variant);
        DataSet dst = Exec_m_get_squery_objects(link);

        // Copied because a DataTable can belong to only one DataSet; the variants table is
        // appended after the tables the procedure returned.
        dst.Tables.Add(ds.Tables[0].Copy());
        // Order matters: getSelectedLinks writes rows into the DictParam table, so addDictParam
        // must run before it; addTree and getSelectedLinks both search Tables[0] by obj_code.
        ReportUtils.addTree(ref dst);
        ReportUtils.addDictParam(ref dst);
        ReportUtils.getSelectedLinks(ref dst);

        WebBudget.UserSqlDates dates = WebBudget.UserSqlDates.Instance;

        // The control set is built from the whole DataSet, the user id and the user's begin, end
        // and current dates.
        Allabex.Reports.ReportControls repCtrl = new Allabex.Reports.ReportControls(
                dst,
                WebBudget.UserID.Current.UID,
                dates.Begin,
                dates.End,
                dates.Current
                );

        repCtrl.SetUserValue(dst);

        // The key joins the fixed prefix with repCtrl.Link(), so entries are told apart by that
        // link.
        WebBudget.WBCache.Set(repCtrl, "reportControl" + repCtrl.Link());

        return repCtrl;
    }

    /// <summary>
    /// Получение таблиц с вариантам.
    /// </summary>
    /// <param name="link">Код отчёта.</param>
    /// <param name="variant">Вариант.</param>
    /// <returns>DataSet с таблицами</returns>
    private static DataSet getVariantTables(string link, string variant)
    {
        // ddd is the variant id this user stored for the report; u_v is the report's setting for
        // whether variants are used at all.
        string ddd = SqlCommon.ExecuteScalar("select value from object_var_values where link_up=" + link + " and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users=" + UserID.Current.UID);
        string u_v = SqlCommon.ExecuteScalar("select value from object_var_values where link_up=" + link + " and property=(select top 1 link from s_objects where code='SQUERY_USE_VARIANT')");

        // A missing setting counts as "0". With variants off, the user's stored variant is
        // ignored, so the auto-selection further down cannot run.
        if (u_v == null) { u_v = "0"; }
        if (u_v == "0") { ddd = null; }
        DataSet ds;
        if (string.IsNullOrEmpty(variant))
        {
            // The list keeps shared variants (users null or 0) and the current user's own. With a
            // variant given, that variant is also kept even if it belongs to another user. The
            // temp table is dropped first so a table left over from an earlier run does not
            // stop SELECT INTO.
            ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID));
        }
        else
        {
            ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
        }
        // Renamed so the copy made in getReportControls carries the name "variants".
        ds.Tables[0].TableName = "variants";

        // With variants on and an empty list, a nameless variant is created for the user and the
        // list is reloaded so it includes the new one. The new id replaces whatever variant the
        // caller passed.
        if (ds.Tables[0].Rows.Count == 0 && u_v == "1")
        {
            variant=createVariant(link, null);
            // A null or empty id from creation falls back to the query without the extra variant
            // condition.
            if (string.IsNullOrEmpty(variant))
            {
                ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID));
            }
            else
            {
                ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
            }
            ds.Tables[0].TableName = "variants";
        }
        // Per-user bit setting read through get_val_1; only the exact string "1" enables the
        // auto-selection below.
        string NASTR_REPORT_EDIT_VARIANT = SqlCommon.ExecuteScalar("exec get_val_1 'NASTR_REPORT_EDIT_VARIANT', 'BIT_VALUE'," + UserID.Current.UID);
        string coun = "0";
        if (!string.IsNullOrEmpty(ddd))
        {
            // Counts object_var rows with the stored id; "0" means the stored variant no longer
            // exists.
            coun = SqlCommon.ExecuteScalar("select count(*) from object_var where link=" + ddd);
        }

        // Auto-selection runs only when all of these hold: no variant was passed or created, the
        // stored one is absent or gone, variants are on, and the user setting allows it.
        if (string.IsNullOrEmpty(variant))
        {
            if (string.IsNullOrEmpty(ddd) || (coun == "0"))
            {
                if (u_v == "1" && NASTR_REPORT_EDIT_VARIANT == "1")
                {
                    // Looks for the user's own variant. With several, the last in USER_NAME,
                    // VAR_NAME order wins because the loop does not stop at the first match.
                    foreach (DataRow r in ds.Tables[0].Rows)
                    {
                        if ((r["users"] != System.DBNull.Value) && (r["users"].ToString().Trim() == UserID.Current.UID))
                        {
                            variant = r["link"].ToString();
                        }
                    }
                    // The user owns no variant, so one is created and the list is reloaded, as in
                    // the empty-list case above.
                    if (string.IsNullOrEmpty(variant))
                    {
                        variant=createVariant(link, null);
                        if (string.IsNullOrEmpty(variant))
                        {
                            ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID));
                        }
                        else
                        {
                            ds = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
                        }
                        ds.Tables[0].TableName = "variants";
                    }
                }

            }
        }
        // A variant picked in the loop only prevents creation. The method returns just the
        // DataSet, and the local variant value is not passed back.
        return ds;
    }

    /// <summary>
    /// Добавление дерева в DataSet.
    /// </summary>
    /// <param name="myDS">DataSet для добавления.</param>
    public static void addTree(ref DataSet myDS)
    {
        // Each SQUERY_LINK_TREE object gets its own table of tree nodes, named "T" plus its link;
        // e.g. link 57 gives table "T57".
        DataRow[] drArr = myDS.Tables[0].Select("obj_code='SQUERY_LINK_TREE'");
        // Read with user argument 0; DBNull or "0" keeps the plain tree query.
        Object NTGR = SqlCommon.ExecuteScalar("select dbo.get_val('NASTR_TREE_GROUP_RELATION', 'BIT_VALUE', 0)");
        foreach (DataRow dr in drArr)
        {
            // Plain tree: the node the object's LINK_STATE points to, plus every row whose
            // LINK_SELF is that node.
            string sql = "SELECT LINK, NAME,object,link_state FROM OBJECT_VAR WHERE LINK="
                + "(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK=" + dr["link"] + ") OR LINK_SELF="
                + "(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK=" + dr["link"] + ")";

            if (NTGR != System.DBNull.Value && NTGR.ToString().Trim() != "0")
            {
                // Grouped tree: the object's own row, or the children of its LINK_STATE node. AND
                // binds tighter than OR, so only the children are limited to the current user's
                // group gid from sysusers.
                sql = "SELECT LINK, NAME,object,link_state FROM OBJECT_VAR ov "
                          + "WHERE (LINK= " + dr["link"] + " OR (LINK_SELF="
                          + "(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK=" + dr["link"] + "))and users=(select gid from sysusers where uid=" + UserID.Current.UID + "))";
            }
            DataSet d = SqlCommon.ExecuteDataSet(sql);
            d.Tables[0].TableName = "T" + dr["link"];
            // Copied because the table still belongs to d.
            myDS.Tables.Add(d.Tables[0].Copy());
        }
    }
    /// <summary>
    /// Добавление докнастр в DataSet
    /// </summary>
    /// <param name="myDS">DataSet в который перемещаются значения</param>
    public static void addDictParam(ref DataSet myDS)
    {
        // Columns added by name alone are string-typed; getSelectedLinks adds one row per
        // selection object, so the table must exist first.
        myDS.Tables.Add("DictParam");
        myDS.Tables["DictParam"].Columns.Add("link");
        myDS.Tables["DictParam"].Columns.Add("closecode");
        myDS.Tables["DictParam"].Columns.Add("opencode");
    }
    /// <summary>
    /// Добавление связанных полей в DataSet
    /// </summary>
    /// <param name="myDS">DataSet в который перемещаются значения</param>
    public static void getSelectedLinks(ref DataSet myDS)
    {
        // Both standard (SQUERY_OTBOR) and user (SQUERY_USER_OTBOR) selection objects are handled.
        DataRow[] drArr = myDS.Tables[0].Select("obj_code='SQUERY_OTBOR' or obj_code='SQUERY_USER_OTBOR'");
        foreach (DataRow dr in drArr)
        {
            // Each selection's records go into a table named "O" plus its link; e.g. link 57 gives
            // "O57".
            string sql = "SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP=" + dr["link"];
            DataSet d = SqlCommon.ExecuteDataSet(sql);
            d.Tables[0].TableName = "O" + dr["link"];
            myDS.Tables.Add(d.Tables[0].Copy());
            object[] vals = new object[3];
            vals[0] = dr["link"];
            // Tables[1] holds property rows. The SQUERY_OTBOR_DICTIONARY property names the
            // dictionary whose close and open codes are looked up; only the first matching row is
            // used.
            DataRow[] olArr = myDS.Tables[1].Select("link_up=" + dr["link"] + " and prop_code='SQUERY_OTBOR_DICTIONARY'");
            string close = "";
            string open = "";
            // Without that property both codes stay empty strings, yet a row is still added, so
            // DictParam gets one row per selection object.
            if (olArr.Length > 0)
            {
                string dictname = olArr[0]["value"].ToString();
                close = SqlCommon.ExecuteScalar("select dbo.get_val('" + dictname + "','CLOSE_CODE',null)");
                open = SqlCommon.ExecuteScalar("select dbo.get_val('" + dictname + "','OPEN_CODE',null)");
            }
            vals[1] = close;
            vals[2] = open;
            // The values follow the link, closecode, opencode column order set by addDictParam.
            myDS.Tables["DictParam"].Rows.Add(vals);
        }
    }

    /// <summary>
    /// Функция удаляет фильтр.
    /// </summary>
    /// <param name="userFilterLink">Код фильтра.</param>
    private static void  deleteUF(string userFilterLink)
    {
        SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", userFilterLink));
    }
    /// <summary>
    /// Сравнение стандартных фильтров с фильтром пользователя.
    /// </summary>
    /// <param name="userFilterLink">Фильтр пользователя.</param>
    /// <param name="repNum">Код отчёта.</param>
    /// <returns>Равенство да, нет нет.</returns>
    private static bool UFequalSF(string userFilterLink,string repNum)
    {
        bool res = true;
        DataSet dsSf = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self=(select link from object_var where link_self={0} and object = (select link from s_objects where code like 'QUERY_FILTER')) order by object", repNum));
        DataSet dsUf = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} order by object", userFilterLink));
        if (dsUf.Tables[0].Rows.Count != dsSf.Tables[0].Rows.Count)
        {
            res = false;
        }
        else
        {
            for (int i = 0; i < dsSf.Tables[0].Rows.Count; i++)
            {
                if (dsSf.Tables[0].Rows[i]["object"].ToString() != dsUf.Tables[0].Rows[i]["object"].ToString())
                {
                    res = false;
                }
            }
        }
        return res;
    }

    private static void deleteUF1(string link)
    {
        // The single id is put into a #TEMP table whose name is passed to M_DEL_STEP along with
        // OBJECT_VAR and LINK. The temp table is dropped in the same batch.
        SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", link));
    }
    /// <summary>
    /// Сравнение стандартных фильтров с фильтром пользователя.
    /// </summary>
    /// <param name="link">Фильтр пользователя.</param>
    /// <param name="repNum">Код отчёта.</param>
    /// <returns>Равенство да, нет нет.</returns>
    private static bool UFequalSF1(string link, string repNum)
    {
        bool res = true;
        // Both row sets are sorted by name so the user filter's rows can be paired with the
        // report's standard selections by position.
        DataSet dsSf = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum));
        DataSet dsUf = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} order by name", link));
        // Different counts mean no match. Equal counts still fail if any user row's link_state
        // differs from the link of the standard row at the same position; e.g. links 10, 11
        // against link_states 10, 12 give false. Two empty sets give true.
        if (dsUf.Tables[0].Rows.Count != dsSf.Tables[0].Rows.Count)
        {
            res = false;
        }
        else
        {
            for (int i = 0; i < dsUf.Tables[0].Rows.Count; i++)
            {
                if (dsUf.Tables[0].Rows[i]["link_state"].ToString().Trim() != dsSf.Tables[0].Rows[i]["link"].ToString().Trim())
                {
                    res = false;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Функция создания пользовательского фильтра
    /// </summary>
    /// <param name="repNum">Номер отчета</param>
    /// <returns></returns>
    private static string createUserFilter1(string repNum)
    {
        string userId = WebBudget.UserID.Current.UID;

        string filter_code = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_FILTER'");
        // The new filter is inserted with orders 1 under the report for this user. The insert
        // yields no id, so the row is read back.
        SqlCommon.ExecuteNonQuery(string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})", filter_code, repNum, userId));
        // FixOtbors calls this only after none of the user's filters on the report remain, so the
        // newest matching row is the one just inserted.
        string userFilterLink = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_FILTER') and users={1} order by orders desc", repNum, userId));

        DataSet dsSf = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum));

        string ss = "select link from s_objects where code='SQUERY_USER_OTBOR'"; 
        string otbor_code = SqlCommon.ExecuteScalar(ss);
        string check_code = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_CHECK'");
        string value_code = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_VALUE'");

        // Each standard selection is copied as a SQUERY_USER_OTBOR child whose link_state points
        // back to it; UFequalSF1 later compares exactly that link. Quotes in the name are doubled
        // for the SQL literal.
        foreach (DataRow dr in dsSf.Tables[0].Rows)
        {
            string filter_otbor = "insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},{3},{4},{5})";
            SqlCommon.ExecuteNonQuery(string.Format(filter_otbor, otbor_code, dr["name"].ToString().Replace("'", "''"), dr["orders"], userId, userFilterLink, dr["link"]));
            // Read back by parent filter and source selection, the pair that identifies the row
            // just inserted.
            string filterOtborLink = SqlCommon.ExecuteScalar(string.Format("select * from object_var where link_self={0} and link_state={1}", userFilterLink, dr["link"]));
            // The check and value properties both start as empty strings.
            SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", filterOtborLink, check_code, userId));
            SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", filterOtborLink, value_code, userId));

            DataSet dsSfv = SqlCommon.ExecuteDataSet(string.Format("select * from object_var_records where link_up={0}", dr["link"]));

            // The copy's record list is cleared, then filled with every record of the standard
            // selection, so the user starts from the standard choices.
            WebBudget.NewLib.clearOVR(filterOtborLink);
            foreach (DataRow OVRrow in dsSfv.Tables[0].Rows)
                WebBudget.NewLib.addOVR(filterOtborLink, OVRrow["record"].ToString());
        }

        return userFilterLink;
    }
    /// <summary>
    /// Получение таблиц объектов запроса.
    /// </summary>
    /// <param name="repNum">Код отчёта.</param>
    /// <returns>DataSet с таблицами.</returns>
    private static DataSet Exec_m_get_squery_objects(string repNum)
    {
        string userId = WebBudget.UserID.Current.UID;
        // The first returned table is renamed "obj"; addTree and getSelectedLinks search it by
        // obj_code.
        string q = "exec M_GET_SQUERY_OBJECTS " + repNum + "," + userId;
        DataSet ds = SqlCommon.ExecuteDataSet(q);
        ds.Tables[0].TableName = "obj";
        return ds;
    }
    /// <summary>
    /// Функция создания варианта.
    /// </summary>
    /// <param name="repNum">Код отчёта.</param>
    /// <param name="nameVar">Имя варианта.</param>
    /// <returns>Код варианта.</returns>
    public static string createVariant(string repNum, string nameVar)
    {
        // The procedure's output id is selected and returned as a string. A null name becomes
        // empty and quotes are doubled. getVariantTables treats a null or empty result as failure.
        string ob = SqlCommon.ExecuteScalar("declare @resVar int exec IsvSqueryCreateVariant 1," + repNum + "," + UserID.Current.UID + ",'" + (nameVar ?? "").Replace("'", "''") + "',null,@resVar output select @resVar");
        return ob;
    }

    /// <summary>
    /// Получение датасета шаблона.
    /// </summary>
    /// <param name="templateName">Имя шаблона.</param>
    /// <returns>DataSet с таблицами.</returns>
    public static DataSet GetTemplateDataSet(string templateName, out Allabex.Core.Repmaker.Cache.TemplateHeaderStructure templateHeader)
    {
        // Starts as an empty DataSet, so a database error, which is only logged, leads to the file
        // branch instead of an exception.
        DataSet templateDataSet = new DataSet();
        templateHeader = new Allabex.Core.Repmaker.Cache.TemplateHeaderStructure();
        // Quotes are doubled only for the SQL literals; the raw name is still used for the header
        // and the file path.
        string sqlTemplateName = (templateName ?? "").Replace("'", "''");
        try
        {
            WebBudget.Logger.Debug("Получение шаблона из базы");
            templateDataSet = SqlCommon.ExecuteDataSet(string.Format("exec m_get_shabl_prop '{0}'", sqlTemplateName));
        }
        catch (Exception e)
        {
            WebBudget.Logger.Warn("Ошибка при получении шаблона из базы " + e.Message);
        }
        // Any table returned by m_get_shabl_prop means the template is taken from the database.
        if (templateDataSet.Tables.Count!=0)
        {
            templateHeader.FileName = templateName;
            templateHeader.FileSize = 0;
            // For database templates the size is set to 0 and the connection string is stored as
            // FileSourceHash.
            templateHeader.FileSourceHash = WebBudget.UserID.ConnString;
            templateHeader.FileSourceType = Allabex.Core.Repmaker.RepmakerEnum.TemplateType.DataBase;
            // If the date query throws or its text does not parse, FileDateTime stays
            // DateTime.MinValue.
            DateTime dateTime= new DateTime();
            try
            {
                DateTime.TryParse(WebBudget.SqlCommon.ExecuteScalar(string.Format("exec m_get_shabl_dt @Shabl='{0}'", sqlTemplateName)), out dateTime);
            }
            catch (Exception)
            {
                WebBudget.Logger.Error("Ошибка преобразования даты шаблона m_get_shabl_dt ("+templateName+")");
            }
            templateHeader.FileDateTime = dateTime;
        }
        else
        {
            // Trailing backslashes on ReportDir are trimmed so exactly one separator
            // joins it with the name, e.g. "C:\rep\" and "a.xls" give "C:\rep\a.xls".
            string path = string.Format("{0}\\{1}", WebBudget.UserID.Current.ReportDir.TrimEnd('\\'), templateName);
            CellConvert cellConvert;
            try
            {
                WebBudget.Logger.Debug("Получение шаблона из файла " + path);
                cellConvert = new CellConvert();
                templateDataSet = cellConvert.ConvertToDataSet(path);
                // A null result is only logged; the header is still filled and null is returned.
                if (templateDataSet == null)
                {
                    WebBudget.Logger.Error(string.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}", cellConvert.ErrorsCount, cellConvert.Errors));
                }
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет", path), ex);
                // Unlike database errors, conversion exceptions are logged with the path and
                // rethrown to the caller.
                throw;
            }

            // FileInfo.Length throws if the file does not exist; the file's creation time becomes
            // the template date.
            FileInfo fileInfo = new FileInfo(path);
            templateHeader.FileName = templateName;
            templateHeader.FileSize = fileInfo.Length;
            templateHeader.FileSourceHash = path;
            templateHeader.FileSourceType = Allabex.Core.Repmaker.RepmakerEnum.TemplateType.LocalFile;
            templateHeader.FileDateTime = fileInfo.CreationTime;
        }
        return templateDataSet; 
    }

    public static DataSet GetTemplateDataSet(string templateName)
    {
        TemplateHeaderStructure templateHeader;

        // Overload for callers that need only the data; the header is discarded.
        return GetTemplateDataSet(templateName, out templateHeader);
    }

    #endregion
}
