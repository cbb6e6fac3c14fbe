/*
 * Runs a dictionary (lookup) picker window. GetDictModel must be called first: it turns client
 * parameters into a DictionaryParametrs object with a fresh random RN, prepares and filters the
 * dictionary data, and returns those parameters with an ExtJS grid model whose proxy URL points
 * back at this page with that RN. The grid then fetches pages through Page_Load. DoDictFilter,
 * RefreshDictionary and FastFind work on the same parameters, which they and Page_Load read from
 * WBCache under "DP_" + RN. The other Ajax methods run stored procedures directly and return
 * values, tables or data sets to the client. They build command text partly from arguments passed
 * through SqlText or SqlNumber.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace WebBudget
{
    public partial class A_FormDictionary : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Filled only on a grid paging request, from the cached parameters whose rn is given in
        /// the query string.
        /// </summary>
        private DictionaryParametrs dictParam;

        private string own;

        /// <summary>
        /// Has two roles. When the request carries any "action" value, it answers the grid's paging
        /// request with one JSON page and ends the response. In that case the logging and Ajax
        /// registration below never run. Without "action" it is an ordinary load of the window,
        /// which only registers the Ajax types. Only the presence of "action" is checked, not its
        /// value.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["action"] != null)
            {
                // rn comes from the query string and start/limit from the posted form, matching
                // the ProxyURL built in InitGridModel and the paging values the grid posts.
                string rn = Request.QueryString["rn"];
                string sStart = Request.Form["start"];
                string sLimit = Request.Form["limit"];
                // Reads the cache key "DP_" + rn, the same key the Ajax methods use to find the
                // parameters.
                dictParam = WBCache.Get("DP_" + rn) as DictionaryParametrs;

                DataView dictionaryRecords = DictionaryManager.DictionaryFilteredSource(dictParam);

                if (dictionaryRecords == null)
                {
                    // The same message is both logged and thrown, so the failure shows in the log
                    // and in the failed grid request.
                    Logger.Error("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
                    throw new Exception("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
                }

                // sStart and sLimit are passed on as received strings; GetJsonDataPage picks the
                // page rows out of the filtered view.
                string responseText = ExtJSPattern.ExtGridModel.GetJsonDataPage(dictionaryRecords, sStart, sLimit);

                this.Response.Write(responseText);
                // Response.End stops the page here, so nothing after this block runs for a paging
                // request.
                this.Response.End();
            }

            Logger.Info("Вызов окна справочника.");

            // NoCache keeps the browser from reusing an earlier response for the window.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Both classes are registered so client script can call the AjaxMethod members of this
            // page and of A_FormAjaxes.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormDictionary));
            AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormAjaxes));
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted T-SQL literal. For
        /// example, O'Neil becomes O''Neil. Null stays null, and string.Format writes null as empty
        /// text, so the literal becomes ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Yields canonical integer text or the bare word NULL, placed unquoted in commands. For
        /// example, "42" gives 42, " 42 " also gives 42 because Integer style allows surrounding
        /// white space, and "-7" gives -7. Input such as "12a", an empty string, null or a number
        /// outside the long range gives NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }

        /// <summary>
        /// Builds the dictionary RN from 8 cryptographic random bytes read as an Int64. The AND
        /// with long.MaxValue clears the sign bit, so the text is always digits only, in the range
        /// 0 to 9223372036854775807. This RN becomes part of the cache key and of the grid's
        /// ProxyURL.
        /// </summary>
        private static string NewDictionaryRN()
        {
            byte[] bytes = new byte[8];
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return (BitConverter.ToInt64(bytes, 0) & long.MaxValue).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the client values into a new DictionaryParametrs by key, then fills mode-specific
        /// fields from the "mode" value and sorts the result. The code reads Schema, CloseCode and
        /// OpenCode only after DictionaryCode and the other common values are assigned. Some modes
        /// replace values set earlier, such as ServerFilter, Schema or DictionaryFieldList.
        /// </summary>
        private static DictionaryParametrs InitDictionaryParameters(ParamsClient clp)
        {
            Logger.Info("Инициализация DictionaryParametrs.");

            DictionaryParametrs dp = new DictionaryParametrs();

            //параметр rn - уникальный идентификатор справочника - создается автоматом
            dp.RN = NewDictionaryRN();

            //коды
            dp.DictionaryCode = clp["code"];
            // The next lines copy client values verbatim; a key the client did not send gives
            // whatever ParamsClient returns for it.
            dp.ControlValue = clp["currValue"];
            dp.ClientFilter = clp["clientFilter"];
            dp.ServerFilter = clp["serverFilter"];
            dp.CallerCode = clp["callerCode"];
            dp.CallerRN = clp["callerRN"];

            dp.bUseRefNastr = clp["bURNastr"];

            // Only the exact text "1" turns CtrlMode on; any other value, including none, leaves
            // it off.
            dp.CtrlMode = clp["ctrlPress"] == "1";
            dp.FilterSettings = "";
            // Removes surrounding blanks and every trailing comma, for example " 3,5,, " becomes
            // "3,5".
            dp.SelectedLinks = clp["sel"].Trim().TrimEnd(',');
            dp.VarLink = clp["varlink"];


            // These generic Param* values are copied for every mode; finddoc, loadsumved and the
            // sys-values group copy the same keys again into their own fields.
            dp.ParamKey = clp["ParamKey"];
            dp.ParamValues = clp["ParamValues"];
            dp.ParamNames = clp["ParamNames"];
            dp.ParamRelations = clp["ParamRelations"];

            //коррекция строки подключения.
            dp.CorrectConnString(clp["corrMap"]);
            //наследование
            dp.Own = clp["own"] == "-1" ? null : dp.Own;
            dp.NoCheck = clp["noCheck"] == "1";

            // The getuserlist title is fixed text and does not read Schema. Other modes name the
            // dictionary from its schema properties.
            dp.Title = clp["mode"] == "getuserlist" ? "Список пользователей" : "Справочник [" + dp.Schema.Properties.Name + "]";
            // The marker "_ks_closecode" is replaced by the lower-cased CLOSE_CODE schema
            // property. Any other dfl value is used as sent.
            dp.DictionaryFieldList = Utils.IsStringsEqual(clp["dfl"], "_ks_closecode") ? dp.Schema.SchemaProperties["CLOSE_CODE"].ToString().ToLower() : clp["dfl"];

            #region modes

            // Mode is read once into a local. Any value not listed below, including a missing one,
            // ends in MODE.UNKNOWN.
            string mode = clp["mode"];
            switch (mode)
            {
                // accstate, boexec and gb all take the link and use "key_fld_web" as close code;
                // they differ only in the Mode they set.
                case "accstate":
                    dp.Mode = DictionaryParametrs.MODE.ACCSTATE;
                    dp.InAccStateLink = clp["link"];
                    dp.CloseCode = "key_fld_web";
                    break;
                case "boexec":
                    dp.Mode = DictionaryParametrs.MODE.BOEXEC;
                    dp.InAccStateLink = clp["link"];
                    dp.CloseCode = "key_fld_web";
                    mode = "accstate";
                    break;
                case "gb":
                    dp.Mode = DictionaryParametrs.MODE.GROSBUH;
                    dp.InAccStateLink = clp["link"];
                    dp.CloseCode = "key_fld_web";
                    mode = "accstate";
                    break;
                case "report":
                    dp.Mode = DictionaryParametrs.MODE.OTBORREP;
                    // Report mode replaces the ServerFilter copied above with the "dap" value.
                    dp.ServerFilter = clp["dap"]; //DataApproches
                    break;
                case "boselect":
                    dp.Mode = DictionaryParametrs.MODE.BO_SELECT;
                    dp.InBOselect_values = clp["bop"];
                    break;
                case "existingdata":
                    // Existing-data mode closes on "prm_key" and records the bound dictionary RN
                    // from refRN.
                    dp.CloseCode = "prm_key";
                    dp.Mode = DictionaryParametrs.MODE.EXISTINGDATA;
                    dp.InExistingData_rnBindDSDict = clp["refRN"];
                    break;
                case "otbor":
                    dp.Mode = DictionaryParametrs.MODE.OTBORDOC;
                    dp.ColumnForOtborInfo = clp["cFieldView"];
                    dp.DictionaryColumnList = clp["DCL"];
                    // Runs after CallerRN was set above, and seeds the starting selection from it.
                    dp.SetStartSelectedLinks(dp.CallerRN);
                    break;
                case "finddoc":
                    dp.Mode = DictionaryParametrs.MODE.FINDDOC;
                    dp.InDocFilterAlias = clp["fa"];
                    // The filter text is trimmed. Any non-empty "fm" value makes the filter
                    // multi-select.
                    dp.InDocFilterCondition = clp["ft"].Trim();
                    dp.InDocFilterIsMulty = !Utils.IsStringEmpty(clp["fm"]);
                    dp.InDocFilterParamNames = clp["ParamNames"];
                    dp.InDocFilterParamRelations = clp["ParamRelations"];
                    dp.InDocFilterParamValues = clp["ParamValues"];
                    break;
                case "servicemoduleext":
                    dp.Mode = DictionaryParametrs.MODE.SERVICEMODULEEXT;
                    dp.InServiceModuleExt_linksList = clp["linksList"];
                    dp.InServiceModuleExt_tableList = clp["tableList"];
                    dp.InServiceModuleExt_dictMask = clp["dictMask"];
                    dp.InServiceModuleExt_closeCodeList = clp["closeCodeList"];
                    break;
                case "servicemodule":
                    dp.Mode = DictionaryParametrs.MODE.SERVICEMODULE;
                    dp.InServiceModule_ModeCode = clp["ModeCode"];
                    break;
                case "loadsumved":
                    dp.Mode = DictionaryParametrs.MODE.LOADSUMVED;
                    dp.InLoadSumVed_ParamNames = clp["ParamNames"];
                    dp.InLoadSumVed_ParamRelations = clp["ParamRelations"];
                    dp.InLoadSumVed_ParamValues = clp["ParamValues"];
                    dp.InLoadSumVed_ModeDict = clp["ModeDict"];
                    break;
                case "otborsv":
                case "sysvalues":
                case "binddsdict":
                case "binddsdictrows":
                    // The net effect of the next three lines is that only "sysvalues" stays
                    // SYS_VALUES; "otborsv", "binddsdict" and "binddsdictrows" all end as OTBORSV.
                    dp.Mode = DictionaryParametrs.MODE.SYS_VALUES;
                    dp.Mode = mode == "otborsv" ? DictionaryParametrs.MODE.OTBORSV : dp.Mode;
                    dp.Mode = mode == "binddsdict" ? DictionaryParametrs.MODE.OTBORSV : dp.Mode;
                    dp.Mode = mode == "binddsdictrows" ? DictionaryParametrs.MODE.OTBORSV : dp.Mode;

                    dp.InSysValues_ParamNames = clp["ParamNames"];
                    dp.InSysValues_ParamRelations = clp["ParamRelations"];
                    dp.InSysValues_ParamValues = clp["ParamValues"];
                    dp.InSysValues_CustomQueryMode = clp["CustomQueryMode"];
                    dp.InSysValues_grAlias = clp["grAlias"];
                    dp.InSysValues_grData = clp["grData"];
                    dp.InSysValues_gridTableVar = clp["gridTableVar"];

                    // A non-empty CLOSE_CODE_UNIQUE schema property replaces the close code. If it
                    // is missing, empty or not a string (which makes the "as" cast give null), the
                    // current CloseCode is kept.
                    string closeCode2Str = dp.Schema.SchemaProperties["CLOSE_CODE_UNIQUE"] as string;
                    dp.CloseCode = Utils.IsStringEmpty(closeCode2Str) ? dp.CloseCode : closeCode2Str;
                    break;
                case "mbt":
                    dp.Mode = DictionaryParametrs.MODE.MBT;
                    dp.InMBT_DocLinkValue = clp["docLinkValue"];
                    dp.InMBT_ParamNames = clp["paramNames"];
                    dp.InMBT_ParamValues = clp["paramValues"];
                    dp.InMBT_ParamRels = clp["paramRels"];
                    dp.InMBT_BK = clp["bk"];
                    break;
                case "kbkselect":
                    // kbkselect copies its many inputs first and sets Mode only at the end, after
                    // the values are normalized.
                    dp.InKBKselect_docLinkValue = clp["docLinkValue"];
                    dp.InKBKselect_docData = clp["docData"];

                    dp.InKBKselect_currBKvalue = clp["currBKvalue"];
                    dp.InKBKselect_corrValue = clp["corrValue"];
                    dp.InKBKselect_accountValue = clp["accountValue"];
                    dp.InKBKselect_bcorrValue = clp["bcorrValue"];
                    dp.InKBKselect_dateValue = clp["dateValue"];

                    dp.InKBKselect_cDictFields = clp["cDictFields"];
                    dp.InKBKselect_cColFields = clp["cColFields"];
                    dp.InKBKselect_cCondDelete = clp["cCondDelete"];

                    dp.InKBKselect_currCellValue = clp["currCellValue"];
                    dp.InKBKselect_currFullBKvalue = clp["allDataCurrBKvalue"];
                    dp.InKBKselect_cellNameForCurrValue = clp["cellNameForCurrValue"];
                    dp.InKBKselect_addKBKAny = clp["addKBKAny"];
                    dp.InKBKselect_gridLinkName = clp["gridLinkName"];
                    dp.InKBKselect_gridLinkValue = clp["gridLinkValue"];
                    dp.InKBKselect_initFormProg = clp["initFormProg"];
                    dp.InKBKselect_Postfix = clp["Postfix"];
                    dp.InKBKselect_useSums = clp["useSums"];

                    dp.InKBKselect_bkType = clp["bkType"];

                    dp.InKBKselect_action = clp["action"];

                    dp.InKBKselect_useGrid = Utils.IsStringsEqual("1", clp["useGrid"]);

                    dp.InKBKselect_byRelBK = Utils.IsStringsEqual("1", clp["byRelBK"]);

                    // Empty corr and account values become the literal text NULL. The next line
                    // does the same for the account.
                    dp.InKBKselect_corrValue = Utils.IsStringEmpty(dp.InKBKselect_corrValue) ? "NULL" : dp.InKBKselect_corrValue;

                    dp.InKBKselect_accountValue = Utils.IsStringEmpty(dp.InKBKselect_accountValue) ? "NULL" : dp.InKBKselect_accountValue;

                    // Turns dd.mm.yyyy into yyyymmdd by splitting on dots and joining the parts in
                    // reverse order. Empty input gives "". Text with fewer than two dots throws
                    // IndexOutOfRangeException.
                    dp.InKBKselect_dateValue = !Utils.IsStringEmpty(dp.InKBKselect_dateValue) ? dp.InKBKselect_dateValue.Split('.')[2] + dp.InKBKselect_dateValue.Split('.')[1] + dp.InKBKselect_dateValue.Split('.')[0] : "";

                    dp.Mode = DictionaryParametrs.MODE.KBK_SELECT;

                    // Builds a document for the dictionary code. The model below carries only its
                    // code, control info and sum attributes. Link is "0" and RN is "1", with Data
                    // and tbItems left null.
                    Document dp_KBK_Doc = new Document(dp.DictionaryCode, "0", "null", "1");

                    DocumentModel dp_KBK_DocModel = new DocumentModel();
                    dp_KBK_DocModel.Code = dp_KBK_Doc.Code;
                    dp_KBK_DocModel.Link = "0";
                    dp_KBK_DocModel.RN = "1";
                    dp_KBK_DocModel.Controls = dp_KBK_Doc.GetControlsInfo();
                    dp_KBK_DocModel.Data = null;
                    dp_KBK_DocModel.tbItems = null;
                    dp_KBK_DocModel.Summs = dp_KBK_Doc.SumAttributes;
                    dp.InKBKselect_docModel = dp_KBK_DocModel;

                    // The document is cached under "document" + "1". BOSelectGetData looks
                    // documents up as "document" + docRN, so a call with docRN "1" finds this one.
                    WBCache.Set(dp_KBK_Doc, "document" + dp_KBK_DocModel.RN);
                    break;
                case "getuserlist":
                    dp.Mode = DictionaryParametrs.MODE.GETUSERLIST;
                    // getuserlist does not use the dictionary's schema. It substitutes an
                    // in-memory one whose field table lists two columns, NAME and FIO, each with a
                    // title.
                    FormSchema fsUserList = new FormSchema();
                    DataTable dtUserList = new DataTable();
                    dtUserList.Columns.Add("FIELD_DATA");
                    dtUserList.Columns.Add("TITLE");
                    dtUserList.Rows.Add(new object[] { "NAME", "Имя пользователя" });
                    dtUserList.Rows.Add(new object[] { "FIO", "Владелец" });
                    fsUserList.Fields = new DataSet();
                    fsUserList.Fields.Tables.Add(dtUserList);
                    dp.Schema = fsUserList;
                    break;
                case "usrefers":
                    // usrefers requires a CLOSE_CODE schema property and throws before any of its
                    // fields are set.
                    if (Utils.IsStringEmpty(dp.Schema.SchemaProperties["CLOSE_CODE"]))
                    { throw new Exception("У справочника отсутствует значение закрытого ключа"); }
                    dp.Mode = DictionaryParametrs.MODE.USREFERS;
                    dp.InUsRefers_CodeObj = clp["CodeObj"];
                    dp.InUsRefers_CodeNastr = clp["CodeNastr"];
                    dp.InUsRefers_UID = clp["UID"];
                    // IsMulti is on for "1" or "true"; anything else leaves it off.
                    dp.InUsRefers_IsMulti = (Utils.IsStringsEqual("1", clp["IsMulti"]) || Utils.IsStringsEqual("true", clp["IsMulti"]));
                    // Overrides the field list chosen from "dfl" above with the lower-cased close
                    // code.
                    dp.DictionaryFieldList = dp.Schema.SchemaProperties["CLOSE_CODE"].ToString().ToLower();
                    break;
                default:
                    dp.Mode = DictionaryParametrs.MODE.UNKNOWN;
                    break;
            }
            #endregion

            Logger.Info("Инициализация DictionaryParametrs закончена.");

            // Sorting runs after every mode-specific field is set.
            DictionaryManager.Sort(dp);

            return dp;
        }

        /// <summary>
        /// Builds the ExtJS grid from the view's columns and sets, for each column, its editing,
        /// type-based rendering and header. Only columns with a single title row in
        /// Schema.SelectFields, or the multi-select checkbox, stay visible. Saved column settings
        /// are applied last.
        /// </summary>
        private static ExtJSPattern.ExtGridModel InitGridModel(DataView dataView, DictionaryParametrs dictParam)
        {
            ExtJSPattern.ExtGridModel extGridModel = new ExtJSPattern.ExtGridModel(dataView);
            // Points paging back at Page_Load. The rn lets the page find these parameters in the
            // cache as "DP_" + RN.
            extGridModel.ProxyURL = "A_FormDictionary.aspx?action=getDataPage&rn=" + dictParam.RN;
            extGridModel.ID = "gridDict";

            DataTable dtSelectFields = dictParam.Schema.SelectFields;

            foreach (ExtJSPattern.ExtColumn extColumn in extGridModel.ExtColumnModel)
            {
                string dataIndex = extColumn.dataIndex;

                // Only the "checked" column starts editable.
                extColumn.editable = Utils.IsStringsEqual(dataIndex, "checked");
                extColumn.menuDisabled = false;

                //для колонок даты форматируем ячейки грида и правим расположение заголовков.
                if (dataView.Table.Columns[dataIndex].DataType == typeof(DateTime))
                {
                    // DateTime columns get the date renderer with d.m.Y format. Decimal columns,
                    // checked next, get the money renderer; other types keep the defaults.
                    extColumn.crenderer = "extColumn_datetime";
                    extColumn.format = "d.m.Y";
                    extColumn.align = "right";
                }
                if (dataView.Table.Columns[dataIndex].DataType == typeof(decimal))
                {
                    extColumn.crenderer = "extColumn_moneybox";
                    extColumn.align = "right";
                }

                //Метод строки для поиска
                string filter = string.Format("[FIELD_DATA] like '{0}'", dataIndex);

                //поиск в SelectFields
                DataRow[] rows = dtSelectFields.Select(filter);

                //заменяем заголовки в ExtGridModel на реальные из SELECT_FIELDS
                if (rows.Length == 1 && dtSelectFields.Columns.Contains("TITLE") && !Utils.IsStringsEqual(dataIndex, "checked"))
                {
                    // A header comes from TITLE only when exactly one SelectFields row matches.
                    // The LIKE pattern has no wildcards, so the whole FIELD_DATA value must match.
                    // Zero or several matches fall through to the branches below.
                    extColumn.header = rows[0]["TITLE"].ToString();
                }
                else if (dictParam.IsMultiSelect && dataIndex == "checked")
                {
                    // The 30-pixel checkbox column appears only for multi-select dictionaries.
                    extColumn.width = 30;
                    extColumn.header = "M";
                    extColumn.crenderer = "extColumn_checkbox";
                    extColumn.align = "center";
                    extColumn.editable = true;
                }
                //заголовок пустой - скрытая колонка!
                else
                {
                    // All other columns are hidden and cannot be reshown by the user. This
                    // includes "checked" in single-select mode and any field without exactly one
                    // title row.
                    extColumn.hidden = true;
                    extColumn.hideable = false;
                }
            }

            //Фиксируем настройки
            string sViewNameForGrid = Utils.GridID(dataView.Table);

            // Stored settings are looked up by the grid ID derived from the view's table and
            // applied in XML mode after the loop has set the defaults.
            extGridModel.SetColumnsSettings(ExtJSPattern.ExtGridModel.GetColumnsSettings(sViewNameForGrid), GridSettings.MODE.XML, null);

            return extGridModel;
        }

        /// <summary>
        /// The first call for a dictionary window. Its order matters: the parameters are built and
        /// saved, then the data is prepared, and only then filtered and turned into the grid model.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static object GetDictModel(ArrayList[] parameters)
        {
            ParamsClient clp = new ParamsClient(parameters);

            DictionaryParametrs dictParam = InitDictionaryParameters(clp);

            // Save runs before PrepareDictionary and before the grid model, whose ProxyURL carries
            // this RN.
            dictParam.Save();

            DictionaryManager.PrepareDictionary(dictParam);

            DataView dataView = DictionaryManager.DictionaryFilteredSource(dictParam);

            ExtJSPattern.ExtGridModel extGridModel = InitGridModel(dataView, dictParam);

            // Returns a two-element array, the parameters and then the grid model. The client
            // reads the RN from the first element for later calls.
            return new object[]{dictParam, 
                                extGridModel
                               };
        }

        /// <summary>
        /// Applies a client filter to the cached parameters by RN. The grid's next page request
        /// reads the same cached parameters.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static void DoDictFilter(string sFilter, string rn)
        {
            try
            {
                DictionaryParametrs dictParam = WBCache.Get("DP_" + rn) as DictionaryParametrs;

                DictionaryManager.FilterDictionary(dictParam, sFilter);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing cache entry, is rethrown in the AJAX error form
                // with a filter-specific message.
                throw ErrorManager.ErrorAJAX(ex, "Ошибка фильтрации справочника.");
            }
        }

        /// <summary>
        /// Reruns PrepareDictionary with Status set to REFRESH for the length of that call.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
        public static void RefreshDictionary(string rn, string strFilter)
        {
            DictionaryParametrs dictParam = WBCache.Get("DP_" + rn) as DictionaryParametrs;

            // This check sits outside the try, so a missing cache entry throws a plain exception,
            // not the wrapped AJAX error.
            if (dictParam == null)
                throw new Exception(string.Format("Не извлечены параметры справочника [{0}] из кеша.", rn));
            try
            {
                // REFRESH holds only while PrepareDictionary runs; the catch resets the status to
                // UNKNOWN on failure too.
                dictParam.Status = DictionaryParametrs.STATUS.REFRESH;

                DictionaryManager.PrepareDictionary(dictParam);

                dictParam.Status = DictionaryParametrs.STATUS.UNKNOWN;
            }
            catch (Exception ex)
            {
                dictParam.Status = DictionaryParametrs.STATUS.UNKNOWN;
                throw ErrorManager.ErrorAJAX(ex, "Ошибка обновления справочника");
            }
        }

        /// <summary>
        /// Runs the quick search on the cached parameters; a missing entry is reported inside the
        /// try, so it reaches the client as the wrapped AJAX error.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static void FastFind(string rn, string searchText)
        {
            try
            {
                DictionaryParametrs dictParam = WBCache.Get("DP_" + rn) as DictionaryParametrs;

                if (dictParam == null)
                    throw new Exception(string.Format("Не извлечены параметры справочника [{0}] из кеша.", rn));

                DictionaryManager.FastFind(dictParam, searchText);
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex, "Ошибка быстрого поиска справочника.");
            }
        }

        /// <summary>
        /// Sends the chosen links to the server keyed by a new GUID string used as rid, runs EDIT
        /// for DICTIONARY_DOC_BK_LIST with the same rid, and returns the result set. Each call gets
        /// its own rid.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static DataSet DoneMBTtoSelect(string strLinks, string callerLink)
        {
            Guid g = Guid.NewGuid();

            string rid = g.ToString();

            try
            {
                Logger.Info(string.Format("Начало DoneMBTtoSelect({0},{1})", strLinks, callerLink));

                // Drops zero links that sit between commas, for example "5,0,7" becomes "5,7".
                // Null or empty input becomes "".
                strLinks = (Utils.IsStringEmpty(strLinks) ? "" : strLinks.Replace(",0,", ","));

                string[] links = strLinks.Split(',');

                StringCollection commands = new StringCollection();

                // Each non-empty link becomes one INSERT into dbo.SYS_LINK with the rid. A
                // non-numeric link is inserted as NULL through SqlNumber.
                foreach (string link in links)
                    if (!Utils.IsStringEmpty(link))
                        commands.Add(string.Format("INSERT dbo.SYS_LINK (link, rid) VALUES ({0},'{1}')", SqlNumber(link), rid));

                // The caller link is also passed through SqlNumber, so a non-numeric value reaches
                // @Link as NULL. The INSERT list is handed to ExecuteDataSet together with this
                // command.
                string command = string.Format("exec EDIT @ObjCode='DICTIONARY_DOC_BK_LIST',@Link={0},@RID='{1}'", SqlNumber(callerLink), rid);

                return SqlCommon.ExecuteDataSet(command, commands);
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex, string.Format("Ошибка DoneMBTtoSelect({0},{1})", strLinks, callerLink));
            }
            finally
            {
                // Runs on success and on failure, calling SYS_VALUES_DELETE with this call's rid.
                SqlCommon.ExecuteNonQuery(string.Format("exec dbo.SYS_VALUES_DELETE @RID='{0}'", rid));
            }
        }

        /// <summary>
        /// Builds one-off FINDDOC parameters from the arguments, loads the matching rows from the
        /// database and returns them with lower-cased column names. callerRN and cSearchCode must
        /// be non-empty.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static DataSet GetDocFilteredDataBySearchCode(string cAlias, string filterText, string cParamNames, string cParamRelations, string cParamValues, string callerRN,
                                        string cDictFields, string cSearchCode, string sSysLinks, string sSysLinksValues, string cObjCode)
        {
            try
            {
                Logger.Info(string.Format("Начало GetDocFilteredDataBySearchCode({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10})", cAlias, filterText, cParamNames, cParamRelations, cParamValues, callerRN, cDictFields, cSearchCode, sSysLinks, sSysLinksValues, cObjCode));

                if (Utils.IsStringEmpty(callerRN))
                    throw new Exception(string.Format("callerRN пуст или null"));

                if (Utils.IsStringEmpty(cSearchCode))
                    throw new Exception(string.Format("cSearchCode пуст или null"));

                // These parameters are neither cached nor given an RN. Multi-select is always on
                // and the selection, filter and query start empty.
                DictionaryParametrs dictionaryParametrs = new DictionaryParametrs();
                dictionaryParametrs.Mode = DictionaryParametrs.MODE.FINDDOC;
                dictionaryParametrs.InDocFilterAlias = cAlias;
                dictionaryParametrs.InDocFilterCondition = filterText;
                dictionaryParametrs.InDocFilterIsMulty = true;
                dictionaryParametrs.InDocFilterParamNames = cParamNames;
                dictionaryParametrs.InDocFilterParamRelations = cParamRelations;
                dictionaryParametrs.InDocFilterParamValues = cParamValues;
                dictionaryParametrs.InDocFilterSysLinks = sSysLinks;
                dictionaryParametrs.InDocFilterSysLinksValues = sSysLinksValues;

                dictionaryParametrs.CallerRN = callerRN;
                dictionaryParametrs.DictionaryCode = cSearchCode;
                dictionaryParametrs.ControlValue = "";
                dictionaryParametrs.SelectedLinks = "";
                dictionaryParametrs.ClientFilter = "";
                dictionaryParametrs.Query = "";
                dictionaryParametrs.CallerCode = cObjCode;

                using (DataSet ds = DictionaryManager.LoadDocFilteredFromDataBase(dictionaryParametrs))
                {
                    // Column names are lower-cased before the checks, so the client always sees
                    // lower-case names.
                    Utils.DataSetWithLowerColumnNames(ds);

                    if (ds == null)
                        throw new Exception("Сервер не вернул данные (ds=null)");

                    if (ds.Tables.Count == 0)
                        throw new Exception("Сервер не вернул данные (ds.Tables.Count=0)");

                    Logger.Info("Завершено GetDocFilteredDataBySearchCode()");

                    // The data set goes back to the caller from inside the using block.
                    return ds;
                }
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex, "Ошибка получения выборки");
            }
        }

        /// <summary>
        /// Unlike the other Ajax methods this one is an instance method. It returns the closeCode
        /// column of every record of the dictionary, joined with commas.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
        public string GetDictionaryLinks(string dictionaryCode, string closeCode)
        {
            if (dictionaryCode == null)
                throw new Exception(string.Format("dictionaryCode пуст или null"));

            // The current parameters are fetched only to check that the dictionary is open; they
            // are not used further.
            DictionaryParametrs dictParam = DictionaryParametrs.Current(dictionaryCode);
            if (dictParam == null)
                throw new Exception(string.Format("Не извлечены параметры справочника [{0}] из кеша.", dictionaryCode));

            DataTable dictionaryRecords = DictionaryManager.DictionarySource(dictionaryCode);

            StringBuilder links = new StringBuilder();

            foreach (DataRow row in dictionaryRecords.Rows)
            {
                // For records with close codes 3 and 7 this builds "3,7,", and the trim gives
                // "3,7". No records give "".
                links.AppendFormat("{0},", row[closeCode]);
            }

            return links.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Finds the open-code value for a given close-code value in the current dictionary.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static string GetOpenCode(string closeCodeValue, string dictionaryCode)
        {
            string strCondition = string.Empty;
            try
            {

                if (Utils.IsStringEmpty(closeCodeValue))
                    throw new Exception("Значение закрытого ключа пустое");

                if (dictionaryCode == null)
                    throw new Exception(string.Format("dictionaryCode пуст или null"));

                DictionaryParametrs dictParam = DictionaryParametrs.Current(dictionaryCode);

                if (dictParam == null)
                    throw new Exception(string.Format("Не извлечены параметры справочника [{0}] из кеша.", dictionaryCode));

                // For example, CloseCode "link" and value "15" give the filter [link]=15. The
                // value is placed without quotes.
                strCondition = string.Format("[{0}]={1}", dictParam.CloseCode, closeCodeValue);

                using (DataTable dictionary = DictionaryManager.DictionarySource(dictParam))
                {
                    DataRow[] rows = dictionary.Select(strCondition);
                    if (rows.Length == 0)
                        throw new Exception(string.Format("Не найдено записей при [{0}]", strCondition));

                    // Only the first matching row is used. A non-string open-code cell yields null
                    // through the "as" cast.
                    return rows[0][dictParam.OpenCode] as string;
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error is logged and rethrown as a new exception
                // carrying only the inner message, not through ErrorAJAX.
                Logger.Error("Ошибка определения значения открытого ключа в справочнике.", ex);
                throw new Exception(string.Format("Ошибка определения значения открытого ключа в справочнике [{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Runs DOC_ALL_MODE_EXEC for a document and mode and returns the requested fields of its
        /// first row as one caret-terminated string.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static string GetValues_SV_CustomQueryMode(
            // Режим выборки ДОК_ОБЩИЙ_РЕЖИМ_ИСПОЛНЕНИЯ (DOC_ALL_MODE_EXEC)
            string cqm,
            // Ссылка на дополнительный системный параметр
            string link,
            // Список запрашиваемых полей
            string dfls,
            string docCode)
        {
            try
            {
                Logger.Info(string.Format("Начало GetValues_SV_CustomQueryMode({0},{1},{2},{3})", cqm, link, dfls, docCode));

                // An empty link becomes NULL. SqlNumber would give NULL for it anyway.
                link = Utils.IsStringEmpty(link) ? "NULL" : link;

                string command = string.Format("DOC_ALL_MODE_EXEC @nLink={0}, @cObjCode='{1}', @cMode='{2}', @RID=NULL", SqlNumber(link), SqlText(docCode), SqlText(cqm));

                using (DataTable dataTable = SqlCommon.ExecuteDataTable(command))
                {
                    if (dataTable == null)
                        throw new Exception("Сервер не вернул данные");

                    // At least one row is required; only row 0 is read.
                    if (dataTable.Rows.Count == 0)
                        throw new Exception("Сервер не вернул данные");

                    StringBuilder builder = new StringBuilder("");

                    // The field list is stripped of spaces and lower-cased, for example "Sum,
                    // Name" becomes "sum" and "name". A null list throws, and the catch below
                    // wraps the error.
                    string[] fields = dfls.Replace(" ", "").ToLower().Split(',');

                    foreach (string field in fields)
                    {
                        // A requested field that is missing aborts the call, so the client never
                        // gets a partial string.
                        if (!dataTable.Columns.Contains(field))
                            throw new Exception(string.Format("В выборке нет колонки [{0}]", field));

                        // Every value is followed by a caret, for example 10 and abc give
                        // "10^abc^". A DBNull value leaves an empty slot between carets.
                        builder.AppendFormat("{0}^", dataTable.Rows[0][field]);
                    }

                    Logger.Info(string.Format("Закончено GetValues_SV_CustomQueryMode({0},{1},{2},{3})", cqm, link, dfls, docCode));

                    return builder.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex, string.Format("Закончено GetValues_SV_CustomQueryMode({0},{1},{2},{3})", cqm, link, dfls, docCode));
            }
        }

        /// <summary>
        /// Loads the budget-obligation row for linkBO. Its result has two shapes: a one-element
        /// array holding the table, or a three-element array of the table, a list of field names
        /// and a matching list of target names. docRN must name a cached document and linkBO must
        /// be non-empty.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static object[] BOSelectGetData(string linkBO, string cDate, string cNumBO, string docRN, string docCode)
        {
            try
            {
                Logger.Info(string.Format("Начало BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));

                // Documents are cached as "document" + RN, for example by the kbkselect branch
                // above under RN "1".
                Document doc = WBCache.Get("document" + docRN) as Document;

                if (doc == null)
                    throw new Exception("Не удалось извлечь из кеша document");

                if (Utils.IsStringEmpty(linkBO))
                    throw new Exception("Пустое значение link_bo");

                // A null date becomes "" so the quoted @cDate literal is always present.
                cDate = Utils.IsStringEmpty(cDate) ? "" : cDate;

                string command = string.Format("exec dbo.SELECT_DOC_7700281_CHANGES @nEditMode=3,@nContractLink=0,@cDate='{0}',@cNum_BO='{1}',@cFields='',@cFrom='',@cWhere='r2.link={2}'", SqlText(cDate), SqlText(cNumBO), SqlNumber(linkBO));

                //не Контроль Доков
                bool bNotDocCheck = Utils.IsStringsEqual(doc.Code, "DOCUMENTS_0401002") || Utils.IsStringsEqual(doc.Code, "DOCUMENTS_T0401002");

                // Any document other than the two listed codes, or a call with docCode
                // "form_bk_mode", gets the plain query and the one-element result.
                if (!bNotDocCheck || Utils.IsStringsEqual(docCode, "form_bk_mode"))
                {
                    using (DataTable dtDocument = SqlCommon.ExecuteDataTable(command))
                    {
                        Logger.Info(string.Format("Конец BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
                        return new object[] { Utils.DataTableWithLowerColumnNames(dtDocument) };
                    }
                }
                else
                {
                    using (SqlConnection conn = SqlCommon.NewSqlConnection())
                    {
                        // Reads the NASTR_CHECK_POST_BO setting on the same connection that later
                        // queries reuse.
                        string sCommand = "select dbo.get_val_case('NASTR_CHECK_POST_BO', 'CASE_VALUE', 0)";
                        string sCheckPostBO = SqlCommon.ExecuteScalar(conn, sCommand);

                        // A setting of 1, or no setting, also gives the plain query and the
                        // one-element result.
                        if (Utils.IsStringsEqual(sCheckPostBO, 1) || Utils.IsStringEmpty(sCheckPostBO))
                        {
                            Logger.Info(string.Format("Конец BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
                            return new object[] { Utils.DataTableWithLowerColumnNames(SqlCommon.ExecuteDataTable(conn, command)) };
                        }

                        // This query has no number filter and adds POST_INN, POST_ACC and
                        // POST_NAME through left joins. Quotes inside the string literals are
                        // doubled for T-SQL.
                        command = string.Format("exec dbo.SELECT_DOC_7700281_CHANGES @nEditMode=3, @nContractLink=0, @cDate='{0}', @cNum_BO='', @cFields='[POST_INN]=r1a_inn.value,[POST_ACC]=r1a_acc.value,[POST_NAME]=r1a_corrname.value', @cFrom='REM2 r20 left join rem1_app r1a_inn on r1a_inn.link_up=r20.link_up and r1a_inn.object=dbo.obj_id(''REFERENCE_INN_POST'') left join rem1_app r1a_acc on r1a_acc.link_up=r20.link_up and r1a_acc.object=dbo.obj_id(''REFERENCE_ACCOUNT_POST'') left join rem1_app r1a_corrname on r1a_corrname.link_up=r20.link_up and r1a_corrname.object=dbo.obj_id(''REFERENCE_NAME_POST'')', @cWhere='r2.link={1} and r2.link=r20.link'", SqlText(cDate), SqlNumber(linkBO));

                        DataTable dtDocument = Utils.DataTableWithLowerColumnNames(SqlCommon.ExecuteDataTable(conn, command));

                        // At least one row is required; only row 0 feeds the lookups below.
                        if (dtDocument == null)
                            throw new Exception(string.Format("Сервер не вернул данные (результат завпроса [{0}])", command));

                        if (dtDocument.Rows.Count == 0)
                            throw new Exception(string.Format("Сервер не вернул данные (результат завпроса [{0}])", command));

                        string cAddFields = string.Empty;
                        string cAddFieldsV = string.Empty;

                        // Empty CORR3 or ACCOUNT3 values become the text Null before they are
                        // placed in the Select filter below.
                        string corrValue = Utils.CellValue(dtDocument.Rows[0], "CORR3");
                        string accountValue = Utils.CellValue(dtDocument.Rows[0], "ACCOUNT3");

                        corrValue = Utils.IsStringEmpty(corrValue) ? "Null" : corrValue;
                        accountValue = Utils.IsStringEmpty(accountValue) ? "Null" : accountValue;

                        if (Utils.IsStringEmpty(accountValue))
                        {
                            cAddFields = "post_inn,post_acc,post_name";
                            cAddFieldsV = "1.ccorr2,1.xcaccount2,1.corr2_n";
                            Logger.Info(string.Format("Конец BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
                            return new object[] { dtDocument, cAddFields, cAddFieldsV };
                        }

                        // One-off parameters for DICTIONARY_ACCOUNT_CORR_OFK. They are not cached
                        // and carry the caller's docCode.
                        DictionaryParametrs dictParam = new DictionaryParametrs();
                        dictParam.DictionaryCode = "DICTIONARY_ACCOUNT_CORR_OFK";
                        dictParam.ControlValue = "";
                        dictParam.SelectedLinks = "";
                        dictParam.Query = "";
                        dictParam.CallerCode = docCode;

                        DataTable dtAcc_Corr = Utils.DataTableWithLowerColumnNames(DictionaryManager.LoadDictionary(dictParam)); 

                        // When the dictionary cannot be loaded, the result falls back to mapping
                        // only the three post_* fields.
                        if (dtAcc_Corr == null)
                        {
                            cAddFields = "post_inn,post_acc,post_name";
                            cAddFieldsV = "1.ccorr2,1.xcaccount2,1.corr2_n";
                            Logger.Info(string.Format("Конец BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
                            return new object[] { dtDocument, cAddFields, cAddFieldsV };
                        }

                        // Matches the account and correspondent in the rows' original versions. No
                        // match gives the same three-field fallback.
                        DataRow[] foundRows = dtAcc_Corr.Select(string.Format("ACCOUNT={0} and CORR={1}", accountValue, corrValue), "", DataViewRowState.OriginalRows);

                        if (foundRows.Length == 0)
                        {
                            cAddFields = "post_inn,post_acc,post_name";
                            cAddFieldsV = "1.ccorr2,1.xcaccount2,1.corr2_n";
                            Logger.Info(string.Format("Конец BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
                            return new object[] { dtDocument, cAddFields, cAddFieldsV };
                        }

                        // The two lists pair up by position, for example caccount goes to
                        // 1.caccount2 and csumkind goes to 1.csumkind2. There are eleven entries
                        // in each list.
                        cAddFields = "caccount,account,corr_name,corr,caccext,cbank,bank_name,ks,ccorr,cppu,csumkind";
                        cAddFieldsV = "1.caccount2,1.account2,1.corr2_n,1.corr2,1.xcaccount2,1.bic2,1.bank_n2,1.ks2,1.ccorr2,1.cpp2,1.csumkind2";

                        DataRow rowForDoc = dtDocument.Rows[0];
                        DataRow rowFrom_Doc_Acc_Corr = foundRows[0];

                        string[] addFields = cAddFields.Split(',');

                        // Each field must exist in the dictionary row, or the call fails. A field
                        // missing from the document table is added as a string column, and then
                        // the value is copied in.
                        foreach (string addField in addFields)
                        {
                            if (!rowFrom_Doc_Acc_Corr.Table.Columns.Contains(addField))
                                throw new Exception(string.Format("Ошибка при добавлении полей в источник. Отсутсвует колонка [{0}] в выборке [DICTIONARY_ACCOUNT_CORR_OFK]", addField));

                            if (!dtDocument.Columns.Contains(addField))
                                dtDocument.Columns.Add(addField, typeof(string));

                            FormData.SetValueToDataRow(rowForDoc, addField, rowFrom_Doc_Acc_Corr[addField]);
                        }

                        // Returns the enriched document table with the full eleven-field mapping.
                        return new object[] { dtDocument, cAddFields, cAddFieldsV };
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure goes back as an AJAX error naming all five arguments.
                throw ErrorManager.ErrorAJAX(ex, string.Format("Ошибка BOSelectGetData({0},{1},{2},{3},{4})", linkBO, cDate, cNumBO, docRN, docCode));
            }
        }
    }
}
