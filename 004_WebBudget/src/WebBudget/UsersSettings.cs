/*
 * Loads and edits per-object settings. The codeObj constructor reads access bits and loads the
 * settings rows into SourceDT through CorrectingData: the current user's rows, or those for user
 * id -1 for an administrator. It then builds FormData from a header table plus a copy of SourceDT,
 * and a FormSchema with a name box, a user picker and a name/value grid. DefineData copies
 * SourceDT and DefineSchema reads IsAdm and IsHaveSettsNastr, so that order is required. Static
 * methods read, check, save and reset single settings, save reference lists as add/delete
 * differences, and produce tree nodes for ExtJS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using Allabex.Core.Data;
using Allabex.Core.Data.Client;
using Allabex.Core.DomainObjects;
using Allabex.Core.Utils;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;


using System.IO;
using Allabex.Core.Logging;
using Allabex.Core.DomainObjects.Settings;

using Allabex.Core.DomainObjects.Adapters;

using Allabex.Webservice;
using Allabex.Webservice.Lib;
using System.Linq.Expressions;
using System.Security.Cryptography;
using ExtJSPattern;
using WebBudget;
using Allabex.Core.EOD.Models;
using Allabex.Budget.DomainObjects;

namespace WebBudget
{
    /// <summary>
    /// Класс отвечает за обработку настроек
    /// </summary>
    public class UsersSettings
    {
        /// <summary>
        /// Object code whose settings are handled; set by the constructor before DefineDocument
        /// reads it.
        /// </summary>
        public string codeObj;
        public bool IsAdm { get; set; }
        /// <summary>
        /// True when the access mask has bit 32 set; it makes the user field editable for
        /// non-administrators too.
        /// </summary>
        public bool IsHaveSettsNastr { get; private set; }
        public FormSchema Schema { get; private set; }
        public FormData Data { get; private set; }
        /// <summary>
        /// Settings rows after CorrectingData, filled by DefineStartNastrData and copied into Data
        /// by DefineData.
        /// </summary>
        public DataTable SourceDT { get; set; }

        /// <summary>
        /// Инициализация клаасса настроек
        /// </summary>
        public UsersSettings() {}
        public UsersSettings(string codeObj)
        {
            Data = new FormData();
            this.codeObj = codeObj;
            DefineDocument();
        }

        /// <summary>
        /// Определить настройки
        /// </summary>
        private void DefineDocument()
        {
            // GetAccess returns a bit mask for codeObj, and only bit 32 is used here.
            QueryResult qr = DomainProxy.ExecuteCommand(new DomainCommand<QueryResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Core.DomainObjects.Adapters.SettingsAdapter>().GetAccess)
                , new CommandArguments { Arguments = new object[] { codeObj, true } });

            // An empty result counts as no access; for example, 33 has bit 32 set and gives true,
            // while 31 gives false.
            IsHaveSettsNastr = !Utils.IsStringEmpty(qr.Result) && ((qr.Result & 32) > 0);
            // IsAdm must be set before DefineStartNastrData, which loads user id -1 for
            // administrators instead of the current UID.
            IsAdm = UserID.Current.Adm == 1;
            DefineStartNastrData();
            DefineData();
            DefineSchema();
        }

        private void DefineStartNastrData() {
            DefineStartNastrData(codeObj, null);
        } // DefineStartNastrData
        /// <summary>
        /// Сформировать данные по настройке объекта из объекта
        /// </summary>
        public void DefineStartNastrData(string codeobj, string uid) {
            string message = string.Empty;
            try {

                // An explicit uid wins; otherwise administrators get -1 and others their own UID.
                // A uid that is not a number makes Convert.ToInt32 throw, and the exception is
                // rewrapped below.
                object value = !Utils.IsStringEmpty(uid) ? uid : IsAdm ? -1 : (object)UserID.Current.UID;
                CommandArguments c = CommandArgumentsBuilder.Create(codeobj, Convert.ToInt32(value));
                DataSet ds = DomainProxy.ExecuteCommand(new DomainCommand<DataSet>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().GetObjPropValueUserDataSet), c);
                SourceDT = CorrectingData(ds);
            }
            catch (Exception ex) {
                // The new exception carries only the original message text; the original exception
                // is not attached as InnerException.
                string additionalMessage = string.Format("Ошибка DefineStartNastrData({0} :: {1})", message, ex.Message);
                throw new Exception(additionalMessage);
            }
        } // DefineStartNastrData

            /// <summary>
            /// Сформировать значения
            /// </summary>
            private void DefineData()
        {
            // Controls with field_alias 1 read columns of hdr and those with 2 read settings
            // columns, matching the table order hdr then SourceDT in the DataSet below.
            DataTable alias = new DataTable("alias");
            alias.Columns.Add("key_field");
            alias.Columns.Add("orders");
            alias.Rows.Add(new object[] { "link", "1" });
            alias.Rows.Add(new object[] { "link", "2" });
            DataTable hdr = new DataTable("hdr");
            hdr.Columns.Add("objname");
            hdr.Columns.Add("userid");
            hdr.Columns.Add("username");
            hdr.Columns.Add("isadm");
            hdr.Columns.Add("link");

            //Пользователь - если не админ, админ пусто, если админ
            //Имя пользователя - если не админ. '<Общее значение>' - если админ
            string userid = IsAdm ? "" : UserID.Current.UID.ToString();
            string username = IsAdm ? "<Общее значение>" : UserID.Current.Name;
            // isadm is stored as 1 or 0 and link as 0; GetObjectName runs a database query for the
            // display name.
            hdr.Rows.Add(new object[] { GetObjectName(codeObj), userid, username, IsAdm ? 1 : 0, 0 });

            DataSet ds = new DataSet();
            ds.Tables.Add(hdr);
            // A copy is added because a DataTable can belong to only one DataSet, and SourceDT
            // came from the adapter's DataSet.
            ds.Tables.Add(SourceDT.Copy());

            Data = new FormData {
                DocEditOutcome = new Allabex.Meta.DomainObjects.DocumentEditOutcome {Data = ds},
                AliasTable = alias,
                DocEditIdentifier = new Allabex.Meta.DomainObjects.OutcomeIdentifiers.DocumentEditIdentifier { FilterData = new Allabex.Meta.DomainObjects.OutcomeFilters.DocumentEditFilterData() }
            };
        }

        /// <summary>
        /// Сформировать схему
        /// </summary>
        private void DefineSchema()
        {
            // Keeps the nastr edit schema but discards its controls; the rows below replace them.
            Schema = FormSchema.GetDocumentEditSchema(codeObj, "nastr");
            Schema.Controls.Clear();
            // Clone copies only the column layout of the template, so each new row starts empty;
            // rows are added from ItemArray as fresh rows of dt.
            DataTable dt = FormSchema.SchemaDataTableShablon.Clone();

            //Имя объекта настройки
            DataRow dr = dt.NewRow();
            dr["obj_code"] = "control_1";
            dr["class_name"] = "x";
            // editable 0 makes the object name read-only.
            dr["editable"] = "0";
            dr["asptype"] = "WebTextBox";
            dr["field_data"] = "objname";
            dr["field_alias"] = "1";
            dr["title"] = "Имя настраиваемого объекта";
            dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop><prop name='LEFT'>200</prop><prop name='TOP'>5</prop><prop name='Height'>20</prop><prop name='Width'>485</prop><prop name='ExtendToRight'>true</prop></Ctrl><Lbl><prop name='POSITION'>absolute</prop><prop name='LEFT'>5</prop><prop name='TOP'>5</prop></Lbl></Attr>";
            dt.Rows.Add(dr.ItemArray);

            //Пользователь        
            dr = dt.NewRow();
            dr["obj_code"] = "control_2";
            dr["class_name"] = "x";
            // The user field is editable (3) only for administrators or holders of access bit 32.
            // Picking from DICTIONARY_USERS maps uid and code into userid and username of alias 1,
            // then USE_ChangeNastrList is called.
            dr["editable"] = (IsAdm || IsHaveSettsNastr) ? "3" : "0";
            dr["asptype"] = "WebTextBox";
            dr["field_data"] = "username";
            dr["field_alias"] = "1";
            dr["title"] = "Пользователь";
            dr["attributes"] = "<?xml version='1.0' encoding='windows-1251'?><Attr><Ctrl><prop name='POSITION'>absolute</prop><prop name='LEFT'>200</prop><prop name='TOP'>29</prop><prop name='Height'>20</prop><prop name='Width'>485</prop><prop name='ExtendToRight'>true</prop></Ctrl><Lbl><prop name='POSITION'>absolute</prop><prop name='LEFT'>5</prop><prop name='TOP'>29</prop></Lbl></Attr>";
            dr["control_dict_method"] =
                "<?xml version='1.0' encoding='windows-1251'?>" +
                "<Functions>" +
                "<Function Name='getDict'>" +
                    "<Param Name='DictObject' Type='string'><Value>DICTIONARY_USERS</Value></Param>" +
                    "<Param Name='DictFields' Type='string'><Value>uid,code</Value></Param>" +
                    "<Param Name='DocFields' Type='string'><Value>1.userid,1.username</Value></Param>" +
                "</Function>" +
                "<Function Name='USE_ChangeNastrList'></Function>" +
                "</Functions>";
            dt.Rows.Add(dr.ItemArray);

            //Создание грид
            dr = dt.NewRow();
            dr["obj_code"] = "grid";
            dr["class_name"] = "GRID_CLASS";
            dr["attributes"] = "<?xml version='1.0' encoding='windows-1251' ?><Attr><Ctrl><prop name='POSITION'>absolute</prop><prop name='LEFT'>5</prop><prop name='TOP'>53</prop><prop name='Width'>680</prop><prop name='Height'>390</prop><prop name='ExtendToRight'>true</prop><prop name='ExtendToBottom'>true</prop></Ctrl></Attr>";
            // The grid binds to alias 2, the settings rows; control_3 and control_4 also use alias
            // 2 for the name and value_x columns.
            dr["field_alias"] = "2";
            dt.Rows.Add(dr.ItemArray);

            //Имя настройки
            dr = dt.NewRow();
            dr["obj_code"] = "control_3";
            dr["class_name"] = "x";
            dr["field_alias"] = "2";
            dr["field_data"] = "name";
            dr["asptype"] = "gc_textbox";
            dr["editable"] = "3";
            dr["title"] = "Наименование настройки";
            dt.Rows.Add(dr.ItemArray);

            //Значение настройки
            dr = dt.NewRow();
            dr["obj_code"] = "control_4";
            dr["class_name"] = "x";
            dr["field_alias"] = "2";
            // value_x is the display text built by CorrectingData, not the raw VALUE.
            dr["field_data"] = "value_x";
            dr["asptype"] = "gc_textbox";
            dr["editable"] = "3";
            dr["title"] = "Значение настройки";
            dt.Rows.Add(dr.ItemArray);

            FormSchema.AddControls(Schema.Controls, dt);
        }

        /// <summary>
        /// Исправить данные после фильтрации
        /// </summary>
        /// <param name="ds"></param>
        public static DataTable CorrectingData(DataSet ds) {
            // Works on the first table in place and returns it. It adds display columns, fills
            // them per row by DATA_TYPE, bolds NAME where CODE is empty, and sets SHOW_X to 0
            // everywhere. Lookups such as VALUE_X find the lowercase columns added here because
            // DataTable column names are matched case-insensitively. An empty value for case or
            // mcase throws.
            DataTable dt = ds.Tables[0];
            dt.Columns.Add("value_y", typeof(string));
            dt.Columns.Add("value_x", typeof(string));
            dt.Columns.Add("lockmask_x", typeof(string));
            dt.Columns.Add("tooltips_x", typeof(string));
            dt.Columns.Add("show_x", typeof(string));

            foreach (DataRow row in dt.Rows) {
                string value = string.Format("{0}", row["VALUE"]); 
                switch (row["DATA_TYPE"].ToString().ToLower()) {
                    case "bit":
                        // For bit, "1" shows as Да and anything else as Нет.
                        row["VALUE_X"] = Utils.IsStringsEqual(value, 1) ? "Да" : "Нет";
                        break;
                    case "case":
                        /* Формат хранения 
                         * №1 - реальное значение 
                         * (№2 - маска блокировки
                         *  №3 - тултипс)
                         */
                        if (Utils.IsStringEmpty(value)) {
                            throw new Exception(string.Format("Неверно задан параметр [{0}] для настройки [{1}]", value, row["CODE"]));
                        }
                        // All line-break styles become '|': the first part is the value, the
                        // second the lock mask and the third the tooltip, and missing parts become
                        // empty.
                        string[] splitted1 = value.Replace("\r\n", "|").Replace("\r", "|").Replace("\n", "|").Split('|');
                        row["LOCKMASK_X"] = (splitted1.Length > 1) ? splitted1[1] : string.Empty;
                        row["TOOLTIPS_X"] = (splitted1.Length > 2) ? splitted1[2] : string.Empty;
                        row["VALUE_Y"] = splitted1[0];
                        // The first '#' field is the index of the chosen option:
                        // "2#Red#Green#Blue" displays Green, while VALUE_Y keeps the whole string.
                        // A non-numeric or out-of-range index throws.
                        row["VALUE_X"] = splitted1[0].Split('#')[int.Parse(splitted1[0].Split('#')[0])];

                        break;
                    case "mcase":
                        /* Формат хранения 
                         * №1 - число = сумме по битам как смещениям - выбраных текст
                         * (№2 - маска блокировки
                         *  №3 - тултипс)
                         */
                        if (Utils.IsStringEmpty(value))
                        {
                            throw new Exception(string.Format("Неверно задан параметр [{0}] для настройки [{1}]", value, row["CODE"]));
                        }
                        string[] splitted2 = value.Replace("\r\n", "|").Replace("\r", "|").Replace("\n", "|").Split('|');
                        string resultValue2 = string.Empty;
                        string[] words = splitted2[0].Split('#');
                        // The first field is a bit mask; option i (counting from 1) is chosen when
                        // bit i-1 is set, and an empty mask chooses none.
                        int fulllistkind = Utils.IsStringEmpty(words[0]) ? 0 : int.Parse(words[0]);
                        for (int i = 1; i < words.Length; i++) {
                            // For "5#A#B#C", 5 is binary 101, so A (bit 0) and C (bit 2) are
                            // chosen and resultValue2 becomes "A; C; ".
                            if ((((1 << i - 1) & fulllistkind)) > 0) {
                                resultValue2 += string.Format("{0}; ", words[i]);
                            }
                        }
                        row["LOCKMASK_X"] = (splitted2.Length > 1) ? splitted2[1] : string.Empty;
                        row["TOOLTIPS_X"] = (splitted2.Length > 2) ? splitted2[2] : string.Empty;
                        row["VALUE_Y"] = splitted2[0];
                        // Only the last character, a space, is cut, so "A; C; " displays as "A;
                        // C;"; no chosen option gives an empty string.
                        row["VALUE_X"] = (resultValue2.Length == 0) ? "" : resultValue2.Substring(0, resultValue2.Length - 1);
                        break;
                    default:
                        row["VALUE_X"] = value;
                        break;
                } // switch
            } // foreach

            foreach (DataRow dataRow in dt.Rows) {
                // Rows with an empty CODE get their NAME wrapped in HTML bold tags.
                if (Utils.IsStringEmpty(dataRow["CODE"])) {
                    dataRow["NAME"] = string.Format("<B>{0}</B>", dataRow["NAME"]);
                }
            }
            foreach (DataRow dataRow in dt.Rows) {
                dataRow["SHOW_X"] = 0;
            }
            return dt;
        }

        /// <summary>
        /// Получить имя объекта
        /// </summary>
        /// <returns></returns>
        public static string GetObjectName(string code) {
            return Allabex.Core.Data.Client.DataProvider.ExecuteScalarFunction(new CommandArguments(), null, string.Format("dbo.obj_name({0})", StringHelper.ToDBAwareString(code))).ToString();
        }

        /// <summary>
        /// Получить значение ссвойства настройки
        /// </summary>
        /// <param name="codeObj"></param>
        /// <param name="nastr"></param>
        /// <param name="uid"></param>
        public static string GetSettingPropValue(string codeObj, string nastr, string uid) {
            // An empty uid becomes -1, the id used for administrators' shared settings in this
            // class; a non-numeric uid makes int.Parse throw.
            object userid = !Utils.IsStringEmpty(uid) ? int.Parse(uid) : (int)-1;
            CommandArguments c = CommandArgumentsBuilder.Create(codeObj, userid, nastr);
            DataSet ds = DomainProxy.ExecuteCommand(new DomainCommand<DataSet>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().GetObjPropValueUserDataSet), c);
            // Returns VALUE of the first row and an empty string when no table comes back; a table
            // with no rows throws on Rows[0].
            return (ds.Tables.Count > 0) ? ds.Tables[0].Rows[0]["VALUE"].ToString() : string.Empty;
        }

        /// <summary>
        /// Узлы дерева настроек объекта для дерева ExtJS: дочерние узлы узла node (пусто - корень).
        /// id узла - "код,код объекта": по нему страница узнаёт объект раскрываемого узла.
        /// </summary>
        public static string GetJSONObjNastrTree(string codeObj, string node) {
            // Both inputs go in as SQL parameters, with null turned into an empty string.
            System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("exec web_get_obj_nastr_tree @cObjCode, @cNode");
            command.Parameters.AddWithValue("@cObjCode", codeObj ?? "");
            command.Parameters.AddWithValue("@cNode", node ?? "");
            DataTable dt = SqlCommon.ExecuteDataSet(command).Tables[0];
            List<object> nodes = new List<object>();
            foreach (DataRow row in dt.Rows) {
                // A node is a leaf unless its childrens column equals 1; leaves get the document
                // icon and other nodes the folder icon.
                bool leaf = !Utils.IsStringsEqual(row["childrens"], 1);
                nodes.Add(new { id = string.Format("{0},{1}", row["code"], row["obj_code"]), text = row["name"].ToString(), leaf = leaf,
                    iconCls = leaf ? "nav_ic_document" : "nav_ic_folder" });
            }
            // Serialized with Newtonsoft.Json into an array of objects with id, text, leaf and
            // iconCls.
            return Newtonsoft.Json.JsonConvert.SerializeObject(nodes);
        } // GetJSONObjNastrTree

        public static string GetObjPropValue(string codeObj, string prop, int uid) {
            // Passes disableLicensing as true.
            return GetObjPropValue(codeObj, prop, uid, true);
        } // GetObjPropValue

        public static string GetObjPropValue(string codeObj, string prop, int uid, bool disableLicensing) {
            CommandArguments arguments = CommandArgumentsBuilder.Create(codeObj, prop, uid);
            if (disableLicensing) {
                arguments.DisableLicensing();
            }
            // GetValue1 returns an ObjProperty, and only its Value string is returned.
            ObjProperty value = DomainProxy.ExecuteCommand(new DomainCommand<ObjProperty>(DomainObjectAdapterProvider.GetProvider<Allabex.Core.DomainObjects.Adapters.SettingsAdapter>().GetValue1), arguments);
            return value.Value;
        } // GetObjPropValue

        /// <summary>
        ///  Установить выбранное значениев в БД
        /// </summary>
        /// <param name="codeObj"></param>
        /// <param name="prop"></param>
        /// <param name="value"></param>
        /// <param name="uid"></param>
        public static void SetValue(string codeObj, string prop, string value, int uid)
        {
            CommandArguments args = CommandArgumentsBuilder.Create(codeObj, prop, value, uid);
            DomainProxy.ExecuteCommand(new DomainCommand<Allabex.Core.DomainObjects.SaveResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Core.DomainObjects.Adapters.SettingsAdapter>().SetValue), args);
        }

        /// <summary>
        /// Установить значение по умолчанию
        /// </summary>
        /// <param name="codeObj"></param>
        /// <param name="nastr"></param>
        /// <param name="uid"></param>
        public static string SetDefaultSettings(string codeObj, string nastr, string uid) {
            object userid = !Utils.IsStringEmpty(uid) ? int.Parse(uid) : (int)-1;
            CommandArguments c = CommandArgumentsBuilder.Create(codeObj, nastr, userid);
            // Resets the property through ResetProperty and then reads it back, so the caller gets
            // the value now in effect for that user id (-1 when uid is empty).
            DomainProxy.ExecuteCommand(new DomainCommand<SaveResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().ResetProperty), c);
            return GetSettingPropValue(codeObj, nastr, uid);
        }

        /// <summary>
        /// Сохранить одиночные настройки
        /// </summary>
        /// <param name="codeObj"></param>
        /// <param name="nastr"></param>
        /// <param name="uid"></param>
        /// <param name="v"></param>
        /// <param name="check"></param>
        /// <returns></returns>
        public static string[] SaveSettingsSingle(string codeObj, string nastr, string uid, string v, string check)
        {
            // Turns the literal text \r\n (backslash, r, backslash, n) from the client into real
            // line breaks, which case and mcase values use to separate value, lock mask and
            // tooltip.
            v = Utils.IsStringEmpty(v) ? v : v.Replace("\\r\\n", "\r\n");
            object userid = !Utils.IsStringEmpty(uid) ? int.Parse(uid) : (int)-1;

            // When check is 1, CheckSetting runs first; a result code of 3 returns {code, message}
            // at once without saving, and any other code goes on to save.
            if (Utils.IsStringsEqual(check, 1))
            {
                CommandArguments ca = CommandArgumentsBuilder.Create(codeObj, nastr, v, userid);
                SaveResult sr = DomainProxy.ExecuteCommand(new DomainCommand<SaveResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().CheckSetting), ca);                
                int code = sr.Code;
                string message = sr.Message;
                if (code == 3) {
                    return new string[] { code.ToString(), message };
                }
            }
            CommandArguments c = CommandArgumentsBuilder.Create(codeObj, userid, new ObjProperty[] { new ObjProperty { Code = nastr, Value = v } });
            SaveResult saveResult = DomainProxy.ExecuteCommand(new DomainCommand<SaveResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().SaveProperties), c);
            // Returns {code, message, stored value}. The value is re-read through GetObjPropValue
            // with licensing disabled, and userid always holds an int here: the parsed uid or -1.
            return new string[] { saveResult.Code.ToString(), saveResult.Message, GetObjPropValue(codeObj, nastr, (int)userid) };
        }

        /// <summary>
        /// Сохранить ссылки на справочники в буфере
        /// </summary>
        /// <param name="objCode"></param>
        /// <param name="propCode"></param>
        /// <param name="uid"></param>
        /// <param name="oldValues"></param>
        /// <param name="newValues"></param>
        /// <param name="cDict"></param>
        /// <returns></returns>
        public static string[] SaveRefers(string objCode, string propCode, string uid, string[] oldValues, string[] newValues, string cDict) {
            // del holds non-empty old values missing from the new list, and add holds non-empty
            // new values missing from the old one. For old {a,b} and new {b,c}, del is {a} and add
            // is {c}; the unchanged b is not sent.
            List<string> del = oldValues.Where(val => !Utils.IsStringEmpty(val) && Array.IndexOf(newValues, val) < 0).ToList();
            List<string> add = newValues.Where(val => !Utils.IsStringEmpty(val) && Array.IndexOf(oldValues, val) < 0).ToList();
            object userid = !Utils.IsStringEmpty(uid) ? int.Parse(uid) : (int)-1;
            CommandArguments c = CommandArgumentsBuilder.Create(add, del, objCode, propCode, cDict, userid);
            SaveResult saveResult = DomainProxy.ExecuteCommand(new DomainCommand<SaveResult>(DomainObjectAdapterProvider.GetProvider<Allabex.Meta.DomainObjects.Adapters.ObjSettingsAdapter>().SaveRefer), c);
            // The first two items are always "1" and empty; only the adapter message is passed
            // through.
            return new string[] { "1", "", saveResult.Message };
        }

        /// <summary>
        /// Вернуть данные в JSON формате
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static string GetJSONData(DataTable dt, DataRow row)
        {
            // Builds one tree node, recursing through rows whose LINK_SELF equals this row's LINK;
            // a row with an empty LINK collects the rows whose LINK_SELF is null. For LINK 10,
            // rows with LINK_SELF=10 become children. The icon class is nav_ic_ plus IMAGE_N,
            // lowercased.
            string iconCls = string.Format("nav_ic_{0}", row["IMAGE_N"]).ToLower();
            string filter = Utils.IsStringEmpty(row["LINK"]) ? string.Format("[LINK_SELF] is Null") : string.Format("[LINK_SELF]={0}", row["LINK"]);
            DataRow[] trs = dt.Select(filter);
            if (trs.Length == 0)
            {
                string leaf = Utils.IsStringsEqual(row["NODE_TYPE"], "NODE_FOLD") ? "0" : "1";
                // A node without children is collapsed and is a leaf unless NODE_TYPE is
                // NODE_FOLD. The id joins LINK and CODE, and the single quotes and bare x_ntype
                // key make this a JavaScript object literal rather than strict JSON.
                return string.Format("{{'id':'{0},{1}','text':'{2}','leaf':{3},'iconCls':'{4}','expanded':false,'x_code':'{5}',x_ntype:'{6}'}}",
                    row["LINK"], row["CODE"], row["NAME"], leaf, iconCls,row["CODE"],row["NODE_TYPE"]);
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < trs.Length; i++)
            {
                builder.Append(GetJSONData(dt , trs[i]) + (i == trs.Length - 1 ? "" : ","));
            }
            // A node with children is always expanded and non-leaf, with its children joined by
            // commas inside children.
            return string.Format("{{'id':'{0},{1}','text':'{2}','leaf':0,'iconCls':'{3}','expanded':true,'x_code':'{4}',x_ntype:'{5}','children':[{6}]}}",
                    row["LINK"], row["CODE"], row["NAME"], iconCls, row["CODE"], row["NODE_TYPE"], builder);
        }

        /// <summary>
        /// Не найдены настройки
        /// </summary>
        /// <returns></returns>
        public static string NonExistSettings() {
            // Single placeholder node shown when no settings exist, in the same quoted form as
            // GetJSONData.
            return
                "{'id':'otx','text':'Настройки не найдены'," +
                "'leaf':1,'iconCls':'nav_ic_info','expanded':true,'x_code':'x'" +
                "}";
        }
    }
}
