/*
 * Runs the server-side macros that a document's schema lists, and merges extra form schemas into a
 * base schema. OnLoadCompleteEvent is the load-time entry point. It dispatches each listed
 * function by name to AutoNumNastr, DateVdChange or DOC_INCOME_INIT, or sets BrLboType itself. The
 * values it computes are spliced into ObjectLoadCompleteEventJS. InitRaspExtendEdit and
 * RaspExtendEdit work as a pair around the NASTR_SINGLE_ORDER setting: the first collapses rows to
 * one per CORR2/ACCOUNT2 pair, and the second spreads the edited values back onto every row of
 * each pair. Failures in the private and schema methods are logged and rethrown with a prefixed
 * message.
 */
namespace WebBudget
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web.UI;

    using Allabex.Core.Data;
    using Allabex.Core.DomainObjects.Adapters;
    using Allabex.Core.DomainObjects.Settings;
    using Allabex.Meta.DomainObjects;
    using Allabex.Webservice.Lib;
    using Allabex.Core.DomainObjects;

    /// <summary>
    /// Represents a document macroses manager
    /// </summary>
    public static class MacrosManager
    {
        /// <summary>
        /// Walks the document's load-complete functions in list order and matches their names in
        /// lower case. Names the switch does not list are ignored. Returns without work when the
        /// document or its function list is null.
        /// </summary>
        public static void OnLoadCompleteEvent(Document document, Page page)
        {
            if (document == null) return;

            var documentFunctions = document.ObjectLoadCompleteEventFunctions;
            if (documentFunctions == null) return;
            for (int index = 0; index < documentFunctions.Items.Length; index++)
            {
                var docFunc = documentFunctions.Items[index];
                switch (docFunc.Name.ToLower())
                {
                    case "autonumnastr":
                        AutoNumNastr(document, docFunc.Param);
                        break;
                    case "date_vd_change":
                        var dvc = DateVdChange();
                        // The placeholder that gets replaced is the function name exactly as
                        // written plus "()", so the script must use the same casing. Example: a
                        // function named Date_VD_Change with a day count of 5 turns
                        // "Date_VD_Change()" into "date_vd_change(5)". The value goes in unquoted.
                        document.ObjectLoadCompleteEventJS = document.ObjectLoadCompleteEventJS.Replace(docFunc.Name + "()", string.Format("date_vd_change({0})", dvc));
                        break;
                    case "doc_income_init":
                        var initOutcome = DOC_INCOME_INIT(document, page);
                        // Values are put inside single quotes after JavaScript string encoding.
                        document.ObjectLoadCompleteEventJS = document.ObjectLoadCompleteEventJS.Replace(docFunc.Name + "()", string.Format("doc_income_init('{0}','{1}')", System.Web.HttpUtility.JavaScriptStringEncode(initOutcome[0]), System.Web.HttpUtility.JavaScriptStringEncode(initOutcome[1])));
                        break;
                    case "br_changetitle":
                        // The BR check wins: "1" for BR, otherwise "2" for a limit, otherwise "0".
                        document.BrLboType = document.Schema.Settings.ChildObjects.IsBR() ? "1" : (document.Schema.Settings.ChildObjects.IsLimit() ? "2" : "0");
                        break;
                }
            }
        }

        /// <summary>
        /// Sets how the numbering control may be edited. The control path comes from the third
        /// parameter, or defaults to "1.number". The mode comes from a settings lookup keyed by the
        /// first two parameters, or from the schema's NASTR_AUTO_NUMBER property when there are
        /// fewer than two.
        /// </summary>
        private static void AutoNumNastr(Document document, FunctionsFunctionParam[] param)
        {
            try
            {
                if (document == null) throw new Exception("document == null");
                // Keeps only the first two dot-separated segments, lowercased and with single
                // quotes removed. For example, "'Doc.Number.X'" becomes "doc.number".
                string property = (param == null || param.Length != 3 || Utils.IsStringEmpty(param[2].Value.Replace("'", "")))
                                            ? "1.number"
                                            : string.Format("{0}.{1}", param[2].Value.Split('.')[0], param[2].Value.Split('.')[1]).ToLower().Replace("'", "");
                var Mode = (param == null || param.Length < 2)
                                 ? document.Schema.Property("NASTR_AUTO_NUMBER")
                                 : DomainProxy<ObjProperty>.ExecuteCommand(new SettingsAdapter().GetValue1, CommandArgumentsBuilder.Create(param[0].Value, param[1].Value)).Value;

                // An empty mode leaves the control untouched.
                if (Utils.IsStringEmpty(Mode)) return;
                
                var control = document.ControlSchema(property);
                if (control == null) throw new Exception(string.Format("В документе не найден контрол [{0}]", property));

                int id = Convert.ToInt32(document.Link);
                // Mode 1 with a negative Link locks the control: read-only, not allowed empty and
                // not editable. Link must convert to an integer, or the catch reports the failure.
                if (Utils.IsStringsEqual(Mode, 1) && (id < 0))
                {
                    // Each attribute is removed before it is added, so the new value replaces
                    // whatever the control already carried.
                    control.Attributes.Remove("editable");
                    control.Attributes.Remove("allowempty");
                    control.Attributes.Remove("readonly");
                    control.Attributes.Add("readonly", "true");
                    control.Attributes.Add("allowempty", "false");
                    control.Attributes.Add("editable", "0");
                }
                else
                {
                    // In every other case only allowempty changes: "false" for mode 0 and "true"
                    // for any other mode, including mode 1 with a Link of zero or more.
                    control.Attributes.Remove("allowempty");
                    control.Attributes.Add("allowempty", Utils.IsStringsEqual(Mode, 0) ? "false" : "true");
                }
            }
            catch (Exception ex)
            {
                // The new exception carries the method name and the original message, and it is
                // logged before being thrown.
                string msg = string.Format("Ошибка MacrosManager.AutoNumNastr() \r\n {0}", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }



        /// <summary>
        /// Returns the DAYS_QUANTITY setting of COLUMN_EXP_ORDER_DATE_MAX when its AUTO_FILL
        /// setting equals 1, otherwise "0".
        /// </summary>
        private static string DateVdChange()
        {

            var autoFill = UsersSettings.GetObjPropValue("COLUMN_EXP_ORDER_DATE_MAX", "AUTO_FILL", 0);
            if (!Utils.IsStringsEqual(autoFill, 1)) return "0";
            return UsersSettings.GetObjPropValue("COLUMN_EXP_ORDER_DATE_MAX", "DAYS_QUANTITY", 0);
        }




        
        /// <summary>
        /// Rebuilds the order table at iDocOrder from SourceStart, keeping one row per
        /// CORR2/ACCOUNT2 pair. Does nothing when add is null or NASTR_SINGLE_ORDER equals 0. The
        /// target table is cleared before it is filled.
        /// </summary>
        public static void InitRaspExtendEdit(FormAdditionalData add)
        {
            if (add == null) return;

            if (Utils.IsStringsEqual(add.NASTR_SINGLE_ORDER, 0)) return;

            var sT = add.SourceStart;
            var firstRsp = add.Data.DocEditOutcome.Data.Tables[add.iDocOrder];
            firstRsp.Clear();

            // Sorting puts rows with the same pair next to each other, so the loop can jump
            // forward by each group's size. Example: pairs (10,A), (10,A), (20,B) give i = 0 with
            // a group of 2, then i = 2 with a group of 1, then i = 3 ends the loop, so two rows
            // come out.
            var dt = new DataView(sT) { Sort = "CORR2,ACCOUNT2" };
            for (int i = 0; i < sT.Rows.Count; )
            {
                var c2 = string.Format("{0}", dt[i]["CORR2"]);
                var a2 = string.Format("{0}", dt[i]["ACCOUNT2"]);
                // An empty value is matched with "is NULL". A non-empty value is inserted into the
                // filter expression as it is, without quotes.
                c2 = Utils.IsStringEmpty(c2) ? " is NULL" : "="+ c2;
                a2 = Utils.IsStringEmpty(a2) ? " is NULL" : "="+ a2;

                var filter = string.Format("CORR2{0} AND ACCOUNT2{1}", c2, a2);
                // The row kept is the group's first row that has any extended field filled:
                // non-empty text, a non-null stack or pay type, or a non-zero SUMMA. When no row
                // has one, the group's first row is used.
                var filterWithValues = string.Format("({0}) AND {1}",
                    "([XPAYSTATUS] is not NULL AND [XPAYSTATUS] <> '') OR " +
                    "([XPAYCINCOME] is not NULL AND [XPAYCINCOME] <> '') OR " +
                    "([XPAYCATE] is not NULL AND [XPAYCATE] <> '') OR " +
                    "([XPAYREASON] is not NULL AND [XPAYREASON] <> '') OR " +
                    "([XPAYPERIOD] is not NULL AND [XPAYPERIOD] <> '') OR " +
                    "([XPAYINCNUMB] is not NULL AND [XPAYINCNUMB] <> '') OR " +
                    "([XPAYINCDATE] is not NULL AND [XPAYINCDATE] <> '') OR " +
                    "([XPAYINCTYPE] is not NULL AND [XPAYINCTYPE] <> '') OR " +
                    "([CPAY_TYPE] is not NULL AND [CPAY_TYPE] <> '') OR " +
                    "([XPAY_STACK] is not NULL) OR " +
                    "([PAY_TYPE] is not NULL) OR " +
                    "([SUMMA] is not NULL AND [SUMMA] <> 0.00)", filter);
                dt.RowFilter = filterWithValues;
                var drvSum = dt.Count > 0 ? dt[0] : null;
                // Reapplying the plain pair filter makes dt.Count the whole group size used to
                // advance i. Clearing the filter afterwards restores the full sorted view that i
                // indexes.
                dt.RowFilter = filter;
                firstRsp.Rows.Add(drvSum != null ? drvSum.Row.ItemArray : dt[0].Row.ItemArray);
                i += dt.Count;
                dt.RowFilter = "";
            }
        }

        /// <summary>
        /// Reverses InitRaspExtendEdit. sData holds the collapsed rows and bData the full rows,
        /// both in the #sep#/| string format. When NASTR_SINGLE_ORDER equals 0, the collapsed rows
        /// are returned unchanged. Otherwise each collapsed row's twelve extended fields are copied
        /// onto every full row with the same pair, and the full table is returned. Full rows whose
        /// pair is absent from sData keep their own values.
        /// </summary>
        public static DataTable RaspExtendEdit(string sData, string bData, string NASTR_SINGLE_ORDER)
        {
            var dtSt = Utils.DataTableByStringValues(null, sData, "#sep#", "#sep#", "|");
            if (Utils.IsStringsEqual(NASTR_SINGLE_ORDER, 0)) return dtSt;

            var dtBt = Utils.DataTableByStringValues(null, bData, "#sep#", "#sep#", "|");
            var dtv = new DataView(dtBt);
            string[] fieldsExtend = { "XPAYSTATUS", "XPAYCINCOME", "XPAYCATE", "XPAYREASON", "XPAYPERIOD", "XPAYINCNUMB", "XPAYINCDATE", "XPAYINCTYPE", "CPAY_TYPE", "XPAY_STACK", "PAY_TYPE", "SUMMA" };
            for (int i = 0; i < dtSt.Rows.Count; i++)
            {
                var c2 = string.Format("{0}", dtSt.Rows[i]["CORR2"]);
                var a2 = string.Format("{0}", dtSt.Rows[i]["ACCOUNT2"]);
                c2 = Utils.IsStringEmpty(c2) ? " is NULL" : "=" + c2;
                a2 = Utils.IsStringEmpty(a2) ? " is NULL" : "=" + a2;

                var filter = string.Format("CORR2{0} AND ACCOUNT2{1}", c2, a2);
                dtv.RowFilter = filter;
                foreach (DataRowView drv in dtv)
                {
                    foreach (string field in fieldsExtend)
                    {
                        drv[field] = dtSt.Rows[i][field];
                    }
                }
            }

            return dtBt;
        }

        /// <summary>
        /// Returns "#empty#" unless the propCode setting of objCode equals 1. Otherwise it runs the
        /// form service for the object, link and mode, and returns the first column of the
        /// resulting row as text.
        /// </summary>
        public static string DocumentsFormation(string objCode, string propCode, string mode, string link)
        {
            var mgrReg = UsersSettings.GetObjPropValue(objCode, propCode, 0);
            if (!Utils.IsStringsEqual(mgrReg, 1)) return "#empty#";

            DataRow row = Utils.ServiceModule_Form(objCode, link, mode);

            return row[0].ToString();
        }

        /// <summary>
        /// Combines a document base schema with event schema
        /// </summary>
        /// <param name="document"><see cref="Document"/> instance</param>
        /// <param name="function"><see cref="FunctionsFunction"/> instance</param>
        /// <param name="baseSchema"><see cref="FormSchema"/> instance</param>
        /// <returns><see cref="FormSchema"/> instance</returns>
        public static FormSchema SchemaMerge(Document document, FunctionsFunction function, FormSchema baseSchema)
        {
            try
            {
                if (document == null) throw new Exception("не определен документ");

                if (function == null) throw new Exception("не определена функция");

                if (function.Param.Length != 3) throw new Exception("число параметров != 3");

                // Expects three parameters: a Table.Column path, a ';'-separated list of values,
                // and a ';'-separated list of schema names in matching positions. Spaces are
                // stripped from all three.
                string par0 = function.Param[0].Value.Replace(" ", "");
                string[] par1 = function.Param[1].Value.Replace(" ", "").Trim().Split(new[] { ';' });
                string[] par2 = function.Param[2].Value.Replace(" ", "").Trim().Split(new[] { ';' });

                string par0_Table = par0.Split('.')[0];
                string par0_Column = par0.Split('.')[1];

                DataTable dt = document.Data.CurrentTable(par0_Table);

                if (dt.Rows.Count == 0) throw new Exception(string.Format("Не удалось определить значение[{0}] (нет строк в таблице)", par0));

                // Only the first row is read. Each listed value equal to it adds the schema at the
                // same position. Example: values "A;B", schemas "s1;s2" and a cell of "B" add s2.
                // When several entries match, each of their schemas is added.
                string val = string.Format("{0}",dt.Rows[0][par0_Column]);
                for (int i = 0; i < par1.Length; i++)
                {
                    if (Utils.IsStringsEqual(val, par1[i]) || par1.Length == 0) FormSchema.AddSchemas(baseSchema, par2[i]);                
                }

                return baseSchema;
            }
            catch (Exception ex)
            {
                string msg = string.Format("Ошибка MacrosManager.SchemaMerge() \r\n {0}", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }



        /// <summary>
        /// Combines a document base schema with event schema
        /// </summary>
        /// <param name="document"><see cref="Document"/> instance</param>
        /// <param name="function"><see cref="FunctionsFunction"/> instance</param>
        /// <param name="baseSchema"><see cref="FormSchema"/> instance</param>
        /// <returns><see cref="FormSchema"/> instance</returns>
        public static FormSchema SchemaMergeEditAdd(Document document, FunctionsFunction function, FormSchema baseSchema)
        {
            try
            {
                if (document == null) throw new Exception("не определен документ");

                if (function == null) throw new Exception("не определена функция");

                // The first parameter names the schema to add. The second, when not empty, is a
                // Table.Column path whose first-row value is passed along with the schema;
                // otherwise an empty value is passed.
                string par0 = function.Param[0].Value.Replace(" ", "");
                string par1 = function.Param[1].Value.Replace(" ", "").Trim();

                string val = "";

                if (!Utils.IsStringEmpty(par1))
                {

                    string par1_Table = par1.Split('.')[0];
                    string par1_Column = par1.Split('.')[1];

                    DataTable dt = document.Data.CurrentTable(par1_Table);

                    if (dt.Rows.Count == 0)
                        throw new Exception(string.Format("Не удалось определить значение[{0}] (нет строк в таблице)", par1));

                    val = string.Format("{0}", dt.Rows[0][par1_Column]);
                }

                FormSchema.AddSchema(baseSchema, par0, val);

                return baseSchema;
            }
            catch (Exception ex)
            {
                string msg = string.Format("Ошибка MacrosManager.SchemaMerge() \r\n {0}", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }


        /// <summary>
        /// Returns [sid, name] for the client doc_income_init call. Both are empty when the group
        /// code is empty, and the name is empty when the default SID setting is empty.
        /// </summary>
        public static string[] DOC_INCOME_INIT(Document document, Page page)
        {
            try
            {
                // Turns _ofs_, _zfs_, _sept_ and _sepz_ back into {, }, . and , before splitting
                // on _sepm_. The seventh piece is the group code. A Mode with fewer pieces fails,
                // and the catch reports it.
                var revertMode = document.Mode.Replace("_ofs_", "{").Replace("_zfs_", "}").Replace("_sept_", ".").Replace("_sepz_", ",");
                var _GROUP_CODE = revertMode.Split(new[] { "_sepm_" }, StringSplitOptions.None)[6];
                _GROUP_CODE = Utils.IsStringEmpty(_GROUP_CODE) ? "" : _GROUP_CODE;
                var _DEFAULT_SID = Utils.IsStringEmpty(_GROUP_CODE) ? "" : document.Schema.Settings.Properties["nastr_default_doc_eks"].ToString();
                var _DEFAULT_NAME = Utils.IsStringEmpty(_DEFAULT_SID) ? "" : UsersSettings.GetObjPropValue(_DEFAULT_SID, "SNAME", 0);

                return new[] { _DEFAULT_SID, _DEFAULT_NAME };
            }
            catch (Exception ex)
            {
                string msg = string.Format("Ошибка MacrosManager.DOC_INCOME_INIT() \r\n {0}", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }
    }
}
