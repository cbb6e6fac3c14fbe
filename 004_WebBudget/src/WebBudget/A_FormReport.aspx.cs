/*
 * Builds a report settings page. On load it resolves the report link and code from the query
 * string, builds or reuses a cached ReportControls object from many database tables, applies the
 * chosen or default variant, and hands the result to the browser as hidden fields, a tree
 * description string and serialized arrays. The cache key "reportControl" plus the report link is
 * the shared state: Page_Load, applyVariant, GetToolBarModel, saveNastrs and the Ajax methods all
 * read or reset it. Settings reach the database in two steps: the saveReportParam Ajax call stores
 * raw strings in WBCache, then a later load with changeVar=1, or createNewVariant, reads them back
 * through saveNastrs. Other helpers create per-user filter and selection rows in object_var and
 * object_var_values.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using System.Reflection;
using Allabex.Reports;

namespace WebBudget
{
	/// <summary>  
	/// Форма для вывода отчета - набор контролов (дерево управления отчетом - слева, 
	/// контролы для настройки отчета - справа, просмотр отчета - центр страницы)
	/// </summary>
	public class A_FormReport : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
		#region Protected объявления
        /// <summary>
        /// Hides the base Profile member with a typed view; the cast throws InvalidCastException if
        /// the context profile is of another type.
        /// </summary>
        new protected  System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        /// <summary>
        /// Typed view of the application instance; the cast fails with InvalidCastException if the
        /// running instance is not ASP.global_asax.
        /// </summary>
        new protected  ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }
		#endregion

		#region ContextMenu
        /// <summary>
        /// Assigned once per load in Page_Load, either built by getReportControls or taken from the
        /// cache; GetJSONData, applyVariant, getOtbors and CreateRightSide read it, so they only
        /// work after that assignment.
        /// </summary>
        private ReportControls rc;
        #endregion

        #region Private объявления
		/// <summary>
		/// Report code: the code query parameter with single quotes removed, replaced by the
		/// s_objects code of the row's object type when the link had to be looked up; initForm maps
		/// SQUERY_USER_VARIANT to SQUERY_USER.
		/// </summary>
		private string squeryCode;
		/// <summary>
		/// Variant link from the query string: null, empty, the literal "null" or a string that
		/// int.TryParse accepts; getVariantTables may overwrite it with a variant it finds or
		/// creates.
		/// </summary>
		private string variant;
        /// <summary>
        /// Report link: null or a numeric string on entry, filled in by getSqueryCode when absent;
        /// it is the suffix of the cache key for the ReportControls object.
        /// </summary>
        private string link;
		#endregion

		#region Protected объявления
		private string connString;
        DataTable dtNastr;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.DropDownList SqueryVariant;
        protected System.Web.UI.WebControls.Panel pnLeft;
        protected System.Web.UI.WebControls.Panel pnControls;
		#endregion

		#region Protected элементы управления
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		#endregion
        
        #region Формирование JSON-объекта для загрузки дерева
        /// <summary>
        /// Формирование JSON-объекта для загрузки дерева.
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        private string GetJSONData(ReportControls rc)
        {
            // Output is a bracketed list of folder nodes written with single quotes. A folder is
            // added only when its collection is non-empty, and a comma goes before a folder
            // whenever something precedes it. Example: two common controls and nothing else give
            // [settings folder with two leaves, addNastr folder].
            StringBuilder sb = new StringBuilder("[");
            
            // Настройки
            if (rc.CommonControls().Length > 0)
            {
                // Leaf ids are the control codes, the same codes CreateControl puts after "div_"
                // in the id of each control's wrapper div.
                sb.Append("{'text' : 'Группа настроек', 'id' : 'settings', 'leaf' : false,'iconCls':'nav_ic_folder','expanded':true,'x_nodetype':'settings', 'children' :[");

                int i = 0;
                foreach (ReportCommonControl rcc in rc.CommonControls())
                {
                    sb.Append("{");
                    sb.AppendFormat("'text' : '{0}', 'id' : '{1}', 'leaf' : true,'iconCls':'nav_ic_settings','x_nodetype':'settings'", rcc.Name(), rcc.Code());
                    // The comma goes after every leaf except the last: with three controls i runs
                    // 0, 1, 2, and only i == 2 closes without a comma.
                    if (i != rc.CommonControls().Length - 1)
                    {
                        sb.Append("},");
                    }
                    else
                    {
                        sb.Append("}");
                    }
                    i++;
                }

                sb.Append("]}");
            }
            
            // Группа иерархических отборов
            if (rc.Trees().Length > 0)
            {
                // While sb holds just "[", its length of 1 suppresses the separator, so the list
                // never starts with a comma; after a finished folder the last character is '}', so
                // a comma is added.
                if (sb.Length > 1 && sb[sb.Length-1] != ',') { sb.Append(","); }
                sb.Append("{'text' : 'Группа иерархических отборов', 'id' : 'tree', 'leaf' : false,'iconCls':'nav_ic_folder','x_nodetype':'tree','expanded':true, 'children' :[");
                int i = 0;

                foreach (ReportTree rt in rc.Trees())
                {
                    if (i < rc.Trees().Length-1)
                    {
                        // The doubled braces in the format string produce literal braces around
                        // each tree leaf.
                        sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'tree','iconCls':'nav_ic_tree'}},", rt.Name(), rt.Code());
                    }
                    else
                    {
                        sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'tree','iconCls':'nav_ic_tree'}}", rt.Name(), rt.Code());
                    }
                    i++;
                }
                sb.Append("]}");
            }

            // Группировка и сортировка
            if (rc.Groups().Length > 0)
            {
                if (sb.Length > 1 && sb[sb.Length-1] != ',') { sb.Append(","); }
                sb.Append("{'text' : 'Группировка и сортировка', 'id' : 'group', 'leaf' : false,'iconCls':'nav_ic_folder','x_nodetype':'group','expanded':true, 'children' :[");
                
                if (rc.Groups().Length > 0)
                {
                    int i = 0;
                    foreach (ReportsGroup rg in rc.Groups())
                    {
                        if (i < rc.Groups().Length - 1)
                        {
                            // Group leaf ids are "GROUP" plus the group link, the same string
                            // CreateGroup gives the hidden selection button and, after "div_", its
                            // wrapper div.
                            sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'group','iconCls':'nav_ic_groups'}},", rg.Name(), "GROUP" + rg.Link().ToString());
                        }
                        else
                        {
                            sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'group','iconCls':'nav_ic_groups'}}", rg.Name(), "GROUP" + rg.Link().ToString());
                        }
                        i++;
                    }
                }

                sb.Append("]}");
            }

            // Группа отборов
            if (rc.Otbors().Length > 0)
            {
                if (sb.Length > 1 && sb[sb.Length-1] != ',') { sb.Append(","); }
                sb.Append("{'text' : 'Группа отборов', 'id' : 'otbor', 'leaf' : false,'iconCls':'nav_ic_folder','x_nodetype':'otbor','expanded':true, 'children' :[");

                int i = 0;
                foreach (ReportOtbor ro in rc.Otbors())
                {
                    if (i < rc.Otbors().Length-1)
                    { 
                        // The icon shows whether the filter already has selected links: a null or
                        // empty SelectedLinks gives the off icon, anything else the on icon.
                        sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'otbor','iconCls':'{2}'}},", 
                            ro.Name(), ro.Code(), (String.IsNullOrEmpty(ro.SelectedLinks)) ? "nav_ic_filter_off" : "nav_ic_filter_on");
                    }
                    else
                    {
                        sb.AppendFormat("{{'text' : '{0}', 'id' : '{1}', 'leaf' : true,'x_nodetype':'otbor','iconCls':'{2}'}}",
                            ro.Name(), ro.Code(), (String.IsNullOrEmpty(ro.SelectedLinks)) ? "nav_ic_filter_off" : "nav_ic_filter_on");
                    }
                    i++;
                }
                sb.Append("]}");
            }

            // Дополнительные настройки
            if (sb.Length > 1 && sb[sb.Length - 1] != ',') { sb.Append(","); }
            // The additional-settings folder is written unconditionally, so the list is never
            // empty; its single leaf id repGenFormat matches the div and drop-down that
            // CreateRightSide adds.
            sb.Append("{'text' : 'Дополнительные настройки', 'id' : 'addNastr', 'leaf' : false,'iconCls':'nav_ic_folder','x_nodetype':'addNastr','expanded':true, 'children' :[");
            sb.Append("{'text' : 'Формат генерируемого отчета', 'id' : 'repGenFormat', 'leaf' : true,'x_nodetype':'addNastr','iconCls':'nav_ic_settings'}");
            sb.Append("]}");

            sb.Append("]");
            return sb.ToString();
        }
        #endregion

        #region Загрузка
		protected void Page_Load(object sender, System.EventArgs e) {
			// Values that do not parse as integers are dropped before they are used in SQL text;
			// for variant the literal "null" is kept, because applyVariant treats it as no
			// selection.
			variant = Request.QueryString["variant"];
            if (!string.IsNullOrEmpty(variant) && variant != "null" && !IsSqlNumber(variant)) { variant = null; }
            link = Request.QueryString["link"];
            if (link != null && !IsSqlNumber(link)) { link = null; }
			
			getConnection();
			// Must run before checkTP and the cache lookup: it fills link when the query string
			// has none, and the cache key below depends on that link.
			squeryCode = getSqueryCode(Request.QueryString["code"],ref link);

            // changeVar=1 marks a load after a variant switch. The chosen variant is stored as the
            // user's default for this report, then the settings that saveReportParam left in
            // WBCache are written.
            if (variant != null && Request.QueryString["changeVar"] == "1")
            {
                saveVariant(variant, UserID.Current.UID, link);
                saveNastrs(link);
            }

            // Response.Redirect with only a URL ends the response, so nothing below runs for a
            // report whose type code does not start with SQUERY_.
            if (!checkTP()) {
                WBCache.Set("Данный отчет устарел и не поддерживается в Бюджет Веб.", "Message");
                Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
            }

            // A cached ReportControls for this link is reused across loads; createNewVariant and
            // deleteVariant set this key to null so the next load rebuilds it from the database.
            if (WBCache.Get("reportControl" + link) == null)
            {
                rc = getReportControls();
            }
            else
            {
                pnControls.Controls.Clear();

                rc = WBCache.Get("reportControl" + link) as ReportControls;
            }
            
            // initForm calls GetToolBarModel, which reads ReportControls from the cache, so it has
            // to come after the branch above; on the build path getReportControls has just stored
            // the object.
            initForm();
                        
            // applyVariant may change the active variant and stores the updated object back under
            // the report's cache key.
            if (rc.UseVariant()) { applyVariant(); }

            Title = rc.Title();
            lblTitle.Text = rc.Title();
            
            // Отсортируем управляющие контролы по орденам.
            rc.SortByOrders();

            // The block selected at start is the settings folder, whose node id in the tree string
            // is also settings.
            ClientScript.RegisterHiddenField("selectedBlock", "settings");
            string otbors = "";
            // getOtbors runs only when ReportType() is false and may insert a new filter row for
            // the user; otherwise the hidden field carries an empty string.
            if (!rc.ReportType()) { otbors = getOtbors(); }

            ClientScript.RegisterHiddenField("otbors", otbors);
            ClientScript.RegisterHiddenField("repNum", rc.Link().ToString());
            string reportTree = GetJSONData(rc);

            ClientScript.RegisterHiddenField("reportTree", reportTree);

            // Передача массивов определенных классов может быть записана в отдельный файл.
            ClientScript.RegisterArrayDeclaration("rcc", AjaxPro.JavaScriptSerializer.Serialize(rc.CommonControls()));
            // Each collection is serialized by AjaxPro into a client array named rcc, ro, rg, rt
            // or rvar; the tree string was built from the same sorted object, so both views list
            // the items in the same order.
            ClientScript.RegisterArrayDeclaration("ro", AjaxPro.JavaScriptSerializer.Serialize(rc.Otbors()));
            ClientScript.RegisterArrayDeclaration("rg", AjaxPro.JavaScriptSerializer.Serialize(rc.Groups()));
            ClientScript.RegisterArrayDeclaration("rt", AjaxPro.JavaScriptSerializer.Serialize(rc.Trees()));
            ClientScript.RegisterArrayDeclaration("rvar", AjaxPro.JavaScriptSerializer.Serialize(rc.Variants()));
		}
		#endregion

        #region Получение коннекта
		private void getConnection() {
            connString = UserID.Current.ConnectionString;
		}
        #endregion

        #region Проверка дополнительной таблицы
        private bool checkTP() {
            // Looks up the type code of the object owning the OBJECT_VAR row with this code; when
            // that yields null, the code itself is tested. Example: a code "SQUERY_A" with no
            // OBJECT_VAR row falls back to "SQUERY_A" and passes.
            string admCode = SqlCommon.ExecuteScalar(
                string.Format("SELECT top 1 code from s_objects where link=(select top 1 object FROM OBJECT_VAR WHERE CODE='{0}')", squeryCode));
            if (admCode != null)
            {
                return admCode.StartsWith("SQUERY_");
            }
            else {
                return squeryCode.StartsWith("SQUERY_");
            }
        }
        #endregion

        #region Применение варианта
        /// <summary>
        /// Применение варианта.
        /// </summary>
        private void applyVariant()
        {
            // A variant from the query string takes priority; null and "null" leave whatever the
            // object already holds as active.
            if ((variant != null) && variant != "null")
            {
                rc.setActiveVariant(variant);
            }
            // An empty active variant falls back to the first variant in the list; a first element
            // that is not a ReportVariant is only logged.
            if (rc.getActiveVariant() == "")
            {
                System.Array variants = rc.Variants();
                if (variants.Length > 0)
                {
                    ReportVariant activeVar = (variants.GetValue(0) as ReportVariant);
                    if (activeVar != null)
                    {
                        rc.setActiveVariant(activeVar.Link());
                    }
                    else
                    {
                        Logger.Error(string.Format("Ошибка при получении линка первого варианта отчета {0}", rc.Title()));
                    }
                }
            }
            // Variant "0" means there is nothing to load: the object is cached as it is and no
            // variant rows are read.
            if (rc.getActiveVariant() == "0")
            {
                WBCache.Set(rc, "reportControl" + rc.Link());
                return;
            }

            // The first result table lists the variant's objects for the current user; rows with
            // obj_code SQUERY_USER_VARIANT show that the user has a personal variant.
            DataSet dss = SqlCommon.ExecuteDataSet(
                string.Format("EXECUTE dbo.isv_get_squery_variants @nSqueryLink={0}, @nVariantLink={1}, @nAddUserID={2}", rc.Link(), rc.getActiveVariant(), rc.UserID()));
            DataRow[] rowsUV = dss.Tables[0].Select("obj_code='SQUERY_USER_VARIANT'");

            if (rowsUV.Length == 0) // Если у пользователя нет личного варианта.
            {
                // Without a personal row the first listed variant becomes active again and the
                // rows are re-read without a user, so the shared default is what gets applied.
                System.Array variants = rc.Variants();
                if (variants.Length > 0)
                {
                    ReportVariant activeVar = (variants.GetValue(0) as ReportVariant);
                    if (activeVar != null)
                    {
                        rc.setActiveVariant(activeVar.Link());
                    }
                    else
                    {
                        Logger.Error(string.Format("Ошибка при получении линка первого варианта отчета {0}", rc.Title()));
                    }
                }
                // Если есть вариант по умолчанию.
                dss = SqlCommon.ExecuteDataSet(string.Format("exec ISV_get_squery_variants {0},null,{1}", rc.Link(), rc.getActiveVariant()));
                rowsUV = dss.Tables[0].Select("obj_code='SQUERY_USER_VARIANT'");
            }

            // Owner whose filters are applied: the users column of the first variant row, or the
            // current user when there is no such row.
            string defVarUser = rowsUV.Length > 0 ? rowsUV[0]["users"].ToString() : UserID.Current.UID;

            if (dss.Tables[0].Rows.Count > 0)
            {

                // The records of each variant row are attached as a table named "O" plus its link,
                // the same naming getSelectedLinks uses.
                foreach (DataRow dr in dss.Tables[0].Rows)
                {
                    //* OBJECT_VAR_RECORDS
                    string SqlOVR = string.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr["link"]);
                    DataSet myDSOVR = SqlCommon.ExecuteDataSet(SqlOVR);
                    myDSOVR.Tables[0].TableName = "O" + dr["link"];

                    // A copy is needed because a DataTable that already belongs to one DataSet
                    // cannot be added to another.
                    dss.Tables.Add(myDSOVR.Tables[0].Copy());
                }
            }
            else
            {
                // No rows at all: personal filter rows are created under this variant from the
                // report's SQUERY_OTBOR rows, then the variant is read again.
                createUserOtborsForVariants(rc.Link().ToString(), rc.getActiveVariant());
                dss = SqlCommon.ExecuteDataSet(string.Format("exec ISV_get_squery_variants {0},null,{1}", rc.Link(), rc.getActiveVariant()));

                // rows holds the owner's filters and rowsUO the current user's; when an owner
                // filter has no records, the current user's filter with the same link_state
                // supplies them instead.
                DataRow[] rows = dss.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users=" + defVarUser);
                DataRow[] rowsUO = dss.Tables[0].Select("obj_code='SQUERY_USER_OTBOR' and users=" + UserID.Current.UID);

                foreach (DataRow dr in rows)
                {
                    //* OBJECT_VAR_RECORDS
                    string SqlOVR = string.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", dr["link"]);
                    DataSet myDSOVR = SqlCommon.ExecuteDataSet(SqlOVR);
                    if (myDSOVR.Tables[0].Rows.Count == 0)
                    {
                        foreach (DataRow drUO in rowsUO)
                        {
                            if (drUO["link_state"].ToString() == dr["link_state"].ToString())
                            {
                                SqlOVR = string.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", drUO["link"]);
                                myDSOVR = SqlCommon.ExecuteDataSet(SqlOVR);
                                myDSOVR.Tables[0].TableName = "O" + drUO["link"];

                                dss.Tables.Add(myDSOVR.Tables[0].Copy());
                            }
                        }
                    }
                    else
                    {
                        myDSOVR.Tables[0].TableName = "O" + dr["link"];
                        dss.Tables.Add(myDSOVR.Tables[0].Copy());
                    }

                }
            }

            // ApplyVariant receives the variant table plus every attached "O" table; the updated
            // object then replaces the cached one.
            rc.ApplyVariant(dss, UserID.Current.UID);

            WBCache.Set(rc, "reportControl" + rc.Link());
        }
        #endregion

        #region Получение управляющих контролов
        /// <summary>
        /// Получение управляющих контролов с сервера.
        /// </summary>
        /// <returns></returns>
		private ReportControls getReportControls() {

            // The steps run in this order: FixOtbors may delete and recreate the user's filter
            // rows before anything is read, the variant list comes next, and every later table is
            // appended to the object DataSet.
            FixOtbors(link);

            DataSet myVariantDS = getVariantTables();
            
            // Table 0 of the result is renamed obj, the name getSelectedLinks uses to find the
            // filters.
            DataSet myDS = Exec_m_get_squery_objects(link);

            // The variants table joins the object DataSet as a copy, since a DataTable cannot
            // belong to two DataSets.
            myDS.Tables.Add(myVariantDS.Tables[0].Copy());

            addTree(ref myDS);

            // Must run before getSelectedLinks, which adds one row per filter to the DictParam
            // table created here.
            addDictParam(ref myDS);

            getSelectedLinks(ref myDS);

            // The begin, end and current work dates from UserSqlDates are handed to the
            // ReportControls constructor.
            UserSqlDates dbWorkDates = UserSqlDates.Instance;

            ReportControls rc = new ReportControls(myDS, UserID.Current.UID, dbWorkDates.Begin, dbWorkDates.End, dbWorkDates.Current);

            rc.SetUserValue(myDS);

            // Cached under "reportControl" plus the object's own link, so Page_Load,
            // GetToolBarModel and the Ajax methods can reuse it.
            WBCache.Set(rc,"reportControl" + rc.Link());

            return rc;
        }

        /// <summary>
        /// Получить список таблиц вариантов данного отчета
        /// </summary>
        /// <returns></returns>
        private DataSet getVariantTables() {
            // The user's stored default variant for this report, read from the SQUERY_USER_VARIANT
            // property that saveVariant writes.
            string defUserVariant = SqlCommon.ExecuteScalar(string.Format("select value from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}", link, UserID.Current.UID));
            // Whether the report uses variants; a missing value counts as "0", and then the stored
            // default is ignored.
            string useVariant = SqlCommon.ExecuteScalar(string.Format("select value from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_USE_VARIANT')", link));
            
            if (useVariant == null) {
                useVariant = "0";
            }

            if (useVariant == "0") {
                defUserVariant = null;
            }

            DataSet spisokVar;
            // Both queries list the report's variants with a display user name, then remove
            // variants owned by other users; a requested variant is kept even if another user owns
            // it. Example: for UID 5, variant 9 owned by user 7 is removed without variant=9 in
            // the query string and stays with it.
            if (String.IsNullOrEmpty(variant))
            {
                spisokVar = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK "
                    + "SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,"
                    + "OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK "
                    + "FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF=" + link + " "
                    + "UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID "
                    + "DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{0} "
                    + "SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", UserID.Current.UID));
            }
            else
            {
                spisokVar = SqlCommon.ExecuteDataSet(
    string.Format(@"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK 
FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} 
UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID 
DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
            }

            // Named variants; this is the table getReportControls copies into the object DataSet.
            spisokVar.Tables[0].TableName = "variants";
            // An empty list for a report that uses variants creates a variant for the current user
            // and reads the list again, keeping the new variant in it when a link came back.
            if (spisokVar.Tables[0].Rows.Count == 0 && useVariant == "1")
            {
               variant = createVariant(link, null);
               if (String.IsNullOrEmpty(variant))
               {
                   spisokVar = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK "
                    + "SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,"
                    + "OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK "
                    + "FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF=" + link + " "
                    + "UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID "
                    + "DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{0} "
                    + "SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", UserID.Current.UID));
               }
               else
               {
                   spisokVar = SqlCommon.ExecuteDataSet(
    string.Format(@"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK 
FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} 
UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID 
DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
               }

               spisokVar.Tables[0].TableName = "variants";
            }


            // newVarEdit is the user's NASTR_REPORT_EDIT_VARIANT setting; count stays "0" when
            // there is no stored default and becomes "0" when that default no longer exists in
            // object_var.
            string newVarEdit = SqlCommon.ExecuteScalar("exec get_val_1 'NASTR_REPORT_EDIT_VARIANT', 'BIT_VALUE',"+ UserID.Current.UID);
            string count = "0";
            if (!string.IsNullOrEmpty(defUserVariant)) {
                count = SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var where link={0}", defUserVariant));
            }
            
            // With no variant requested and no usable default, and only when variants are used and
            // editing is allowed, the user's own variant is chosen. The loop has no break, so with
            // several own variants the last row in USER_NAME, VAR_NAME order wins; with none, one
            // is created and the list is reloaded.
            if (String.IsNullOrEmpty(variant))
            {
                if (string.IsNullOrEmpty(defUserVariant) || count == "0")
                {
                    if (useVariant == "1" && newVarEdit == "1")
                    {
                        foreach (DataRow dr in spisokVar.Tables[0].Rows)
                        {
                            if (dr["users"] != DBNull.Value && dr["users"].ToString().Trim() == UserID.Current.UID)
                            {
                                variant = dr["link"].ToString();
                            }
                        }
                        if (string.IsNullOrEmpty(variant))
                        {
                            variant = createVariant(link, null);
                            if (String.IsNullOrEmpty(variant))
                            {
                                spisokVar = SqlCommon.ExecuteDataSet(string.Format("IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK "
                                + "SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,"
                                + "OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK "
                                + "FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF=" + link + " "
                                + "UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID "
                                + "DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{0} "
                                + "SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", UserID.Current.UID));
                            }
                            else
                            {
                                spisokVar = SqlCommon.ExecuteDataSet(
                string.Format(@"IF NOT OBJECT_ID('tempdb..#T_SPISOK') IS NULL DROP TABLE #T_SPISOK 
SELECT CONVERT(INT,OV.LINK) AS LINK,LEFT(OV.NAME,254) AS VAR_NAME,OV.USERS,CONVERT(VARCHAR(254),NULL) AS USER_NAME INTO #T_SPISOK 
FROM OBJECT_VAR OV WHERE OV.OBJECT=(select dbo.obj_id('SQUERY_USER_VARIANT')) AND OV.LINK_SELF={0} 
UPDATE #T_SPISOK SET USER_NAME=LEFT(LTRIM(RTRIM(CASE WHEN ISNULL(U.NAME,'')='' THEN ISNULL(U.LOGINAME,'') ELSE ISNULL(U.NAME,'') END+' ('+ISNULL(U.LOGINAME,'')+')')),254) FROM #T_SPISOK T,S_USERS U WHERE T.USERS=U.UID 
DELETE FROM #t_spisok WHERE ISNULL(users,0)<>0 AND users<>{1} and link<>{2} SELECT * FROM #T_SPISOK ORDER BY USER_NAME,VAR_NAME DROP TABLE #T_SPISOK", link, UserID.Current.UID, variant));
                            }

                            spisokVar.Tables[0].TableName = "variants";
                        }
                    }
                }
            }

            return spisokVar;
        }
        
		/// <summary>
		/// Подготовим таблицу для хранения иерархических деревьев.
		/// </summary>
		private void addTree(ref DataSet myDS) {
            // Each SQUERY_LINK_TREE row gets a table named "T" plus its link, holding the tree its
            // link_state points to and that tree's children.
            DataRow[] trees = myDS.Tables[0].Select("obj_code='SQUERY_LINK_TREE'");
            // Any NASTR_TREE_GROUP_RELATION value other than DBNull or "0" selects the second
            // query. That query keeps the row itself plus only those children whose users column
            // equals the current user's group from sysusers.
            object scalar= SqlCommon.ExecuteScalar("select dbo.get_val('NASTR_TREE_GROUP_RELATION', 'BIT_VALUE', 0)");

            foreach (DataRow myDR in trees)
            {
                string sql = string.Format("SELECT LINK, NAME,object,link_state FROM OBJECT_VAR WHERE LINK=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}) OR LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0})", myDR["link"]);
                if (scalar != DBNull.Value && scalar.ToString().Trim() != "0") {
                    sql = string.Format("SELECT LINK, NAME,object,link_state FROM OBJECT_VAR ov WHERE (LINK= {0} OR (LINK_SELF=(SELECT LINK_STATE FROM OBJECT_VAR WHERE LINK={0}))and users=(select gid from sysusers where uid={1}))", myDR["link"], UserID.Current.UID);
                }
                DataSet myDSOtbors = SqlCommon.ExecuteDataSet(sql);
                myDSOtbors.Tables[0].TableName = "T" + myDR["link"];
                
                myDS.Tables.Add(myDSOtbors.Tables[0].Copy());
            }
        }

		/// <summary>
		/// Добавим необходимые поля в таблицу для передачи параметров для открытия словарей.
		/// </summary>
		private void addDictParam(ref DataSet myDS) {
			// Creates an empty DictParam table with text columns link, closecode and opencode;
			// getSelectedLinks adds rows in that column order.
			DataTable myDT = myDS.Tables.Add("DictParam");

            myDS.Tables["DictParam"].Columns.Add("link");
			myDS.Tables["DictParam"].Columns.Add("closecode");
			myDS.Tables["DictParam"].Columns.Add("opencode");
        }

        /// <summary>
        /// Получим записи фильтров пользователя.
        /// Получим код полей, являющихся внешними ключами.
        /// </summary>
        private void getSelectedLinks(ref DataSet myDS) {
            
            // Здесь нужно определить код источника данных, для которого предназначен отбор.
            DataRow[] otbors = myDS.Tables["obj"].Select("obj_code='SQUERY_OTBOR' or obj_code='SQUERY_USER_OTBOR'");

            // Each SQUERY_OTBOR or SQUERY_USER_OTBOR row gets its records attached as table "O"
            // plus its link, and a DictParam row holding the dictionary's close and open codes.
            foreach (DataRow otbor in otbors) {
                string sql = string.Format("SELECT * FROM OBJECT_VAR_RECORDS WHERE LINK_UP={0}", otbor["link"]);
                DataSet myDSOVR = SqlCommon.ExecuteDataSet(sql);
                myDSOVR.Tables[0].TableName = "O" + otbor["link"];

                myDS.Tables.Add(myDSOVR.Tables[0].Copy());

                #region Определим код записи словаря, поле link которого есть в отборах.
                string dictCode = null;
                object[] objArray = new object[] { otbor["link"], "", "" };  // Заполним 2 пустыми строками, что бы заполнить кодами значения при обнаружении (см ниже).
                // Table 1 of the object DataSet holds the properties; the dictionary code is the
                // value of the first SQUERY_OTBOR_DICTIONARY property of this filter. Without one,
                // the row keeps its two empty strings.
                DataRow [] rows = myDS.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_OTBOR_DICTIONARY'",otbor["link"]));
                if (rows.Length > 0) {
                    dictCode=rows[0]["value"].ToString();
                    string closeCode = SqlCommon.ExecuteScalar(string.Format("select dbo.get_val('{0}','CLOSE_CODE',null)", dictCode));
                    string openCode = SqlCommon.ExecuteScalar(string.Format("select dbo.get_val('{0}','OPEN_CODE',null)", dictCode));
                    objArray[1] = closeCode;
                    objArray[2] = openCode;
                }
                #endregion
                
                // Tables["dictparam"] finds DictParam because DataSet table lookup by name ignores
                // case when only one table matches.
                myDS.Tables["dictparam"].Rows.Add(objArray);
            }
		}

        /// <summary>
        /// Находим код запроса.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string getSqueryCode(string code, ref string link) {
            // code must not be null, since Replace is called on it directly; single quotes are
            // removed before the code is placed in SQL text.
            string squeryCode = code;

            squeryCode = squeryCode.Replace("'", "");

            // Only when no link was given: the link is looked up by code, eight cache entries
            // stored under the code are copied to keys under the link, and the returned code
            // becomes the type code from s_objects. Example: REP1 resolving to link 42 copies
            // "rnForREP1" to "rnFor42". With a link given, the cleaned code is returned unchanged.
            if (link == null)
            {
                link = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where code='{0}'", squeryCode));
                if (WBCache.Get("docParamNamesFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("docParamNamesFor" + squeryCode), "docParamNamesFor" + link);
                }
                if (WBCache.Get("param1For" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("param1For" + squeryCode), "param1For" + link);
                }
                if (WBCache.Get("param2For" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("param2For" + squeryCode), "param2For" + link);
                }
                if (WBCache.Get("ObjCodeFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("ObjCodeFor" + squeryCode), "ObjCodeFor" + link);
                }
                if (WBCache.Get("rnFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("rnFor" + squeryCode), "rnFor" + link);
                }
                if (WBCache.Get("linksFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("linksFor" + squeryCode), "linksFor" + link);
                }
                if (WBCache.Get("OpenDocumentFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("OpenDocumentFor" + squeryCode), "OpenDocumentFor" + link);
                }
                if (WBCache.Get("resDocCodeFor" + squeryCode) != null)
                {
                    WBCache.Set(WBCache.Get("resDocCodeFor" + squeryCode), "resDocCodeFor" + link);
                }
                squeryCode = SqlCommon.ExecuteScalar(string.Format("select top 1 code from s_objects where link=(select top 1 object from object_var where code='{0}')", squeryCode));
            }

            return squeryCode;
        }

        /// <summary>
        /// Инициализирую то что можно инициализировать до открытия страницы пользователем.
        /// </summary>
        private void initForm() {
			// Управление состоянием
			EnableViewState = false;
			// View state is off for the page and the response is marked not cacheable, so the
			// browser requests the page again instead of reusing a stored copy.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			//! Проинициализируем обертку элементов.
			ControlWrap.InitControlWrap();
			// Registers this page type with AjaxPro so that the methods marked AjaxMethod below
			// can be called from the client.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(WebBudget.A_FormReport));

            // For a personal-variant report the variant list is disabled and the code becomes
            // SQUERY_USER; GetToolBarModel applies the same mapping to its own lookup.
            if (squeryCode == "SQUERY_USER_VARIANT")
            {
                SqueryVariant.Enabled = false;
                squeryCode = "SQUERY_USER"; 
            }
            else
            {
                SqueryVariant.Enabled = true; 
            }

            // формат для отчета
            ClientScript.RegisterHiddenField("generator", "dll");

            // Проинициализируем тулбар формы.
            string type = Request.QueryString["type"];
            // These locals read the raw query string and shadow the fields; GetToolBarModel
            // resolves a missing link again through getSqueryCode, which repeats the cache-key
            // copying.
            string link = Request.QueryString["link"];
            string code = Request.QueryString["code"];
            GetToolBarModel(type, link, code);
        }
        #endregion

        #region Обработка личных фильтров при открытии страницы
        /// <summary>
        /// Обработка личных фильтров при открытии страницы.
        /// </summary>
        private void FixOtbors(string repNum)
        {
            // Takes the user's newest SQUERY_FILTER for this report (highest orders). A filter
            // whose children no longer match the report's filters by UFequalSF1 is deleted and the
            // next newest checked, until one matches or none is left.
            object defUF = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", UserID.Current.UID, repNum));
            bool goagain = true;

            while ((defUF != null) && goagain)
            {
                if (!UFequalSF1(defUF.ToString(), repNum))
                {
                    deleteUF1(defUF.ToString());
                }
                else
                {
                    goagain = false;
                }

                if (goagain)
                {
                    defUF = SqlCommon.ExecuteScalar(string.Format("select top 1 link from object_var where link_self={1} and object=(select link from s_objects where code='SQUERY_FILTER') and users={0} order by orders desc", UserID.Current.UID, repNum));
                }
            }

            // Reaching here with null means every stored filter was deleted or none existed, so a
            // new one is built; after this call the user has a filter for the report.
            if (defUF == null)
            {
                defUF = createUserFilter1(repNum);
            }
        }
        #endregion
		
		#region Формирование правой части страницы
		private void CreateRightSide() {
			pnControls.BackColor = Color.FromArgb(224, 224, 224);
			pnControls.ForeColor = Color.Black;

            // Blocks are added in the order settings, trees, filters, groups, then the format
            // block; each block opens a div through a label's raw HTML and closes it with another
            // label.
            ControlWrap.CreateControl(pnControls, "label", "Text=<br>");
			foreach (ReportCommonControl rcc in rc.CommonControls()) {
				CreateControl(pnControls, rcc);
			}
			foreach (ReportTree rt in rc.Trees()) {
				CreateTree(pnControls, rt);
			}
			foreach (ReportOtbor ro in rc.Otbors()) {
				CreateOtbor(pnControls, ro);
			}
            foreach (ReportsGroup rg in rc.Groups()) {
				CreateGroup(pnControls, rg);
			}

            // Формат генерируемого отчета
            {
                Label label = new Label();
                label.Text = string.Format("<div id='{0}' style='padding-left:1em;Display:inline'>", "div_repGenFormat");

                pnControls.Controls.Add(label);
                ControlWrap.CreateControl(pnControls, "label", string.Format("Width=240;Text=<br>&nbsp&nbspФормат генерируемого отчета"));
                // The setting has the form N#first#second..., where N is the one-based default.
                // Example: "2#X#Y" gives items X and Y with Y selected, index 2 - 1 = 1.
                string newFormat = SqlCommon.GetUserObjectPropertyValue("NASTR_SERVER_REPORT_MODE", "CASE_VALUE");

                if (!string.IsNullOrEmpty(newFormat))
                {
                    // Считаем формат по умолчанию
                    string st1 = newFormat.Substring(newFormat.Split('#')[0].Length + 1);
                    string[] formats = st1.Split('#');

                    // CreateElem adds the list to the panel with ID repGenFormat, then FindControl
                    // fetches it again to fill it.
                    CreateElem(pnControls, "repGenFormat", "FontSize:8", typeof(DropDownList));
                    DropDownList dd = (DropDownList)FindControl("repGenFormat");
                    dd.Font.Size = 8;
                    dd.Font.Name = "Verdana";

                    foreach (string s1 in formats)
                    {
                        dd.Items.Add(s1);
                    }
                    dd.SelectedIndex = Convert.ToInt32(newFormat.Split('#')[0]) - 1;
                    dd.Style["margin-left"] = "1em";

                    // The width is a browser CSS expression: at a panel width of 350 px or more
                    // the list is the panel width minus 270, otherwise 80 px. Example: a 500 px
                    // panel gives 230 px.
                    dd.Style.Add(HtmlTextWriterStyle.Width, String.Format("expression((document.all['{3}'].style.pixelWidth >= {2} ? document.all['{3}'].style.pixelWidth - {1} : {0}) + 'px')", 80, 270, 350, pnControls.ID));

                    ControlWrap.CreateControl(pnControls, "label", "Text=</div>");
                }
            }
		}
		#endregion

		#region Добавление одного блока
		private void CreateGroup(System.Web.UI.Control fon, ReportsGroup rg) {
            Label label = new Label();
            // Opens a div with id "div_GROUP" plus the group link; the button inside gets "GROUP"
            // plus the link, the same id the tree string gives this group node.
            label.Text = string.Format("<div id='{0}' style='padding-left:1em;display:inline;'>", "div_GROUP" + rg.Link());
            fon.Controls.Add(label);
            ControlWrap.CreateControl(fon, "label", "Text=<br>");
			ControlWrap.CreateControl(fon, "label", string.Format("Width=350;Text=&nbsp&nbsp&nbsp&nbsp{0}", rg.Name()));
			Button btn = (Button)ControlWrap.CreateControl(fon, "button", "Width=100;Text=Отобрать...");
            btn.ID = "GROUP" + rg.Link();
            btn.Style["display"] = "none";
            btn.Enabled = rg.Enabled;
			ControlWrap.CreateControl(fon, "label", "Text=</div>");
			
			// The click handler passes the selected grouping link and a random number from 100000
			// to 999999 to callGroupSelect; each call makes a new Random with a time-dependent
			// seed.
			Random myRnd = new Random();
			string outStr = String.Format("callGroupSelect({0},{1})", rg.SelectedLink(), myRnd.Next(100000, 999999));
			btn.Attributes["onclick"] = outStr;
            // The hidden field "hf_" plus the button id carries the group's current selected link
            // to the client.
            RegisterHiddenField("hf_" + btn.ID, rg.SelectedLink().ToString());
        }

		private void CreateOtbor(System.Web.UI.Control fon, ReportOtbor ro) {
			// Four hidden fields per filter carry its state to the client: the selected links, the
			// dictionary code and selected user query joined by |, the dictionary code and extra
			// parameters joined by ^, and the Required flag. Example for code F1: F1_links,
			// Add_F1, param_F1, req_F1.
			ClientScript.RegisterHiddenField(ro.Code() + "_links", ro.SelectedLinks);
			ClientScript.RegisterHiddenField("Add_" + ro.Code(), ro.DictCode() + "|" + ro.SelectedUserSquery);
            ClientScript.RegisterHiddenField("param_" + ro.Code(), ro.DictCode()+"^"+ro.AddParametrs());
			ClientScript.RegisterHiddenField("req_" + ro.Code(),ro.Required.ToString());

            Label label = new Label();
            // Each filter sits in a div whose id is "div_" plus its code, the code that also
            // serves as the filter's node id in the tree string.
            label.Text = string.Format("<div id='{0}' style='vertical-align:top;text-align:left;padding-left:1em;Display=inline;'>", "div_"+ro.Code());
            fon.Controls.Add(label);
            ControlWrap.CreateControl(fon, "label", "Text=<br><nobr>");
            object obj = ControlWrap.CreateControl(fon, "label", string.Format("Width=250;Text=&nbsp&nbsp&nbsp&nbsp{0};Display=inline", ro.Name()));
			(obj as System.Web.UI.WebControls.Label).ID = "Lbl_"+ro.Code();

            Label label1 = new Label();
			
            label1.Text = string.Format("<div id='{0}' style='text-align:right;padding-left:1em;'>", "div1_" + ro.Code());
            fon.Controls.Add(label1);
            ControlWrap.CreateControl(fon, "label", "Text=</div>");
			
			TextBox tb = (TextBox)ControlWrap.CreateControl(fon, "textbox", string.Format("Text={0};Width=100;Display=inline", ro.Value()));
            tb.ID = ro.Code()+"_t";
            tb.Enabled = ro.Enabled;
			// The textbox id is the code plus _t; a double click hands CallOtbor1 the names of the
			// filter's hidden fields, so the client can find them.
			string outStr = string.Format("CallOtbor1('{0}','{1}','{2}','{3}','{4}',{5})", "param_" + ro.Code(), ro.CloseCode(), ro.OpenCode(), ro.Code() + "_links", tb.ID, ro.Own);
			tb.Attributes["onDblClick"] = outStr;
			tb.Font.Size = 8;
			tb.Font.Name = "Verdana";
			tb.Width = 200;
			ControlWrap.CreateControl(fon, "label", "Text=</nobr></div>");
		}

        /// <summary>
        /// Создаем контрол с выбором иерархического дерева.
        /// </summary>
        /// <param name="fon"></param>
        /// <param name="rt"></param>
		private void CreateTree(System.Web.UI.Control fon,ReportTree rt) {
            // The drop-down takes the tree code as its ID; when ControlWrap returns something
            // other than a DropDownList, the error is logged and nothing more is set.
            WebControl wc= ControlWrap.CreateControl(fon, "dropdownlist", string.Format("Width=90%;Text={0}", rt.Name())) as WebControl;
            DropDownList ddl=wc as DropDownList;
            if (ddl == null)
            {
                Logger.Error(string.Format("Ошибка при создании дропдаунлиста для списка иерархических деревьев.Text={0}", rt.Name()));
                return;
            }
            ddl.ID = rt.Code();

            ddl.Items.Clear();
            ddl.Font.Size = 8;
            ddl.Font.Name = "Verdana";

            // ListNames and ListLinks are parallel arrays: item i shows name i with link i as its
            // value, and the item whose value equals SelectedLink is preselected. ListLinks must
            // be at least as long as ListNames.
            string[] item_text = rt.ListNames();
            string[] item_value = rt.ListLinks();
            for (int i = 0; i < item_text.Length; i++)
            {
                ListItem lit = new ListItem(item_text[i], item_value[i]);
                if (item_value[i] == rt.SelectedLink.ToString())
                {
                    lit.Selected = true;
                }
                ddl.Items.Add(lit);
            }
            
            ddl.Style["display"] = "none";
            ddl.Style["margin"] = "1em";
            ddl.Enabled = rt.Enabled;
		}

        /// <summary>
        /// Создаем контролы со стартовыми управляющими параметрами.
        /// </summary>
        /// <param name="fon"></param>
        /// <param name="rcc"></param>
        private void CreateControl(System.Web.UI.Control fon, ReportCommonControl rcc)
        {
            // Each control type gets its own wrapper div "div_" plus the code, matching the
            // settings node ids in the tree string; the stored Value text sets the initial state.
            switch (rcc.ControlType())
            {
                case "CHECKBOX":
                    {
                        Label label = new Label();
                        label.Text = string.Format("<div id='{0}'>", "div_" + rcc.Code());
                        
                        fon.Controls.Add(label);

                        string checkValue = false.ToString();
                        // Only the exact text "Вкл." checks the box; saveNastrs writes that text
                        // for a posted true and "Выкл." for anything else.
                        if (rcc.Value == "Вкл.")
                        {
                            checkValue = true.ToString();
                        }
                        object obj = ControlWrap.CreateControl(fon, rcc.ControlType(), String.Format("Text={0};Checked={1}", rcc.Name(), checkValue));
                        (obj as System.Web.UI.WebControls.CheckBox).ID = rcc.Code();
                        (obj as System.Web.UI.WebControls.CheckBox).Style["padding-left"] = "1em";
                        (obj as System.Web.UI.WebControls.CheckBox).Enabled = rcc.Enabled;
                        (obj as System.Web.UI.WebControls.CheckBox).EnableViewState = false;
                        ControlWrap.CreateControl(fon, "label", "Text=<br></div>");
                    }
                    break;
                case "OPTIONGROUP":
                    {
                        #region
                        Label label = new Label();
                        label.Text = string.Format("<div id='{1}' style='padding-left:1em;padding-top:1em;'><fieldset><legend>{0}</legend>", rcc.Name(), "div_" + rcc.Code());
                        fon.Controls.Add(label);
                        // Source is a comma list of captions; the radio button whose caption
                        // equals Value is selected. saveNastrs later maps a posted zero-based
                        // index back into the same list.
                        string[] arr = rcc.Source().Split(',');

                        CreateElem(fon, rcc.Code(), "Width:100%;Display:inline", typeof(RadioButtonList));

                        RadioButtonList rbl = (RadioButtonList)FindControl(rcc.Code());
                        rbl.Font.Size = 8;
                        rbl.Font.Name = "Verdana";
                        rbl.Enabled = rcc.Enabled;
                        foreach (string s1 in arr)
                        {
                            rbl.Items.Add(s1);
                            if (rcc.Value == s1)
                            {
                                rbl.Items[rbl.Items.Count - 1].Selected = true;
                            }
                        }
                        ControlWrap.CreateControl(fon, "label", "Text=</fieldset></div>");
                        #endregion
                    }
                    break;
                case "COMBOBOX":
                    {
                        #region
                        Label label = new Label();
                        label.Text = string.Format("<div id='{0}' style='padding-left:1em;Display:inline'>", "div_" + rcc.Code());
                        fon.Controls.Add(label);

                        ControlWrap.CreateControl(fon, "label", String.Format("Width=240;Text=<br>&nbsp&nbsp{0}",rcc.Name()));

                        // Items are the comma-split Source; saveNastrs maps a posted one-based
                        // index back into it. Example: Source "A,B,C" with a posted 2 gives B.
                        string[] arr = rcc.Source().Split(',');

                        CreateElem(fon, rcc.Code(), "FontSize:8", typeof(DropDownList));

                        DropDownList ddl = (DropDownList)FindControl(rcc.Code());
                        ddl.Font.Size = 8;
                        ddl.Font.Name = "Verdana";

                        foreach (string s1 in arr)
                        {
                            ddl.Items.Add(s1);
                            if (rcc.Value == s1)
                            {
                                ddl.Items[ddl.Items.Count - 1].Selected = true;
                            }
                        }
                        ddl.Style["margin-left"] = "1em";
                        // Same width rule as the format list, measured against the container's ID.
                        ddl.Style.Add(HtmlTextWriterStyle.Width, String.Format("expression((document.all['{3}'].style.pixelWidth >= {2} ? document.all['{3}'].style.pixelWidth - {1} : {0}) + 'px')", 80, 270, 350, fon.ID));
                        ddl.Enabled = rcc.Enabled;
                        ControlWrap.CreateControl(fon, "label", "Text=</div>");
                        #endregion
                    }
                    break;
                case "DATEBOX":
                    {
                        Label label = new Label();
                        label.Text = string.Format("<div id='{0}' style='padding-left:1em;Display:inline'>", "div_" + rcc.Code());
                        fon.Controls.Add(label);
                        ControlWrap.CreateControl(fon, "label", "Width=150;Text=&nbsp&nbsp" + rcc.Name());
                        // The calendar ID is the code with every @ removed, so "@Date" becomes
                        // "Date"; FindControl has to use the same stripped ID.
                        CreateElem(fon, rcc.Code().Replace("@",""), "Width:100", typeof(Calendar));
                        Calendar cd = (Calendar)FindControl(rcc.Code().Replace("@", ""));
                        cd.Font.Size = 8;
                        cd.Font.Name = "Verdana";
                        // Value must parse as a date or Convert.ToDateTime throws FormatException;
                        // a null Value gives DateTime.MinValue.
                        cd.SelectedDate = Convert.ToDateTime(rcc.Value);
                        cd.SelectionMode = CalendarSelectionMode.Day;
                        cd.VisibleDate = cd.SelectedDate;
                        cd.Style.Add(HtmlTextWriterStyle.Display, "inline");
                        cd.Enabled = rcc.Enabled;
                        ControlWrap.CreateControl(fon, "label", "Text=<br>");
                        ControlWrap.CreateControl(fon, "label", "Text=</div>");
                    }
                    break;
                default:
                    Label label2 = new Label();
                    label2.Text = string.Format("<br><div id='{0}' style='padding-left:1em;Display:inline'>", "div_" + rcc.Code());
                    fon.Controls.Add(label2);
                        ControlWrap.CreateControl(fon, "label", string.Format("Text=&nbsp&nbsp{0};Width=250",rcc.Name()));
                        string controlType = rcc.ControlType();
                        // editbox and numberbox, in any letter case, become plain textboxes; an
                        // empty numberbox starts at 0.
                        if (controlType.ToLower().Trim() == "editbox" || controlType.ToLower().Trim() == "numberbox")
                        {
                            controlType = "textbox";
                        }
                        System.Web.UI.Control objEB;
                        if (rcc.ControlType().ToLower().Trim() == "numberbox" && string.IsNullOrEmpty(rcc.Value))
                        {
                            objEB = (System.Web.UI.Control)ControlWrap.CreateControl(fon, controlType, string.Format("Text={0};Display=inline", 0));
                        }
                        else
                        {
                            objEB = (System.Web.UI.Control)ControlWrap.CreateControl(fon, controlType, string.Format("Text={0};Display=inline", rcc.Value)); 
                        }
                        #region
                    // A control that is not a TextBox is logged and left without ID, width or font
                    // settings.
                    if (objEB == null || (!(objEB is TextBox)))
                    {
                        Logger.Error(string.Format("Ошибка при создании текстбокса.Text={0}", rcc.Value));
                        break;
                    }
                    (objEB as System.Web.UI.WebControls.TextBox).Style.Add(HtmlTextWriterStyle.Width, String.Format("expression((document.all['{3}'].style.pixelWidth >= {2} ? document.all['{3}'].style.pixelWidth - {1} : {0}) + 'px')", 80, 270, 350, fon.ID));
                    objEB.ID = rcc.Code();
                    (objEB as TextBox).Font.Size = 8;
                    (objEB as TextBox).Font.Name = "Verdana";
                    (objEB as TextBox).Enabled = rcc.Enabled;
                    ControlWrap.CreateControl(fon, "label", "Text=<br>");
                    #endregion
                    ControlWrap.CreateControl(fon, "label", "Text=</div>");
                    break;
            }
        }
		#endregion

		#region Открытие запроса. Получение XML Файла и выполнения запроса

        /// <summary>
        /// Выполнение sql - процедуры получения XML файла для ReportControls.
        /// </summary>
        /// <param name="repNum"></param>
        /// <returns></returns>
        private static DataSet Exec_m_get_squery_objects(string repNum)
        {
            string user_uid = UserID.Current.UID;
            // The report link and user UID are the two positional arguments of
            // m_get_squery_objects.
            string mySQL = "exec m_get_squery_objects " + repNum + "," + user_uid;
            DataSet myDS = SqlCommon.ExecuteDataSet(mySQL);
            myDS.Tables[0].TableName = "obj";
            return myDS;
        }
		#endregion

		#region Функции для служебного использования
        /// <summary>
        /// Проверка, что строка является целым числом.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool IsSqlNumber(string value)
        {
            // int.TryParse with the default style accepts surrounding spaces and a leading sign:
            // "42" and " -7" pass, while "", null, "1.5" and "3000000000" fail.
            int number;
            return int.TryParse(value, out number);
        }

		/// <summary>
		/// Добавляем на фон, в который передаем переменную pnControls, объект типа type.
		/// </summary>
		private static void CreateElem(System.Web.UI.Control fon, string name, string attr, System.Type type) {
            // The type needs a public parameterless constructor. attr is a list of Name:Value
            // pairs separated by ';'; each piece must contain ':', or pair[1] throws, and quotes
            // are removed from names and values.
            object myObj = Activator.CreateInstance(type, null);
			((System.Web.UI.Control)myObj).ID = name;

        		string myAttributes = attr;
        		StringCollection sc = new StringCollection();
        		foreach (string current in myAttributes.Split(";".ToCharArray())) {
        			string[] pair = current.Split(":".ToCharArray());
					pair[0] = pair[0].Trim().Replace("\"", "");
					pair[1] = pair[1].Trim().Replace("\"", "");
        			sc.Add(pair[0]);
        			sc.Add(pair[1]);
        		}
        		// sc holds names and values alternately, so i steps by 2. Missing or read-only
        		// properties are skipped, and only Unit, Color, int, short, string, bool and the
        		// MultiLine TextBoxMode are converted. Example: "Width:100" sets Width to new
        		// Unit("100"), which is 100 pixels.
        		for (int i = 0; i < sc.Count; i += 2) {
                    PropertyInfo pi = myObj.GetType().GetProperty(sc[i]);
					if ((pi != null) && pi.CanWrite) {
						Type dataType = pi.PropertyType;
						if (dataType.Name == "TextBoxMode" && sc[i+1] == "MultiLine") {
							pi.SetValue(myObj, TextBoxMode.MultiLine, null);
						}

						if (dataType == typeof(Unit)) 
							pi.SetValue(myObj, new Unit(sc[i + 1]), null);
						if (dataType == typeof(System.Drawing.Color)) 
							pi.SetValue(myObj, System.Drawing.Color.FromName(sc[i + 1]), null);
						if (dataType == typeof(int)) 
							pi.SetValue(myObj, System.Convert.ToInt32(sc[i + 1]), null);
						if (dataType == typeof(short)) 
							pi.SetValue(myObj, System.Convert.ToInt16(sc[i + 1]), null);
						if (dataType == typeof(string)) 
							pi.SetValue(myObj, sc[i + 1], null);
						if (dataType == typeof(bool)) 
							pi.SetValue(myObj, System.Convert.ToBoolean(sc[i + 1]), null);
					}
        		}
			fon.Controls.Add((System.Web.UI.Control)myObj);
		}

        /// <summary>
        /// Создание отбора в объекте object_var для передачи его в SQueryFilter.
        /// </summary>
        /// <returns></returns>
        private string getOtbors() {
			string user_uid = UserID.Current.UID;
			// Returns the user's newest QUERY_OTBORS object for this report, or creates one
			// through createUserFilter when none exists.
			string query = string.Format("select top 1 link from object_var where link_self={0} and users={1} and object=dbo.obj_id('QUERY_OTBORS') order by orders desc"
				, rc.Link(), user_uid);

			object objLink = SqlCommon.ExecuteScalar(query);
			string result;
            if ((objLink != DBNull.Value) && (objLink != null))
            {
                result = objLink.ToString();
            }
            else
            {
                result = createUserFilter(rc.Link().ToString());
            }
			return result;
		}

        /// <summary>
        /// Создание отбора в объекте object_var для передачи его в SQueryFilter. 
        /// Последнее изменение отбора.
        /// </summary>
        /// <param name="repNum"></param>
        /// <returns></returns>
		private static string createUserFilter(string repNum) {
			string user_uid = UserID.Current.UID;

			// Creates a QUERY_OTBORS object for the user under the report, then copies every child
			// of the report's QUERY_FILTER object beneath it, together with their property values.
			string queryGetFilterID = "select link from s_objects where code='QUERY_OTBORS'";
			string obj = SqlCommon.ExecuteScalar(queryGetFilterID);

            string squeryID = SqlCommon.ExecuteScalar("select link from object_var where object=(select link from s_objects where code='QUERY_FILTER') and link_self=" + repNum);

            string queryInsert = string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})"
				, obj, repNum, user_uid);
			SqlCommon.ExecuteNonQuery(queryInsert);
			string selectQuery = string.Format("select link from object_var where object=(select link from s_objects where code='QUERY_OTBORS') and link_self={0} and users={1}"
				, repNum, user_uid);
			// The new object's link is read back by object type, report and user, because the
			// insert does not return it.
			string link = SqlCommon.ExecuteScalar(selectQuery);

			DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0}", squeryID));

            foreach (DataRow myDR in ds.Tables[0].Rows) 
            {
				queryInsert = string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'{1}',{2},{3},{4})", myDR["object"], myDR["name"], myDR["orders"], user_uid, link);
				SqlCommon.ExecuteNonQuery(queryInsert);
				// Each copied child is found again by object, name, orders, user and parent to get
				// link3; its values are then copied with quotes doubled and its records cleared.
				string selectQuery3 = string.Format("select link from object_var where object={0} and name='{1}' and orders={2} and users={3} and link_self={4}", myDR["object"], myDR["name"], myDR["orders"], user_uid, link);
				string link3 = SqlCommon.ExecuteScalar(selectQuery3);
				string SQLQ = string.Format("select * from object_var_values where link_up={0}", myDR["link"]);
				DataSet myDSOVV = SqlCommon.ExecuteDataSet(SQLQ);

                foreach (DataRow myDr in myDSOVV.Tables[0].Rows) 
                {
					string selectQuery2 = string.Format("insert into object_var_values (link_up,property,value)values({0},{1},'{2}')", link3, myDr["property"], myDr["value"].ToString().Replace("'", "''"));
					SqlCommon.ExecuteNonQuery(selectQuery2);
				}
				NewLib.clearOVR(link3);
			}
			return link;
		}
        /// <summary>
        /// Удаление отбора пользователя по линку отбора.
        /// </summary>
        /// <param name="userFilterLink"></param>
		private static void deleteUF(string userFilterLink) {
            // The link goes into a temporary #TEMP table so that M_DEL_STEP can delete the
            // OBJECT_VAR rows it lists; the table is dropped in the same batch.
            SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", userFilterLink));
        }

        /// <summary>
        /// Отбор равен фильтрам.
        /// </summary>
        /// <param name="userFilterLink"></param>
        /// <param name="repNum"></param>
        /// <returns></returns>
		private static bool UFequalSF(string userFilterLink, string repNum) {
			bool res = true;
            // Compares the user filter's children with the children of the report's QUERY_FILTER
            // object, both ordered by object: equal counts and the same object value at every
            // position mean a match.
            DataSet myDSTMP = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self=(select link from object_var where link_self={0} and object = (select link from s_objects where code like 'QUERY_FILTER')) order by object", repNum));

			DataSet myDSUF = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} order by object", userFilterLink));
            if (myDSUF.Tables[0].Rows.Count != myDSTMP.Tables[0].Rows.Count)
            {
                res = false;
            }
            else
            {
                for (int i=0; i<myDSUF.Tables[0].Rows.Count; i++) 
                {
                    if (myDSUF.Tables[0].Rows[i]["object"].ToString() != myDSTMP.Tables[0].Rows[i]["object"].ToString())
                    {
					    res = false;
                    }
				}
			}
			return res;
		}

        // Отборы
        /// <summary>
        /// Удаление отбора пользователя по линку.
        /// </summary>
        /// <param name="link"></param>
        private static void deleteUF1(string link)
        {
            // Same temporary-table batch as deleteUF; FixOtbors calls this one for user filters
            // that no longer match.
            SqlCommon.ExecuteNonQuery(string.Format("create table #TEMP (link int) insert into #TEMP (link)values({0})  EXECUTE M_DEL_STEP 'OBJECT_VAR','LINK','#TEMP' DROP TABLE #TEMP", link));
        }
        
        private static bool UFequalSF1(string link, string repNum) {
            bool res = true;
            // Both lists are ordered by name, so the i-th user row pairs with the i-th report
            // SQUERY_OTBOR. They match only when the counts agree and every user row's link_state
            // equals the paired report row's link; createUserFilter1 builds children exactly this
            // way.
            DataSet myDSTMP = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum));
            DataSet myDSUF = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} order by name", link));
            
            if (myDSUF.Tables[0].Rows.Count != myDSTMP.Tables[0].Rows.Count)
            {
                res = false;
            }
            else
            {
                for (int i=0; i<myDSUF.Tables[0].Rows.Count; i++) 
                {
                    if (myDSUF.Tables[0].Rows[i]["link_state"].ToString().Trim() != myDSTMP.Tables[0].Rows[i]["link"].ToString().Trim())
                    {
					    res = false;
                    }
				}
			}
            return res;
        }

        private static string createUserFilter1(string repNum)
        {
            string user_uid = UserID.Current.UID;

            // Builds a user SQUERY_FILTER object with one SQUERY_USER_OTBOR per report
            // SQUERY_OTBOR; each child's link_state points to its source, it gets empty
            // SQUERY_OTBOR_CHECK and SQUERY_OTBOR_VALUE values, and it takes a copy of the
            // source's records.
            string queryGetFilterID = "select link from s_objects where code='SQUERY_FILTER'";
            string obj = SqlCommon.ExecuteScalar(queryGetFilterID);
            string queryInsert = string.Format("insert into object_var (object,name,orders,users,link_self)values({0},'Пользовательский фильтр',1,{2},{1})"
                , obj, repNum, user_uid);
            SqlCommon.ExecuteNonQuery(queryInsert);
            // The newest filter by orders is taken as the one just inserted.
            string selectQuery = string.Format("select top 1 link from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_FILTER') and users={1} order by orders desc"
                , repNum, user_uid);
            string link = SqlCommon.ExecuteScalar(selectQuery);

            DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum));
            string objOtbor = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_USER_OTBOR'");

            string objOtborCheck = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_CHECK'");
            string objOtborValue = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_VALUE'");

            foreach (DataRow myDR in ds.Tables[0].Rows)
            {

                queryInsert = string.Format("insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},{3},{4},{5})", objOtbor, myDR["name"], myDR["orders"], user_uid, link,myDR["link"]);
                SqlCommon.ExecuteNonQuery(queryInsert);

                string linkOtbor = SqlCommon.ExecuteScalar(string.Format("select * from object_var where link_self={0} and link_state={1}", link, myDR["link"]));
                queryInsert = string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", linkOtbor, objOtborCheck, user_uid);
                SqlCommon.ExecuteNonQuery(queryInsert);
                
                queryInsert = string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", linkOtbor, objOtborValue,user_uid);
                SqlCommon.ExecuteNonQuery(queryInsert);

                DataSet myDSOVV = SqlCommon.ExecuteDataSet(string.Format("select * from object_var_records where link_up={0}", myDR["link"]));

                // Records are cleared before copying, so the new child holds exactly the source
                // filter's records.
                NewLib.clearOVR(linkOtbor);

                foreach (DataRow myDr in myDSOVV.Tables[0].Rows)
                {
                    NewLib.addOVR(linkOtbor, myDr["record"].ToString());
                }
            }
            
            return link;
        }

        private static void createUserOtborsForVariants(string repNum, string variant)
        {
            string user_uid = UserID.Current.UID;

            // Same per-filter copying as createUserFilter1, but the copies hang directly under the
            // variant link and are looked up by user as well; applyVariant calls this when the
            // variant returned no rows.
            DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select * from object_var where link_self={0} and object=(select link from s_objects where code='SQUERY_OTBOR') order by name", repNum));
            string objOtbor = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_USER_OTBOR'");

            string objOtborCheck = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_CHECK'");
            string objOtborValue = SqlCommon.ExecuteScalar("select link from s_objects where code='SQUERY_OTBOR_VALUE'");

            foreach (DataRow myDR in ds.Tables[0].Rows)
            {
                string queryInsert = string.Format("insert into object_var (object,name,orders,users,link_self,link_state)values({0},'{1}',{2},{3},{4},{5})", objOtbor, myDR["name"], myDR["orders"], user_uid, variant, myDR["link"]);
                SqlCommon.ExecuteNonQuery(queryInsert);

                string linkOtbor = SqlCommon.ExecuteScalar(string.Format("select * from object_var where link_self={0} and link_state={1} and users={2}", variant, myDR["link"], user_uid));
                queryInsert = string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", linkOtbor, objOtborCheck, user_uid);
                SqlCommon.ExecuteNonQuery(queryInsert);

                queryInsert = string.Format("insert into object_var_values (link_up,property,value,users)values({0},{1},'',{2})", linkOtbor, objOtborValue, user_uid);
                SqlCommon.ExecuteNonQuery(queryInsert);

                DataSet myDSOVV = SqlCommon.ExecuteDataSet(string.Format("select * from object_var_records where link_up={0}", myDR["link"]));

                NewLib.clearOVR(linkOtbor);

                foreach (DataRow myDr in myDSOVV.Tables[0].Rows)
                {
                    NewLib.addOVR(linkOtbor, myDr["record"].ToString());
                }
            }
        }


        /// <summary>
        /// Сохранение варианта.
        /// </summary>
        /// <param name="variant"></param>
        /// <param name="user"></param>
        /// <param name="repNum"></param>
        /// <returns></returns>
        public static void saveVariant(string variant, string user, string repNum)
        {
            // Upserts the user's default variant for the report as a SQUERY_USER_VARIANT value: an
            // update when a row exists, an insert when the table is empty, and nothing when the
            // data set or its table is missing.
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select value from object_var_values where link_up ={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}", repNum, user));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) { SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{2}' where link_up ={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}", repNum, user, variant)); }
            else if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0) { SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,users,value) select top 1 {0}, link,{1},'{2}' from s_objects where code='SQUERY_USER_VARIANT'", repNum, user, variant)); }
        }

        /// <summary>
        /// Сохранение отборов варианта
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="val"></param>
        /// <param name="links"></param>
        /// <param name="otbor"></param>
        /// <returns></returns>
        public static int saveOtbors1(string dict, string val, string links, string otbor)
        {
            // Return codes: -1 for otbor "0", which is also logged; -2 for a null or non-numeric
            // otbor; 0 after saving. saveNastrs turns -1 and -2 into message-page redirects.
            if (otbor != null)
            {
                if (otbor == "0")
                {
                    Logger.Error("Вариант не соотвествует отчету!");
                    return -1;
                }
                if (!IsSqlNumber(otbor))
                {
                    return -2;
                }
                if (val != null)
                {
                    val = val.Replace("'", "''");
                }
                // The code of the report object that owns the filter's parent decides the storage:
                // codes starting with SQUERY_ use the SQUERY_OTBOR_VALUE and SQUERY_OTBOR_CHECK
                // properties, others the QUERY_ ones.
                string squeryCode = SqlCommon.ExecuteScalar(string.Format("select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link={0}))", otbor));

                bool useVariantOtborTable = !squeryCode.StartsWith("SQUERY_");

                string otborStatus = "";
                int undefLink = 0;

                #region
                string linkRED = otbor;

                // The filter's records are replaced: cleared first, then one record per
                // comma-separated link; an empty links string leaves them empty.
                NewLib.clearOVR(linkRED);
                if (links != "")
                {
                    string[] linksArray = links.Split(',');
                    for (int i = 0; i < linksArray.Length; i++)
                    {
                        undefLink += 1;
                        NewLib.addOVR(linkRED, linksArray[i]);
                    }
                }
#endregion

                // The check flag is "1" when at least one link was saved or the dictionary is
                // DICTIONARY_PERSONAL_ACCOUNT, and empty otherwise. Example: links "3,8" give
                // undefLink 2 and flag "1".
                if (undefLink > 0 || dict.ToUpper().Trim() == "DICTIONARY_PERSONAL_ACCOUNT")
                {
                    otborStatus = "1";
                }

                #region Запись отборов пользователя в базу
                if (useVariantOtborTable)
                {
                    string otborVar = otbor;

                    int exits = 0;

                    // Each property is written as an upsert: existing rows are counted, updated
                    // when found, and a row is inserted for the current user otherwise.
                    exits = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')", otborVar, val)));
                    if (exits != 0)
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", otborVar, val));
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{1}',{2}", otborVar, val,UserID.Current.UID));
                    }

                    exits = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otborVar, val)));
                    if (exits != 0)
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otborVar, otborStatus));
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{1}',{2}", otborVar, otborStatus, UserID.Current.UID));
                    }
                }
                else
                {
                    int exits = 0;

                    exits = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor, val)));
                    if (exits != 0)
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otbor, val));
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{1}',{2}", otbor, val, UserID.Current.UID));
                    }

                    exits = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor, val)));
                    if (exits != 0)
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otbor, otborStatus));
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{1}',{2}", otbor, otborStatus, UserID.Current.UID));
                    }
                }
                #endregion
                return 0;
            }
            else
            {
                return -2;
            }
        }
        /// <summary>
        /// Создание варианта
        /// </summary>
        /// <param name="repNum"></param>
        /// <returns></returns>
        private static string createVariant(string repNum, string nameVar)
        {
            if (nameVar != null)
            {
                nameVar = nameVar.Replace("'", "''");
            }
            // Quotes in the name are doubled, and a null name is formatted as an empty string
            // between the quotes. The output parameter is selected so that ExecuteScalar returns
            // the new variant link.
            string query = string.Format("declare @resVar int exec IsvSqueryCreateVariant 1,{0},{1},'{2}',null,@resVar output select @resVar", repNum, UserID.Current.UID, nameVar);
            string link = SqlCommon.ExecuteScalar(query);

            return link;
        }

        /// <summary>
        /// Запись настроек.
        /// </summary>
        /// <param name="repNum"></param>
        private void saveNastrs(string repNum)
        {
            #region
            // Reads the strings that saveReportParam stored in WBCache, so that Ajax call has to
            // come first for the values to be current.
            string checks = Convert.ToString(WBCache.Get("checks"));
            string texts = Convert.ToString(WBCache.Get("texts"));
            if (texts != null)
            {
                // Datex in the posted text entries becomes Date_ before they are matched against
                // control codes.
                texts = texts.Replace("Datex", "Date_");
            }
            string options = Convert.ToString(WBCache.Get("options"));
            string oldOpts = "";
            string otbors = Convert.ToString(WBCache.Get("otbors"));
            string newOtbors = "";
            string otVals = Convert.ToString(WBCache.Get("otVals"));
            string treeNames = Convert.ToString(WBCache.Get("treeNames"));
            string tree = Convert.ToString(WBCache.Get("tree"));
            if (tree != null) tree = tree.TrimEnd(',');
            string combo = Convert.ToString(WBCache.Get("combo"));
            if (combo == null) combo = "";
            string group = Convert.ToString(WBCache.Get("group"));
            string otLinks = Convert.ToString(WBCache.Get("otLinks"));
            if (otLinks == null) otLinks = "";
            string otAdd = Convert.ToString(WBCache.Get("otAdd"));
            if (otAdd == null) otAdd = "";
            #endregion
            #region
            if (otLinks != "" && otAdd != "")
            {
                // otLinks, otAdd and otVals are parallel $-separated lists with one entry per
                // filter; otLinks loses its last character before splitting. Example: "3,8$$"
                // gives "3,8" and "".
                string[] arrOtLinks = otLinks.Substring(0, otLinks.Length - 1).Split('$');
                string[] arrOtAdd = otAdd.TrimEnd('$').Split('$');
                string[] arrVals = otVals.Split('$');
                
                for (int i = 0; i < arrOtAdd.Length; i++)
                {
                    if (arrOtAdd[i] != "")
                    {
                        // An otAdd entry is split on |: the part before it holds the dictionary
                        // code up to any ^, and the part after it is the filter link passed to
                        // saveOtbors1. The text saved is the second =-separated part of the
                        // matching otVals entry.
                        string[] arr = arrOtAdd[i].Split('|');
                        if (arrOtLinks[i] != "")
                        {
                            newOtbors = newOtbors + arr[1] + ",";
                        }
                        else
                        {
                            newOtbors += "0,";
                        }

                        int res;
                        if (arr.Length > 1)
                        {
                            res = saveOtbors1(arr[0].Split('^')[0], arrVals[i].Split('=')[1], arrOtLinks[i], arr[1]);
                        }
                        else
                        {
                            res = saveOtbors1(arr[0].Split('^')[0], arrVals[i].Split('=')[1], arrOtLinks[i], null);
                        }
                        // A failed save sends the user to the message page; Redirect ends the
                        // response, so later entries are not saved.
                        if (res == -1) { WBCache.Set("Вариант не соответствует отчету.", "Message"); Response.Redirect(UserID.Current.RealServerAddress+ "Message.aspx"); }
                        if (res == -2) { WBCache.Set("Некорректный вариант.", "Message"); Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx"); }
                    }
                }
            }
            newOtbors = newOtbors.TrimEnd(',');

            if (options != null)
            {
                string[] arrOpts = options.TrimEnd('$').Split('$');
                foreach (string cur in arrOpts)
                {
                    if (cur != null && cur != "")
                    {
                        // Option entries have the form id_value and are split at the last
                        // underscore: "opt_a_2" becomes "opt_a*2".
                        string id = cur.Substring(0, cur.LastIndexOf('_'));
                        string val = cur.Substring(cur.LastIndexOf('_') + 1);
                        oldOpts = oldOpts + id + "*" + val + "$";
                    }
                }
                oldOpts = oldOpts.TrimEnd('$');
            }
            #endregion
            // Обработаем запись настроек.
            if (checks == null) checks = "";
            if (texts == null) texts = "";
            if (oldOpts == null) oldOpts = "";
            if (newOtbors == null) newOtbors = "";
            if (tree == null) tree = "";
            if (combo == null) combo = "";

            ReportControls rc = WBCache.Get("reportControl" + repNum) as ReportControls;

            // Without a cached ReportControls for this link, nothing more is written.
            if (rc == null) return;

            if (tree != "")
            {
                #region
                // tree holds the selected links separated by commas and treeNames the names
                // separated by |; entry i goes to the i-th tree, which is saved only when Enabled.
                string[] arTree = (tree.Trim('$')).Split(',');
                string[] arTreeNames = (treeNames.Trim('$')).Split('|');
                for (int i = 0; i < arTree.Length; i++)
                {
                    ReportTree curTree = rc.Trees().GetValue(i) as ReportTree;
                    curTree.SelectedLink = Convert.ToInt32(arTree[i]);
                    curTree.SelectedName = arTreeNames[i];
                    if (curTree.Enabled) { saveTree(curTree); }
                }
                #endregion
            }

            #region
            string[] arrayCheck;
            if (oldOpts != "")
            {
                // All settings merge into one $-separated list of code*value items; combo pairs
                // code=value,code=value turn into code*value$code*value. Example: combo
                // "c1=2,c2=1" gives "c1*2$c2*1".
                string newContent = checks + texts + oldOpts + '$' + combo.Replace('=', '*').Replace(",", "$");
                string tempSTR = newContent.TrimEnd('$');
                arrayCheck = tempSTR.Split('$');
            }
            else
            {
                string newContent = checks + texts + combo.Replace('=', '*').Replace(",", "$");
                string tempSTR = newContent.TrimEnd('$');
                arrayCheck = tempSTR.Split('$');
            }

            foreach (ReportCommonControl rcc in rc.CommonControls())
            {
                foreach (string cur in arrayCheck)
                {
                    // Items are matched to controls by code ignoring case; only controls with
                    // Save() true and Enabled set are written.
                    if (rcc.Code().ToLower() == cur.Split('*')[0].ToLower())
                    {
                        #region
                        if (rcc.Save()) 
                        {
                            string curVal = cur.Split('*')[1];
                            if (rcc.ControlType().ToUpper().Trim() == "CHECKBOX")
                            {
                                if (curVal.ToLower().Trim() == "true")
                                {
                                    curVal = "Вкл.";
                                }
                                else
                                {
                                    curVal = "Выкл.";
                                }
                            }

                            // OPTIONGROUP posts a zero-based index into the comma-split Source and
                            // COMBOBOX a one-based one. Example: Source "A,B,C" with value 1 gives
                            // B for an option group and A for a combo box.
                            if (rcc.ControlType().ToUpper().Trim() == "OPTIONGROUP")
                            {
                                string[] arr = rcc.Source().Split(',');
                                curVal = arr[Convert.ToInt32(curVal)];
                            }

                            if (rcc.ControlType().ToUpper().Trim() == "COMBOBOX")
                            {
                                string[] arr = rcc.Source().Split(',');
                                curVal = arr[Convert.ToInt32(curVal) - 1];
                            }

                            if (rcc.Enabled)
                            {
                                saveControl(rcc.SelectedLink(), curVal, UserID.Current.UID);
                            }
                        }
                        #endregion
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Запись выбора пользователя в иерархических деревьях.
        /// </summary>
        /// <param name="rt"></param>
        private void saveTree(ReportTree rt)
        {
            // Writes the selected link into every value row under the tree's LinkForSave.
            SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{0}' where link_up={1}", rt.SelectedLink, rt.LinkForSave));
        }

        /// <summary>
        /// Запись изменений по управляющим элементам.
        /// </summary>
        /// <param name="link"></param>
        /// <param name="val"></param>
        /// <param name="user"></param>
        public static void saveControl(int link, string val, string user)
        {
            // Upserts the user's SQUERY_NASTR_VALUE under the control's selected link with quotes
            // in the value doubled; a count of "0" means insert.
            if (val != null) { val = val.Replace("'", "''"); }
            string count = SqlCommon.ExecuteScalar(string.Format("select count(*) from object_var_values where link_up={0} and users={1} and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user));
            if (count == "0") { SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,users,value, property) select {0},{1},'{2}',(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val)); }
            else { SqlCommon.ExecuteNonQuery(string.Format("update object_var_values set value='{2}' where link_up={0} and users={1} and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val)); }
        }
        #endregion

        #region Ajax
        /// <summary>
        /// Сохранение параметров отчета.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void saveReportParam(string checks, string texts, string options, string otVals, string oldOpts, string tree, string treeNames, string combo, string group, string otLinks, string otAdd, string otbors, int repGenFormat)
        {
            // Only caches the raw strings under fixed keys; nothing reaches the database until
            // saveNastrs reads them during a variant change or in createNewVariant. saveNastrs
            // builds its own oldOpts from options rather than reading the cached one.
            WBCache.Set(checks,"checks");
            WBCache.Set(texts,"texts");
            WBCache.Set(options,"options");
            WBCache.Set(otVals, "otVals");
            WBCache.Set(oldOpts,"oldOpts");
            WBCache.Set(tree,"tree");
            WBCache.Set(treeNames,"treeNames");
            WBCache.Set(combo,"combo");
            WBCache.Set(group,"group");
            WBCache.Set(otLinks,"otLinks");
            WBCache.Set(otAdd,"otAdd");
            WBCache.Set(otbors,"otbors");

            WBCache.Set(repGenFormat, "repGenFormat");
        }

        /// <summary>
        /// Сетка группировки отчета.
        /// </summary>
        /// <param name="link">Линк Отчета</param>
        /// <returns></returns>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public ExtJSPattern.ExtGridModel getGroupGrid(int link)
        {
            //Вычисляем группировку
            DataSet myDS = new DataSet();
                // Reads the grouping fields of this grouping link from object_var_tree in orders
                // order, each with its field code from SQUERY_FIELD_CODE.
                myDS = SqlCommon.ExecuteDataSet(string.Format(@"select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, 
	ovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", link));

                //Состояние если вернулось 0 записей
                if (myDS.Tables[0].Rows.Count == 0)
                {
                    // With no rows, the report link (link_self) is used to run
                    // M_UPDATE_SQUERY_GROUP and the query is repeated; a missing report link is
                    // only logged.
                    object o1 = SqlCommon.GetScalar("select link_self from object_var where link=" + link);
                    if ((o1 == DBNull.Value) || (o1 == null))
                    {
                        Logger.Error("При отображении группировки не удалось получить линк на отчет");
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery("EXECUTE M_UPDATE_SQUERY_GROUP " + o1);

                        myDS = SqlCommon.ExecuteDataSet(string.Format(@"select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, 
	ovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", link));
                    }
                }


            //Если опять нет записей
            if (myDS.Tables[0].Rows.Count == 0)
            {
                // Still empty: the rows of the base grouping named by link_state are shown
                // instead, the same fallback SaveGroup uses when writing.
                object o1=SqlCommon.GetScalar("select link_state from object_var where link="+link);
                if ((o1 == DBNull.Value) || (o1 == null))
                {
                    Logger.Error("При отображении группировки не удалось получить линк на базовую группировку");
                }
                else
                {
                    myDS = SqlCommon.ExecuteDataSet(string.Format(@"select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, 
	ovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", o1));
                }
            }
            
            ExtJSPattern.ExtGridModel MyGrid = new ExtJSPattern.ExtGridModel(myDS.Tables[0]);

            ExtJSPattern.ExtColumnModel CM = MyGrid.ExtColumnModelOBJ;

            ExtJSPattern.ExtColumn EC;

            // FIELD and orders stay in the data but are hidden; checked becomes the first column
            // as an editable checkbox, and name the second.
            EC = CM.ByName("FIELD");
            EC.hidden = true;

            EC = CM.ByName("orders");
            EC.hidden = true;

            EC = CM.ByName("checked");

            EC = CM.MoveExtColumn("checked", 0);
            EC.crenderer = "extColumn_checkbox";
            EC.aspType = "checkbox";
            EC.editable = true;
            EC.header = "M";
            EC.width = 30;
            EC.align = "center";

            EC = CM.MoveExtColumn("name", 1);
            EC.header = "Наименование";
            EC.width = 250;
            EC.align = "center";

            // Row data is built from the adjusted column model, so it comes after the column
            // changes.
            MyGrid.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(myDS.Tables[0], CM);

            MyGrid.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            
            MyGrid.ID = "grReportGroup";
            
            return MyGrid;
        }

        /// <summary>
        /// Сохранение измененных значений после настройки.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="link"></param>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void SaveGroup(string values, string link)
        {
            if (!IsSqlNumber(link)) { return; }
            // values is a list of name:checked items, each followed by |; the last character is
            // dropped before splitting. Example: "A:1|B:0|" sets A to checked 1 with orders 1 and
            // B to checked 0 with orders 2.
            string[] arr = values.Substring(0, values.Length - 1).Split('|');
            string sqlQuery = "";
            int numGroup = 1;
            string connString = UserID.Current.ConnectionString;
            foreach (string a in arr)
            {
                string name = a.Split(':')[0].Replace("'", "''");
                string checks = a.Split(':')[1];
                DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select * from object_var_tree where link_up={0} order by orders", link));
                // When this grouping has no rows of its own, the update targets the base grouping
                // named by its link_state.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    object o1 = SqlCommon.GetScalar("select link_state from object_var where link=" + link);
                    if ((o1 == DBNull.Value) || (o1 == null))
                    {
                        Logger.Error("При отображении группировки не удалось получить линк на отчет");
                    }
                    else
                    {
                        sqlQuery = string.Format("update object_var_tree set checked={0},orders={1} where name='{2}' and link_up={3}", checks, numGroup, name, o1);
                    }

                }
                else
                {
                    sqlQuery = string.Format("update object_var_tree set checked={0},orders={1} where name='{2}' and link_up={3}", checks, numGroup, name, link);
                }
                // The update runs only when checked parses as an integer.
                if (IsSqlNumber(checks)) { SqlCommon.ExecuteNonQuery(sqlQuery); }
                numGroup++;

            }
        }

        /// <summary>
        /// Сохранение параметров DAP в кэше.
        /// </summary>
        /// <param name="DAP"></param>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void saveDAP(string DAP)
        {
            WBCache.Set(DAP,"DAP");
        }

        /// <summary>
        /// Создание нового варианта, сохранение старого.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="link"></param>
        /// <param name="corrMap"></param>
        /// <returns></returns>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string createNewVariant(string name, string link,string corrMap)
        {
            string res = null;

            // Returns null for a non-numeric link, when no ReportControls is cached for it, or
            // when the user's NASTR_REPORT_EDIT_VARIANT setting is not "1".
            if (!IsSqlNumber(link)) return res;

            using (SqlConnection connection = SqlCommon.NewSqlConnection())
            {
                ReportControls rc = WBCache.Get("reportControl" + link) as ReportControls;

                if (rc == null) return null;

                string newVarEdit = SqlCommon.ExecuteScalar(connection, "exec get_val_1 'NASTR_REPORT_EDIT_VARIANT', 'BIT_VALUE'," + UserID.Current.UID);

                if (newVarEdit == "1")
                {
                    res = createVariant(link, name);
                }
                else
                {
                    return res;
                }

                // The new variant becomes the user's default, the cached settings are written for
                // it, and the cached object is dropped so that the next load rebuilds it with the
                // new variant.
                saveVariant(res, UserID.Current.UID, link);
                saveNastrs(link);

                WBCache.Set(null, "reportControl" + link);
            }
            return res;
        }
        /// <summary>
        /// Удаление варианта по линку.
        /// </summary>
        /// <param name="link"></param>
        /// <param name="corrMap"></param>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void deleteVariant(string link, string corrMap)
        {
            if (!IsSqlNumber(link)) { return; }
            using (SqlConnection connection = SqlCommon.NewSqlConnection())
            {
                SqlCommand reportLink = new SqlCommand("select link_self from object_var where link = @link", connection);
                reportLink.Parameters.AddWithValue("@link", link);
                // The cache is cleared under the report the variant belongs to (its link_self),
                // read before the variant row is deleted.
                WBCache.Set(null, "reportControl" + reportLink.ExecuteScalar());
                // Only a variant that the variant list shows this user (a common one or the user's own) is deleted.
                SqlCommand deleteStep = new SqlCommand("SELECT LINK INTO #AAA FROM OBJECT_VAR WHERE LINK = @link AND OBJECT = (select dbo.obj_id('SQUERY_USER_VARIANT')) AND (ISNULL(USERS,0) = 0 OR USERS = @user) EXECUTE DEL_STEP 'OBJECT_VAR','LINK','#AAA' DROP TABLE #AAA", connection);
                deleteStep.Parameters.AddWithValue("@link", link);
                deleteStep.Parameters.AddWithValue("@user", UserID.Current.UID);
                SqlCommon.ExecuteSQLCommand(connection, deleteStep);
            }
        }
        #endregion

        public void GetToolBarModel(string type, string link, string code)
        {
            // Resolves the link the same way Page_Load does; the cached ReportControls for that
            // link must already exist, because UseVariant is called on it.
            string squeryCode = getSqueryCode(code, ref link);
            ReportControls rc = WBCache.Get("reportControl" + link) as ReportControls;
            Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible myMode;
            // Mode: a type query parameter selects SF_DOC; without one, REP_VARIANT when the
            // report uses variants, else REPORT.
            if (type == null)
            {
                if (rc.UseVariant())
                {
                    myMode = Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.REP_VARIANT;
                }
                else
                {
                    myMode = Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.REPORT;
                }
            }
            else
            {
                myMode = Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.SF_DOC;
            }

            if (squeryCode == "SQUERY_USER_VARIANT") { squeryCode = "SQUERY_USER"; }

            ExtToolBar tb = new ExtToolBar(squeryCode, myMode);

            // The toolbar items reach the client as the _tb array.
            RegisterArrayDeclaration("_tb", AjaxPro.JavaScriptSerializer.Serialize(tb.extItemsTB));
        }
	}
}
