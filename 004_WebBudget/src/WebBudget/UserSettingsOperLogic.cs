/*
 * Edits, per web session, a rule tree (an "automat") bound to one document code and stored in SQL
 * Server object tables, and renders it into a web tree, a drop-down list and a grid. GetOperData
 * has to run first: it derives automatName and automatFieldName from the property code, resolves
 * the automat and document ids, and caches the rule rows, dictionary rows and variable list in
 * automatDS, operationDS and conditionDS. The lookup methods then read only those cached DataSets,
 * while the insert, update and delete methods write batched SQL against OBJECT_VAR,
 * OBJECT_VAR_VALUES, Object_Var_Records and T_OBJ_VAR using the cached ids. ExportOperations turns
 * stored-procedure result sets into a temp-table SQL script, and ImportAutomat feeds such a script
 * back to the server together with an import procedure call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;
using System.Web.UI.WebControls;

namespace WebBudget
{

    /// <summary>
    /// Класс для хранения данных сессии настройки системы автоматика
    /// </summary>
    [Serializable]
    public class UserSettingsOperLogic : UserSettingsCommon
    {
        /// <summary>
        /// Name of the key column in operationDS, read from the dictionary's CLOSE_CODE value in
        /// GetOperData; it is used both as a DataTable filter column and as the column whose value
        /// GetOperConditionValue returns as the true value.
        /// </summary>
        private string closeField;
        /// <summary>
        /// Result of p_get_automat_objects. Table 0 holds operations (LINK, OPER, ORDERS), table 1
        /// holds tree elements (LINK, LINK_SELF, LINK_STATE, CODE), table 2 holds properties
        /// (LINK_UP, prop_code, prop_value) and table 3 holds checked records (LINK_UP, RECORD).
        /// </summary>
        private DataSet automatDS;
        /// <summary>
        /// Rows of the automat's dictionary, looked up by closeField so that operation codes can be
        /// shown with their text from the messageField column.
        /// </summary>
        private DataSet operationDS;
        /// <summary>
        /// Variables that can serve as a condition's left operand (NAME, LINK); GetConditionParams
        /// finds a condition's variable here by the condition's LINK_STATE.
        /// </summary>
        private DataSet conditionDS;
        /// <summary>
        /// Column name taken from the dictionary's MSG_SEL_ONE text: the text is split on '(', ')'
        /// and ',', and the second piece is kept, so "f(A,B)" gives "A".
        /// </summary>
        private string messageField = "";
        /// <summary>
        /// "AUTOMAT_" plus the tag chosen in DefineAutomatVars; it selects the automat in every
        /// query, export, import and generation call.
        /// </summary>
        private string automatName = "";
        /// <summary>
        /// Document code passed to GetOperData; the save, export-all, import and generation calls
        /// send it as a parameter.
        /// </summary>
        private string documentCode = "";
        /// <summary>
        /// "AUTO_FIELD_" plus the same tag; it names the object whose variables are loaded into
        /// conditionDS.
        /// </summary>
        private string automatFieldName = "";
        /// <summary>
        /// Object id of the automat, kept as text and written directly into the OperInsert SQL.
        /// </summary>
        private string autoId = "";
        /// <summary>
        /// Object id of the document; OperInsert links each new operation to it through T_OBJ_VAR.
        /// </summary>
        private string docId = "";
        /// <summary>
        /// Dictionary code of the automat; it chooses which list query fills operationDS and which
        /// dictionary supplies MSG_SEL_ONE and CLOSE_CODE.
        /// </summary>
        private string autoDict = "";
        /// <summary>
        /// Display names of the automat and of the document, joined into the tree caption and the
        /// print header.
        /// </summary>
        private string captionStr1 = "";
        private string captionStr2 = "";

        /// <summary>
        /// Экранирует апострофы в строковом значении
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            // Doubles every apostrophe so that the value can sit inside a single-quoted SQL
            // literal or DataTable filter, for example "O'K" becomes "O''K"; null is returned
            // unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Создает команду, значения которой передаются параметрами @p0, @p1, ...
        /// </summary>
        private static SqlCommand NewCommand(string sql, params object[] values)
        {
            // Parameter names follow the array index, so the SQL text must use @p0 for values[0],
            // @p1 for values[1] and so on; one parameter may be referenced many times in the text.
            SqlCommand command = new SqlCommand(sql);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        /// <summary>
        /// Является ли текущий пользователь системным администратором
        /// </summary>
        public bool IsSysAdmin()
        {
            // The procedure returns one row per user; the row whose NAME equals the current user's
            // name decides the result through its ADM_SYS value.
            string strSQL = "g_admin_users_groups @nFlagCode=1";
            try
            {
                DataSet dsPower = SqlCommon.ExecuteDataSet(strSQL);
                DataRow[] drs = dsPower.Tables[0].Select(string.Format("NAME='{0}'", EscapeQuotes(UserID.Current.Name)));
                // If no row matches, drs[0] throws, and so does a non-numeric ADM_SYS; both cases
                // are logged by the catch below and give false.
                return int.Parse(drs[0]["ADM_SYS"].ToString()) > 0;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка определения прав пользователя как системного администратора [{0}]", strSQL), ex);
            }
            return false;
        }

        /// <summary>
        /// Получить текстовое представление условия
        /// </summary>
        /// <param name="dr">Строка содержит данные условия</param>
        /// <returns>Возвращает массив с текстовым представлением условия: [0]- левый операнд; [1]- оператор; [2]- правый операнд</returns>
        private string[] GetConditionParams(DataRow dr)
        {
            // Slot [3] carries extra data for the node tag: the operand's source type, then
            // "@list@". With type T and list "a,b,c" it becomes "T@a,b,c@".
            string[] condition = new string[4];
            // The left operand is the variable whose LINK equals the condition's LINK_STATE; when
            // none is found drf[0] throws, and SetTreeLeafParams logs the failure and rethrows it.
            DataRow[] drf = conditionDS.Tables[0].Select(string.Format("LINK={0}", dr["LINK_STATE"]));
            condition[0] = drf[0]["NAME"].ToString();
            // The operator is a property of the condition row itself, while the source type and
            // value list below are properties of the variable, found by LINK_STATE.
            drf = automatDS.Tables[2].Select(string.Format("LINK_UP={0} and prop_code='AUTO_EXPR_OPERATOR'", dr["LINK"]));
            string expOperator = drf[0]["prop_value"].ToString();
            string cond = string.Format("LINK_UP={0}", dr["LINK_STATE"]);
            drf = automatDS.Tables[2].Select(string.Format("{0} AND prop_code='AUTO_FIELD_SOURCE_TYPE'", cond));
            string valueType = drf[0]["prop_value"].ToString();
            condition[3] = valueType;
            drf = automatDS.Tables[2].Select(string.Format("{0} AND prop_code='AUTO_FIELD_SOURCE'", cond));
            string strValList = "";
            // The value list is optional, so a missing AUTO_FIELD_SOURCE row leaves it empty
            // instead of throwing.
            if (drf.Length > 0)
            {
                strValList = drf[0]["prop_value"].ToString();
            }
            condition[3] += string.Format("@{0}@", strValList);
            // Null tests have no right operand: they get a fixed operator text, an empty slot [2],
            // and an early return before AUTO_EXPR_VALUE is read.
            if (expOperator != "IS NULL" && expOperator != "IS NOT NULL")
            {
                condition[1] = expOperator;
            }
            else
            {
                if (expOperator == "IS NULL")
                {
                    condition[1] = " = Пусто";
                }
                if (expOperator == "IS NOT NULL")
                {
                    condition[1] = " = Не пусто";
                }
                condition[2] = "";
                return condition;
            }
            cond = string.Format("LINK_UP={0}", dr["LINK"]);
            drf = automatDS.Tables[2].Select(string.Format("{0} and prop_code='AUTO_EXPR_VALUE'", cond));
            string expValue = drf[0]["prop_value"].ToString();
            // For the "Список значений" source type the stored value is a 1-based position in the
            // comma-separated list, so with list "a,b,c" and value "2" the text is "b"; any other
            // type shows the stored value as it is.
            if (valueType != "Список значений")
            {
                condition[2] += expValue;
            }
            else
            {
                //Получаем список значений
                string[] vals = strValList.Split(",".ToCharArray());
                condition[2] = vals[int.Parse(expValue) - 1];
            }
            return condition;
        }

        /// <summary>
        /// Установить параметры для элемента дерева (узла или условия)
        /// </summary>
        /// <param name="treeLeaf">Элемент дерева</param>
        /// <param name="dr">Строка таблицы содержит данные элемента</param>
        private void SetTreeLeafParams(Node treeLeaf, DataRow dr)
        {
            // The tag starts as the element's LINK. Operators append "@CODE@0@", so an AND node
            // with LINK 5 gets "5@AUTO_OPERATOR_AND@0@"; conditions append "@type@list@". A code
            // matching no case leaves both tag and text unchanged.
            string code = dr["CODE"].ToString();
            switch (code)
            {
                case "AUTO_OPERATOR_AND":
                    treeLeaf.Tag = string.Format("{0}@{1}@0@", treeLeaf.Tag, code);
                    treeLeaf.Text = string.Format("<IMG src='images/skin/Function.ico'></IMG>И");
                    break;
                case "AUTO_OPERATOR_OR":
                    treeLeaf.Tag = string.Format("{0}@{1}@0@", treeLeaf.Tag, code);
                    treeLeaf.Text = string.Format("<IMG src='images/skin/Function.ico'></IMG>ИЛИ");
                    break;
                case "AUTO_OPERATOR_NOT":
                    treeLeaf.Tag = string.Format("{0}@{1}@0@", treeLeaf.Tag, code);
                    treeLeaf.Text = string.Format("<IMG src='images/skin/Function.ico'></IMG>НЕ");
                    break;
                case "AUTO_EXPR":
                    try
                    {
                        string[] cond = GetConditionParams(dr);
                        treeLeaf.Text = string.Format("<IMG src='images/skin/Script.ico'></IMG>{0} {1} {2}", cond[0], cond[1], cond[2]);
                        // cond[3] already ends with '@', so the tag takes the form
                        // "link@type@list@", the same shape as the operator tags.
                        treeLeaf.Tag += string.Format("@{0}", cond[3]);
                    }
                    catch (Exception exp)
                    {
                        Logger.Error("Общая ошибка получения данных условия", exp);
                        throw;
                    }
                    break;
            }
        }

        /// <summary>
        /// Вставить элемент в дерево
        /// </summary>
        /// <param name="treeNode">Узел дерева</param>
        /// <param name="DT">Таблица содержит все данные для построения дерева</param>
        /// <param name="link">Код родительского элемента дерева</param>
        private void AddSubTree(Node treeNode, DataTable DT, string link)
        {
            // A null node or table is logged and skipped so that the recursion below stops
            // quietly.
            if (treeNode == null || DT == null)
            {
                Logger.Error(string.Format("Невозможно добавить поддерево к заданному листу treeNode={0}, DT={1}", treeNode, DT));
                return;
            }
            // Children are the rows whose LINK_SELF equals the parent's link; link is inserted
            // unquoted, so it has to be a numeric literal for the filter.
            DataRow[] drs = DT.Select(string.Format("LINK_SELF={0}", link));
            foreach (DataRow dr in drs)
            {
                Node treeLeaf = new Node();
                treeLeaf.Tag = dr["LINK"].ToString();
                SetTreeLeafParams(treeLeaf, dr);
                treeNode.Nodes.Add(treeLeaf);
                // Depth-first recursion: each child is attached first, and then its own children
                // are looked up with the child's LINK as the new parent link.
                AddSubTree(treeLeaf, DT, dr["LINK"].ToString());
            }
        }

        /// <summary>
        /// Определить переменные для автомата
        /// </summary>
        private bool DefineAutomatVars(string propCode)
        {
            // The checks run in a fixed order and the last match wins, so "X_DOC_OPERATION" gives
            // DOC rather than OPER, and "A_SAVE_USER" gives USER.
            string tag = "";
            if (propCode.IndexOf("OPERATION") >= 0) tag = "OPER";
            if (propCode.IndexOf("SPLIT") >= 0) tag = "SPLIT";
            if (propCode.IndexOf("DOC") >= 0) tag = "DOC";
            if (propCode.IndexOf("ANALITIC") >= 0) tag = "ANALITIC";
            if (propCode.IndexOf("NKBK") >= 0) tag = "NKBK";
            if (propCode.IndexOf("SAVE") >= 0) tag = "SAVE";
            if (propCode.IndexOf("USER") >= 0) tag = "USER";
            if (propCode.IndexOf("CONTROL") >= 0) tag = "CONTROL";
            // The names are assigned even when no keyword matched; the false return is what tells
            // the caller to stop.
            automatName = string.Format("AUTOMAT_{0}", tag);
            automatFieldName = string.Format("AUTO_FIELD_{0}", tag);
            return tag != "";
        }

        /// <summary>
        /// Получить данные для операции
        /// </summary>
        /// <param name="webTree">Дерево</param>
        /// <param name="varList">Список для заполнения переменных</param>
        /// <param name="docCode">Код операции</param>
        public string[] GetOperData(UltraWebTree webTree, DropDownList varList, string docCode, string propCode)
        {
            // Returns null on failure, an array of three nulls when the automat does not exist,
            // and otherwise [caption, dictionary code, "MSG_SEL_ONE@closeField"]. Items are
            // appended to the list and nodes to the tree, neither of which is cleared here.
            Logger.Info(string.Format("Получение данных для операции {1} настройки {0}", docCode, propCode));
            if (!DefineAutomatVars(propCode))
            {
                Logger.Error("Ошибка определения переменных автомата");
                return null;
            }
            documentCode = docCode;
            //Определяем наличие автомата операции
            string strSql = string.Format("SELECT COUNT(*) AS CNT FROM dbo.OBJ_CLASS_ID_M('AUTOMAT_CLASS') WHERE CODE='{0}'", automatName);
            try
            {
                DataSet dsAutomat = SqlCommon.ExecuteDataSet(strSql);
                int K = int.Parse(dsAutomat.Tables[0].Rows[0]["CNT"].ToString());
                string[] ret = new string[3];
                if (K == 0)
                {
                    return ret; //Автомата еще не существует - работать с ним не имеет смысла
                }
                // One batch yields four result sets: automat id, document id, automat dictionary
                // and a user/group listing. Only the first three are read; @p0 is the document
                // code.
                strSql = string.Format("select dbo.obj_id('{0}') as Id "
                                     + "select dbo.obj_id(@p0) as Id "
                                     + "select dbo.get_val('{0}','AUTOMAT_DICTIONARY',null) as NAME "
                                     + "execute g_admin_users_groups 6,null", automatName);
                dsAutomat = SqlCommon.ExecuteDataSet(NewCommand(strSql, docCode));
                autoId = dsAutomat.Tables[0].Rows[0]["Id"].ToString();
                docId = dsAutomat.Tables[1].Rows[0]["Id"].ToString();
                autoDict = dsAutomat.Tables[2].Rows[0]["NAME"].ToString();
                // The ids are inserted as text from the previous query, so the names are fetched
                // only after both ids have been resolved.
                strSql = string.Format("SELECT dbo.OBJ_NAME({0})as NAME "
                                     + " SELECT dbo.OBJ_NAME({1}) as NAME", autoId, docId);
                dsAutomat = SqlCommon.ExecuteDataSet(strSql);
                captionStr1 = dsAutomat.Tables[0].Rows[0]["NAME"].ToString();
                captionStr2 = dsAutomat.Tables[1].Rows[0]["NAME"].ToString();
                ret[0] = string.Format("{0} для {1}", captionStr1, captionStr2);
                ret[1] = autoDict;
                //Строим таблицу операций
                strSql = string.Format("execute p_get_automat_objects '{0}',@p0", automatName);
                // Loads every rule table of this automat for the document; all later tree-building
                // and lookup methods read from this cached DataSet.
                automatDS = SqlCommon.ExecuteDataSet(NewCommand(strSql, docCode));
                strSql = string.Format("execute get_val_1 '{0}', 'MSG_SEL_ONE',null "
                                     + " execute get_val_1 '{0}', 'CLOSE_CODE',null", autoDict);
                dsAutomat = SqlCommon.ExecuteDataSet(strSql);
                string msgSelOne = dsAutomat.Tables[0].Rows[0][0].ToString();
                closeField = dsAutomat.Tables[1].Rows[0][0].ToString();
                ret[2] = string.Format("{0}@{1}", msgSelOne, closeField);
                // A MSG_SEL_ONE text without '(' or ',' splits into a single piece, so arVal[1]
                // throws and the whole load ends in the catch with a null result.
                string[] arVal = msgSelOne.Split("(),".ToCharArray());
                messageField = arVal[1];
                // The rules dictionary has its own selection procedure; every other dictionary is
                // read through the generic LIST procedure by its code.
                if (autoDict.Equals("DICTIONARY_RULES"))
                {
                    strSql = "exec SELECT_DICT_RULES ''";
                }
                else
                {
                    strSql = string.Format("exec dbo.LIST @cObjCode='{0}'", autoDict);
                }
                operationDS = SqlCommon.ExecuteDataSet(strSql);
                //Заполняем список переменных
                strSql = string.Format("SELECT DISTINCT CONVERT(VARCHAR(70),NAME) AS NAME, OV.LINK "
                                     + " FROM OBJECT_VAR OV, T_Obj_Var TOV "
                                     + " WHERE OV.OBJECT=dbo.OBJ_ID('{0}') "
                                     + " AND TOV.OBJECT=dbo.OBJ_ID(@p0) AND OV.LINK=TOV.OBJECT_VAR "
                                     + " ORDER BY NAME", automatFieldName);
                conditionDS = SqlCommon.ExecuteDataSet(NewCommand(strSql, docCode));
                foreach (DataRow dr in conditionDS.Tables[0].Rows)
                {
                    // The item text is the variable name and the item value is its LINK, which
                    // later becomes a condition's LINK_STATE.
                    varList.Items.Add(dr["NAME"].ToString());
                    varList.Items[varList.Items.Count - 1].Value = dr["LINK"].ToString();
                }
                //Загружаем дерево
                DataRow[] drs = automatDS.Tables[0].Select("", "ORDERS ASC");
                foreach (DataRow dr1 in drs)
                {
                    Node treeNode = new Node();
                    string link = dr1["LINK"].ToString();
                    treeNode.Tag = link;
                    string op = dr1["OPER"].ToString();
                    // The operation's OPER value is matched against the dictionary's key column.
                    // If the code is missing, drf[0] throws and the method returns null, but the
                    // nodes added before that point stay in the tree.
                    DataRow[] drf = operationDS.Tables[0].Select(string.Format("{0}={1}", closeField, op));
                    treeNode.Text = string.Format("<IMG src='images/skin/Operation.ico'></IMG>{0} - {1} {2}", dr1["ORDERS"], op, drf[0][messageField]);
                    // The tag becomes "link@OPERATION@@", keeping the same field layout as
                    // operator and condition tags.
                    treeNode.Tag = string.Format("{0}@OPERATION@@", treeNode.Tag);
                    webTree.Nodes.Add(treeNode);
                    AddSubTree(treeNode, automatDS.Tables[1], link);
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка построения дерева операций [{0}]", strSql), ex);
            }
            return null;
        }

        /// <summary>
        /// Получить тип операнда условия
        /// </summary>
        /// <param name="elemLink">Код условия</param>
        /// <returns>Возвращает список вариантов источников операнда через @</returns>
        public string GetOperElementType(string elemLink)
        {
            // elemLink is the condition's variable link, whose properties hold the source type and
            // value list.
            string cond = string.Format("link_up='{0}' AND (prop_code='AUTO_FIELD_SOURCE_TYPE' OR prop_code='AUTO_FIELD_SOURCE')", elemLink);
            try
            {
                // Sorting prop_code in descending order puts AUTO_FIELD_SOURCE_TYPE before
                // AUTO_FIELD_SOURCE, because the longer code with the same prefix sorts after the
                // shorter one in ascending order. The result is "type@list", or "type@" when no
                // list exists; with no rows at all, drField[0] throws and the error marker is
                // returned.
                DataRow[] drField = automatDS.Tables[2].Select(cond, "prop_code DESC");
                string ret = string.Format("{0}@", drField[0]["prop_value"]);
                if (drField.Length > 1)
                {
                    ret += drField[1]["prop_value"].ToString();
                }
                else
                {
                    ret = ret ?? "";
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка получения типа элемента[{0}]", cond), ex);
            }
            return "$GET_CONDTYPE_ERROR$";
        }

        /// <summary>
        /// Получить значение операнда в форме отображаемое/истинное
        /// </summary>
        /// <param name="closeData">Значение ключевого поля</param>
        public string[] GetOperConditionValue(string closeData)
        {
            // closeData is inserted unquoted, so it has to be a literal that suits the key
            // column's type, for example a number.
            string cond = string.Format("{0}={1}", closeField, closeData);
            try
            {
                DataRow[] drsOper = operationDS.Tables[0].Select(cond);
                string[] ret = new string[2];
                // Returns [key value, display text]. On failure the array has a single marker
                // element, so callers should check the length or the marker before reading [1].
                ret[0] = drsOper[0][closeField].ToString().Trim();
                ret[1] = drsOper[0][messageField].ToString().Trim();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка получения отображаемого значения условия [{0}]", cond), ex);
            }
            return new string[] { "$GET_CONDVALUE_ERROR$" };
        }

        /// <summary>
        /// Получить список выбранных элементов (которые подчинены заданному)
        /// </summary>
        /// <param name="link">Код родительского элемента</param>
        public string[] GetSubOperationCheckedCodes(string link)
        {
            string cond = string.Format("LINK_UP='{0}'", link);
            try
            {
                // Reads the cached checked records, so it reflects the database as of the last
                // GetOperData call; no match gives an empty array, and an error gives a
                // one-element marker array.
                DataRow[] drs = automatDS.Tables[3].Select(cond);
                string[] ret = new string[drs.Length];
                for (int i = 0; i < drs.Length; i++)
                {
                    ret[i] = drs[i]["RECORD"].ToString();
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка получения списка выбранных элементов [{0}]", cond), ex);
            }
            return new string[] { "$GET_OPERCHCODES_ERROR$" };
        }

        /// <summary>
        /// Сохраняет значение свойства автомата для документа
        /// </summary>
        /// <param name="propCode">Код свойства</param>
        /// <param name="automatValue">Код значения словаря</param>
        /// <returns>Возвращает True в случае успеха операции, False - в случае неудачи</returns>
        public bool SaveAutomatValue(string propCode, string automatValue)
        {
            string strSQL = "g_adm_change_property @p0,@p1,@p2, NULL";
            try
            {
                // documentCode is set only by GetOperData, so that method has to run first for the
                // property to be saved on the intended document.
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, documentCode, propCode, automatValue));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка сохранения значения автомата значение=[{0}]", automatValue), ex);
            }
            return false;
        }

        /// <summary>
        /// Вставляет новую операцию в дерево
        /// </summary>
        /// <param name="opOrder">Порядок выполнения новой операции</param>
        /// <param name="opCode">Код новой операции</param>
        /// <returns>При успешной операции возвращает код новой операции, иначе - сообщение об ошибке</returns>
        public string OperInsert(string opOrder, string opCode)
        {
            // autoId comes from GetOperData. The insert is run through ExecuteDataSet because the
            // new row's LINK is read from the first returned result set.
            string strSQL = string.Format("INSERT OBJECT_VAR (OBJECT,ORDERS,CODE) VALUES ({0},@p0,'')", autoId);
            try
            {
                DataSet ds = SqlCommon.ExecuteDataSet(NewCommand(strSQL, opOrder));
                string opLink = ds.Tables[0].Rows[0]["LINK"].ToString();
                // Both statements run in one batch: the first records the chosen dictionary code
                // (@p0) for the new operation, and the second binds the operation to the document.
                strSQL = string.Format("INSERT Object_Var_Records (LINK_UP, RECORD) VALUES ({0}, @p0)", opLink);
                strSQL += string.Format(" INSERT T_OBJ_VAR (OBJECT_VAR, OBJECT) VALUES ({0}, {1})", opLink, docId);
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, opCode));
                return opLink;
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Ошибка вставки операции [{0}]", strSQL), ex);
            }
            return "$OPERATION_INSERT_ERROR$";
        }

        /// <summary>
        /// Каскадное удаление записей операций
        /// </summary>
        /// <param name="elemLink">Код записи-предка</param>
        public bool ItemCascadeDelete(string elemLink)
        {
            // Children are deleted before their parent: every row whose LINK_SELF points at
            // elemLink is removed through a recursive call first.
            string strSQL = "SELECT * FROM OBJECT_VAR WHERE LINK_SELF=@p0";
            try
            {
                DataSet dsItems = SqlCommon.ExecuteDataSet(NewCommand(strSQL, elemLink));
                for (int i = 0; i < dsItems.Tables[0].Rows.Count; i++)
                {
                    ItemCascadeDelete(dsItems.Tables[0].Rows[i]["LINK"].ToString());
                }
                //удаляем данные из OBJECT_VAR
                strSQL = "IF object_id('tempdb..#T_Del') is not null DROP TABLE #T_Del " +
                                        "select CONVERT(int, @p0) as Link into #T_Del "+
                                        "execute m_del_step 'object_var','link', '#T_Del' "+
                                        "Drop Table #T_Del";
                //удаляем записи из OBJECT_VAR_RECORDS
                strSQL += " delete from Object_Var_Records where Link_up=@p0";
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, elemLink));
                return true;
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Ошибка каскадного удаления данных [{0}]", strSQL), ex);
            }
            return false;
        }

        /// <summary>
        /// Удаляет операцию из таблицы
        /// </summary>
        /// <param name="opLink">Уникальный код операции</param>
        /// <param name="opOrder">Порядок выполнения операции</param>
        /// <returns>Возвращает True в случае успеха, False - в случае неудачи</returns>
        public bool OperDelete(string opLink, string opOrder)
        {
            string strSQL = "";
            try
            {
                if(!ItemCascadeDelete(opLink))
                    return false;
                int nOpOrder = int.Parse(opOrder);
                // Operations that come after the deleted one are renumbered from its old position
                // in the order the cached rows come back, so deleting 3 out of 1..5 gives 4→3 and
                // 5→4. The cache is the one from the last GetOperData.
                DataRow[] drsOrders = automatDS.Tables[0].Select(string.Format("ORDERS>'{0}'", opOrder));
                for (int i = 0; i < drsOrders.Length; i++)
                {
                    strSQL = string.Format("UPDATE OBJECT_VAR SET  ORDERS={0} WHERE LINK={1}", nOpOrder + i, drsOrders[i]["LINK"]);
                    SqlCommon.ExecuteNonQuery(strSQL);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка удаления операции из таблицы [{0}]", strSQL), ex);
            }
            return false;
        }

        /// <summary>
        /// Вставить функцию
        /// </summary>
        /// <param name="funcType">Тип функции (AND, NOT, OR)</param>
        /// <param name="parentLink">Код родительского элемента</param>
        /// <param name="childObjects">Набор входящих элементов</param>
        public string FuncInsert(string funcType, string parentLink, string[] childObjects)
        {
            // Creates the operator row, whose object is looked up by "AUTO_OPERATOR_" + type (for
            // example AND), and reads back its new LINK from the returned result set.
            string strSQL = "INSERT OBJECT_VAR (OBJECT, NAME, CODE, LINK_STATE) VALUES ( " +
                                         "        dbo.OBJ_ID('AUTO_OPERATOR_' + @p0),@p0,'', NULL)";
            try
            {
                DataSet ds = SqlCommon.ExecuteDataSet(NewCommand(strSQL, funcType));
                string link = ds.Tables[0].Rows[0]["LINK"].ToString();
                // The parameters grow together with the SQL: @p0 is the function type and @p1 the
                // parent link, and each child then adds two more parameters whose indexes are
                // Count-2 and Count-1 once both values have been added.
                List<object> values = new List<object> { funcType, parentLink };
                strSQL = string.Format("INSERT OBJECT_VAR_VALUES (LINK_UP, PROPERTY, VALUE) VALUES " +
                                        "({0}, dbo.PROP_ID('AUTO_OPERATOR_CODE'), @p0) " +
                                        "UPDATE OBJECT_VAR SET  OBJECT=dbo.OBJ_ID('AUTO_OPERATOR_' + @p0), " +
                                        " NAME=@p0, " +
                                        " LINK_SELF=@p1, " +
                                        " LINK_STATE=NULL WHERE LINK={0}", link);
                // childObjects is a flat list of triples: [code or type, element link, variable
                // link]. A length that is not a multiple of three makes the index reads throw, and
                // the method then returns the error marker.
                for (int i = 0; i < childObjects.Length; i += 3)
                {
                    //Если функция
                    if (childObjects[i].IndexOf("AUTO_OPERATOR_") >= 0)
                    {
                        // "AUTO_OPERATOR_OR" split on '_' gives "OR" at index 2. For a first child
                        // of this kind values becomes [type, parent, OR, link], so @p2 is its type
                        // and @p3 its link.
                        funcType = childObjects[i].Split("_".ToCharArray())[2];
                        values.Add(funcType);
                        values.Add(childObjects[i + 1]);
                        // Every child is moved under the new function by setting its LINK_SELF to
                        // the new LINK, which is written directly into the SQL as a number.
                        strSQL += string.Format(" UPDATE OBJECT_VAR SET  OBJECT=dbo.OBJ_ID('AUTO_OPERATOR_' + @p{0}), " +
                                                 " NAME=@p{0}, " +
                                                 " LINK_SELF={1}, " +
                                                 " LINK_STATE=NULL WHERE LINK=@p{2} " +
                                                 " UPDATE OBJECT_VAR_VALUES SET  VALUE=@p{0} WHERE LINK_UP=@p{2} " +
                                                 "AND PROPERTY=dbo.PROP_ID('AUTO_OPERATOR_CODE') " +
                                                 " AND PROPERTY<>dbo.PROP_ID('AUTO_FIELD_CODE')", values.Count - 2, link, values.Count - 1);
                    }//Если условие
                    else
                    {
                        // For a condition the variable link (third item) is added first and the
                        // element link second, matching @p{Count-2} as LINK_STATE and @p{Count-1}
                        // as LINK.
                        values.Add(childObjects[i + 2]);
                        values.Add(childObjects[i + 1]);
                        strSQL += string.Format(" UPDATE OBJECT_VAR SET  OBJECT=dbo.OBJ_ID('AUTO_EXPR'), " +
                                                " NAME='Условие', " +
                                                " LINK_SELF={0}, " +
                                                " LINK_STATE=@p{1} WHERE LINK=@p{2}", link, values.Count - 2, values.Count - 1);
                    }
                }
                // All child updates run as one command after the loop, so when it fails the
                // function row from the first insert stays in place and only the marker is
                // returned.
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, values.ToArray()));
                return link;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка вставки функции [{0}]", strSQL), ex);
            }
            return "$FUNCTION_INSERT_ERROR$";
        }

        /// <summary>
        /// Обновить параметры функции
        /// </summary>
        /// <param name="oid">Код функции</param>
        /// <param name="funcType">Тип функции (AND, NOT, OR)</param>
        /// <param name="parentLink">Код родительского элемента</param>
        public bool FuncUpdate(string oid, string funcType, string parentLink)
        {
            bool ret = true;
            // @p0 is the function type, @p1 the new parent link and @p2 the function's LINK; the
            // same type is also written to its AUTO_OPERATOR_CODE property value.
            string strSQL = "UPDATE OBJECT_VAR SET " +
                                        " OBJECT=dbo.OBJ_ID('AUTO_OPERATOR_' + @p0), " +
                                        " NAME=@p0, " +
                                        " LINK_SELF=@p1, " +
                                        " LINK_STATE=NULL WHERE LINK=@p2 " +
                                        " UPDATE OBJECT_VAR_VALUES SET  VALUE=@p0 WHERE LINK_UP=@p2 " +
                                        "AND PROPERTY=dbo.PROP_ID('AUTO_OPERATOR_CODE') " +
                                        " AND PROPERTY<>dbo.PROP_ID('AUTO_FIELD_CODE')";
            try
            {
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, funcType, parentLink, oid));
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Ошибка обновления функции [{0}]", strSQL), ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Вставить условие
        /// </summary>
        /// <param name="condValues">Параметры условия</param>
        /// <param name="checks">Пакет отмеченных значений</param>
        /// <param name="parentLink">Код родительского элемента</param>
        public string CondInsert(string[] condValues, string[] checks, string parentLink)
        {
            string strSQL = "";
            try
            {
                // condValues[4] is the variable link, stored as LINK_STATE; slots 0–3 hold source
                // type, operator, source list and value, in the order of codesParams below.
                strSQL = "INSERT OBJECT_VAR (OBJECT, NAME, CODE, LINK_STATE) VALUES ( " +
                                        " dbo.OBJ_ID('AUTO_EXPR'), 'Условие', '', @p0)";
                DataSet ds = SqlCommon.ExecuteDataSet(NewCommand(strSQL, condValues[4]));
                string link = ds.Tables[0].Rows[0]["LINK"].ToString();
                string ret = link;
                string[] codesParams = { "AUTO_FIELD_SOURCE_TYPE",
                                       "AUTO_EXPR_OPERATOR",
                                       "AUTO_FIELD_SOURCE",
                                       "AUTO_EXPR_VALUE" };
                strSQL = "";
                // One property row is written per code, with its value escaped for the quoted
                // literal, so a condition always gets all four rows even when a value is empty.
                for (int i = 0; i < codesParams.Length; i++)
                {
                    strSQL += string.Format(" INSERT OBJECT_VAR_VALUES (LINK_UP, PROPERTY, VALUE) VALUES " +
                                             " ({0}, dbo.PROP_ID('{1}'), '{2}')", link, codesParams[i], EscapeQuotes(condValues[i]));
                }
                strSQL += string.Format(" UPDATE OBJECT_VAR SET  OBJECT=dbo.OBJ_ID('AUTO_EXPR'), " +
                                         " NAME='Условие', " +
                                         " LINK_SELF=@p0, " +
                                         " LINK_STATE=@p1 WHERE LINK={0}", link);
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, parentLink, condValues[4]));
                strSQL = "";
                // Each checked record uses its own index as the parameter name, and checks is
                // passed whole as the parameter array. An empty array skips the call so that no
                // empty batch is executed.
                for (int i = 0; i < checks.Length; i++)
                {
                    strSQL += string.Format(" INSERT Object_Var_Records (LINK_UP, RECORD) VALUES ({0}, @p{1})", link, i);
                }
                if (checks.Length > 0)
                    SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, checks));
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка вставки функции [{0}]", strSQL), ex);
            }
            return "$CONDITION_INSERT_ERROR$";
        }
        /// <summary>
        /// Обновить значения условия
        /// </summary>
        /// <param name="oid">Код условия</param>
        /// <param name="condValues">Параметры условия</param>
        /// <param name="checks">Пакет отмеченных значений</param>
        /// <param name="parentLink">Код родительского элемента</param>
        public bool CondUpdate(string oid, string[] condValues, string[] checks, string parentLink)
        {
            bool ret = true;
            // Checked records are replaced instead of merged: all old rows for the condition are
            // deleted before the new set is inserted.
            string strSQL = "delete from Object_Var_Records where Link_up=@p0";
            try
            {
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, oid));
                // @p0 is the condition's link, and the checks follow as @p1, @p2 and so on,
                // matching the i + 1 used in the loop below.
                List<object> values = new List<object> { oid };
                values.AddRange(checks);
                strSQL = "";
                for (int i = 0; i < checks.Length; i++)
                {
                    strSQL += string.Format(" INSERT Object_Var_Records (LINK_UP, RECORD) VALUES (@p0, @p{0})", i + 1);
                }
                if (checks.Length > 0)
                    SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, values.ToArray()));
                string[] codesParams = { "AUTO_FIELD_SOURCE_TYPE",
                                       "AUTO_EXPR_OPERATOR",
                                       "AUTO_FIELD_SOURCE",
                                       "AUTO_EXPR_VALUE" };
                strSQL = "";
                for (int i = 0; i < codesParams.Length; i++)
                {
                    // These UPDATE statements change only property rows that already exist; a
                    // property row missing for this condition is not created.
                    strSQL += string.Format(" UPDATE OBJECT_VAR_VALUES SET  VALUE='{0}' WHERE LINK_UP=@p0 " +
                                             "AND PROPERTY=dbo.PROP_ID('{1}')", EscapeQuotes(condValues[i]), codesParams[i]);
                }
                strSQL += " UPDATE OBJECT_VAR SET  OBJECT=dbo.OBJ_ID('AUTO_EXPR'), " +
                                         " NAME='Условие', " +
                                         " LINK_SELF=@p1, " +
                                         " LINK_STATE=@p2 WHERE LINK=@p0";
                // @p0 is the condition link, @p1 the parent and @p2 the variable link from
                // condValues[4]; the batch returns no rows, even though it is run through
                // ExecuteDataSet.
                SqlCommon.ExecuteDataSet(NewCommand(strSQL, oid, parentLink, condValues[4]));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка обновления условия [{0}]", strSQL), ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Генерирует таблицу значений для заполнения грида
        /// </summary>
        /// <param name="grid">Грид для заполнения</param>
        /// <param name="selectMode">Определяет какие поля включать в таблицу для выбора</param>
        /// <returns>Возвращает True в случае успеха, False - в случае неудачи</returns>
        public bool MakeValueList(UltraWebGrid grid, string selectMode)
        {
            Logger.Debug(string.Format("Заполняем грид в режиме {0}", selectMode));
            string strSql = "";
            string captionStr = "";
            //В зависимости от режима определяем сообщение о заполняемом гриде
            if (selectMode == "notNot" || selectMode == "notAndOr")
            {
                strSql = "SELECT CODE, dbo.OBJ_NAME(LINK) AS NAME FROM dbo.OBJ_CLASS_ID_M('AUTO_OPERATOR_CLASS') ";
                if (selectMode == "notNot")
                {
                    strSql += " WHERE CODE<>'AUTO_OPERATOR_NOT'";
                }
                if (selectMode == "notAndOr")
                {
                    strSql += " WHERE CODE<>'AUTO_OPERATOR_AND' AND CODE<>'AUTO_OPERATOR_OR'";
                }
                captionStr = "Функция";
            }
            try
            {
                if (selectMode == "fmtquery")
                {
                    // First resolves the id of the query object, then lists its variables whose
                    // CODE starts with "SYS_", ordered by name.
                    strSql = "select dbo.obj_id('SQUERY_USER') AS NAME";
                    DataSet sqlDs = SqlCommon.ExecuteDataSet(strSql);
                    string squery = sqlDs.Tables[0].Rows[0]["NAME"].ToString();
                    strSql = string.Format("select NAME,CODE from object_var where object ={0} and code like 'SYS_%' order by name", squery);
                    captionStr = "Наименование простого запроса";
                }
                // The code column stays hidden and carries CODE, while the visible column shows
                // NAME across the full width. The columns are added on every call, so the grid is
                // expected to be empty beforehand.
                grid.Columns.Add("#@#", "Код");
                grid.Columns[0].Header.Style.HorizontalAlign = HorizontalAlign.Center;
                grid.Columns[0].Hidden = true;
                grid.Columns.Add("NAME", captionStr);
                grid.Columns[1].Header.Style.HorizontalAlign = HorizontalAlign.Center;
                grid.Columns[1].Width = Unit.Percentage(100);
                
                DataSet ds = SqlCommon.ExecuteDataSet(strSql);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    grid.Rows.Add();
                    grid.Rows[i].Cells[0].Value = ds.Tables[0].Rows[i]["CODE"].ToString();
                    grid.Rows[i].Cells[1].Value = ds.Tables[0].Rows[i]["NAME"].ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка получения значений словаря [{0}]", strSql), ex);
                // A failure leaves the grid empty instead of half filled.
                grid.Columns.Clear();
                grid.Rows.Clear();
            }
            return false;
        }

        /// <summary>
        /// Подготавливает данные для отправки автомата на печать
        /// </summary>
        /// <param name="allData">Массив данных полного автомата</param>
        /// <returns>Возвращает список массивов данных</returns>
        public List<string[]> GenerateAutomatStruct(string[] allData)
        {
            string strSQL = "";
            try
            {
                // The first entry is the header ["PrintAutomat", caption], built from the captions
                // that GetOperData stored.
                List<string[]> ret = new List<string[]>();
                ret.Add(new string[] {"PrintAutomat",
                                      string.Format("{0} для документа {1}",captionStr1,captionStr2)
                });
                //Выясняем, существует ли поставщик, если да - то из какой таблицы брать
                strSQL = "exec get_val_1 'DICTIONARY_PROV', 'MSG_SEL_ONE',null "
                         + "exec get_val_1 'DICTIONARY_PROV', 'SELECT_RECORDS_METHOD_SQL',null ";
                DataSet ds = SqlCommon.ExecuteDataSet(strSQL);
                // The second result set holds the provider dictionary's record-selection
                // procedure, which becomes the start of every provider query built below.
                string selectMethod = ds.Tables[1].Rows[0]["VALUE"].ToString();
                // Appends fixed arguments to that procedure: extra columns for the debit and
                // credit account codes and the provider name, plus a filter fragment that is left
                // open and later closed with the operation code.
                string strSelect = string.Format("{0}  0, 0, NULL, '', "
                                           + "'[CDEB_SH] = (select SH from S_SH where LINK = SB1.SH), "
                                           + "[CCRED_SH] = (select SH from S_SH where LINK = SB2.SH), "
                                           + "[PROV_SNAME]= P.SNAME', '', ' AND exists(SELECT * FROM T_OPER WHERE PROV=P.LINK AND OPER=", selectMethod);
                Regex regex = new Regex("#_#");
                foreach (string strRec in allData)
                {
                    // Each record is split on "#_#" and added unchanged; field [0] gives the
                    // record kind, [1] its identifier and, for operations, [4] the operation code.
                    string[] recData = regex.Split(strRec);
                    ret.Add(recData);
                    if (recData[0] == "OPERATION")
                    {
                        // With recData[4] = "17" the filter ends "... AND OPER=17) ', ''".
                        // int.Parse makes a non-numeric code throw, which ends the whole method
                        // with null.
                        strSQL = string.Format("{0}{1}) ', ''", strSelect, int.Parse(recData[4]));
                        ds = SqlCommon.ExecuteDataSet(strSQL);
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            string opStr = string.Format("{0}.{1} {2}.{3} - {4}",
                                                           dr["CDEBIT"],
                                                           dr["SUBC_CBK1"],
                                                           dr["CCREDIT"],
                                                           dr["SUBC_CBK2"],
                                                           dr["PROV_NAME"]);
                            // Each provider of the operation becomes a SUBOPERATION entry that
                            // points to its operation through recData[1], with text such as
                            // "debit.sub credit.sub - provider".
                            ret.Add(new string[] { "SUBOPERATION", "", recData[1], opStr });
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка генерации структуры автомата [{0}]", strSQL), ex);
            }
            return null;
        }

        /// <summary>
        /// Генерация выборки в SQL-формате
        /// </summary>
        /// <returns>Возвращает строку содержащую выборку в SQL-формате</returns>
        private static string GenerateTableSql(DataTable table, string tableName, string[] dataTypes)
        {
            // The script first drops any existing temp table of that name, followed by a GO
            // separator; ImportAutomat replaces exactly this "\r\nGO\r\n\r\n" sequence.
            string Sql = string.Format(" \r\nIF EXISTS (SELECT * FROM tempdb..sysobjects where id = object_id(N'tempdb..#{0}'))\r\n"
                                      + "\tDROP TABLE #{1}\r\nGO\r\n\r\n", tableName, tableName);
            string fields = "";
            Sql += string.Format(" CREATE TABLE #{0}(", tableName);
            // Column types are matched to the DataTable's columns by position; columns beyond
            // dataTypes.Length are left out of CREATE TABLE and of the field list.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (i < dataTypes.Length)
                {
                    Sql += string.Format("{0} {1}, ", table.Columns[i].ColumnName, dataTypes[i]);
                    fields += table.Columns[i].ColumnName;
                    if (i < table.Columns.Count - 1)
                    {
                        fields += ", ";
                    }
                }
            }
            // An extra ORD identity column is added, and since it is not in the field list it is
            // filled in automatically.
            Sql += "ORD int IDENTITY)\r\n";
            // With no rows there is no INSERT, so the script only creates an empty table.
            if (table.Rows.Count > 0)
            {
                Sql += string.Format(" INSERT #{0}({1})\r\n", tableName, fields);
            }
            // All rows go into one INSERT whose SELECTs are joined by UNION.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                Sql += " SELECT ";
                for (int j = 0; j < table.Rows[i].ItemArray.Length; j++)
                {
                    string data;
                    // DBNull becomes the bare word NULL; other values are converted with the
                    // invariant culture so that decimals keep '.' whatever the server locale.
                    if (table.Rows[i][j].GetType().ToString() != "System.DBNull")
                    {
                        data = Convert.ToString(table.Rows[i].ItemArray[j], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data = "NULL";
                    }
                    if (table.Rows[i][j].GetType().ToString() == "System.String")
                    {
                        // Strings are quoted with doubled apostrophes, and dates are written as
                        // 'yyyyMMdd HH:mm:ss'. A row (1, "O'K", null) gives " SELECT 1, 'O''K',
                        // NULL".
                        Sql += string.Format("'{0}'", data.Replace("'","''"));
                    }
                    else if (table.Rows[i][j] is DateTime)
                    {
                        Sql += string.Format(CultureInfo.InvariantCulture, "'{0:yyyyMMdd HH:mm:ss}'", table.Rows[i][j]);
                    }
                    else
                    {
                        Sql += data;
                    }
                    if (j < table.Rows[i].ItemArray.Length - 1)
                    {
                        Sql += ", ";
                    }
                }
                if (tableName == "users_groups")
                {
                    fields += "0,0";
                }
                Sql += "\r\n ";
                if (i < table.Rows.Count - 1)
                {
                    Sql += " UNION";
                }
            }
            return Sql;
        }

        /// <summary>
        /// Экспортирует набор операций
        /// </summary>
        /// <param name="operLinks">Набор кодов операций</param>
        /// <returns>Возвращает строку содержащую экспортируемый набор операций</returns>
        public string ExportOperations(string[] operLinks, bool allExport)
        {
            string strSQL = "";
            const string realTempTableName = "C_OPERATIONS_EXPORT_TABLE";
            try
            {
                DataSet ds ;
                if (!allExport)
                {
                    // The selected operation links go into a temp table that P_EXPORT_AUTOMAT
                    // reads by name, with OBJECT_VAR as the source table of each link.
                    strSQL = "IF object_id('tempdb..#" + realTempTableName + "') is not null DROP TABLE #"+realTempTableName+" "
                            + "create table #"+realTempTableName+"(LINK int, SQL_TABLE varchar(45)) ";
                    // With several links the INSERTs are wrapped in an sp_prepare string and run
                    // through sp_execute, so the literal quotes inside that string have to be
                    // doubled; the quote variable below handles this.
                    if (operLinks.Length > 1)
                    {
                        strSQL += " set nocount on"
                                + " declare @P1 int, @cStr varchar(100) set @P1 = Null"
                                + " exec sp_prepare @P1 output, Null, N'";
                    }
                    string quote = operLinks.Length > 1 ? "''" : "'";
                    for (int i = 0; i < operLinks.Length; i++)
                    {
                        // Each link is parsed as an integer before it is added, so a non-numeric
                        // link throws and the method returns the export error marker.
                        strSQL += " INSERT INTO #" + realTempTableName + "(LINK, SQL_TABLE) VALUES (" + int.Parse(operLinks[i]) + ", " + quote + "OBJECT_VAR" + quote + ") \n";
                    }
                    if (operLinks.Length > 1)
                    {
                        strSQL += "', 1 set @cStr = 'sp_execute ' + str(@P1) execute (@cStr) ";
                    }
                    strSQL += " EXECUTE P_EXPORT_AUTOMAT '" + automatName + "','','#"+realTempTableName+"'";
                    ds = SqlCommon.ExecuteDataSet(strSQL);
                    strSQL = "IF object_id('tempdb..#" + realTempTableName + "') is not null DROP TABLE #"+realTempTableName+"";
                    SqlCommon.ExecuteNonQuery(strSQL);
                }
                else
                {
                    // Full export: the automat is exported for the current document code without a
                    // link table.
                    strSQL = string.Format("EXECUTE P_EXPORT_AUTOMAT '{0}',@p0,''",
                        automatName);
                    ds = SqlCommon.ExecuteDataSet(NewCommand(strSQL, documentCode));
                }
                // The result sets are matched to these 33 descriptions by position, so the
                // procedure has to return them in exactly this order; fewer sets make ds.Tables[i]
                // throw, and the error marker is returned.
                TableDescription[] sqlTables = {
                    new TableDescription("object_var", new string[] {"int","varchar(30)","varchar(254)","int","int","int"}),
                    new TableDescription("object_var_values", new string[] {"int","varchar(30)","varchar(7900)"}),
                    new TableDescription("object_var_records", new string[] {"int","int","varchar(45)","varchar(30)"}),
                    new TableDescription("s_oper", new string[] {"int","varchar(20)","varchar(80)","varchar(50)","varchar(30)"}),
                    new TableDescription("t_oper_dict", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("t_oper", new string[] {"int","int","int"}),
                    new TableDescription("s_prov", new string[] {"int","varchar(20)","varchar(80)","int","int","varchar(30)","varchar(50)"}),
                    new TableDescription("s_subcont", new string[] {"int","int","varchar(20)","varchar(250)","int","int","int","int","int","int","int","int","int","tinyint"}),
                    new TableDescription("s_subsh", new string[] {"int","varchar(6)","varchar(4)","varchar(20)","varchar(250)","smallint"}),
                    new TableDescription("s_sh", new string[] {"int","varchar(2)","varchar(60)"}),
                    new TableDescription("s_kbk", new string[] {"int","varchar(20)","varchar(30)"}),
                    new TableDescription("s_kbk_app", new string[] {"int","varchar(50)","varchar(2000)"}),
                    new TableDescription("s_corr", new string[]{"int","varchar(7)","varchar(13)","varchar(45)","varchar(250)","varchar(30)", "int","int","bigint"}),
                    new TableDescription("t_corr_dict", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("s_corr_cpp", new string[] {"int","int","int","int","varchar(9)","int","varchar(30)"}),
                    new TableDescription("s_corr_app", new string[] {"int","varchar(7900)","int","varchar(30)"}),
                    new TableDescription("t_corr_acc", new string[] {"int","int","smallint"}),
                    new TableDescription("s_account", new string[] {"int","varchar(20)","varchar(60)","varchar(20)","int","int","smallint","varchar(30)","bigint"}),
                    new TableDescription("t_acc_dict", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("s_account_app", new string[] {"int","varchar(7900)","varchar(30)"}),
                    new TableDescription("s_bank", new string[] {"int","varchar(20)","varchar(100)","varchar(9)","varchar(20)","varchar(100)","smallint","smallint","varchar(8)"}),
                    new TableDescription("t_bank_dict", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("s_bank_app", new string[] {"int","varchar(4000)","varchar(30)"}),
                    new TableDescription("s_note", new string[] {"int","varchar(50)","varchar(254)","varchar(30)"}),
                    new TableDescription("s_split", new string[] {"int","varchar(10)","varchar(100)","datetime","datetime","varchar(30)"}),
                    new TableDescription("s_split_budjet", new string[] {"int","money","int"}),
                    new TableDescription("t_kbk", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("s_obj", new string[] {"int","varchar(30)"}),
                    new TableDescription("t_prov_dict", new string[] {"int","int","varchar(30)"}),
                    new TableDescription("t_obj_var", new string[] {"int","varchar(30)"}),
                    new TableDescription("s_users", new string[] {"int","bigint","bigint","bigint","bigint","varchar(250)","varchar(256)","varchar(50)","int","char(1)","varchar(128)","varchar(30)"}),
                    new TableDescription("users_groups", new string[] {"int","int","int","int"}),
                    new TableDescription("proj_ver", new string[] {"varchar(100)"})
                };
                TableDescription[] tableDescriptions = sqlTables;
                string autoData="";
                for (int i = 0; i < tableDescriptions.Length; i++)
                {
                    // The per-table scripts are concatenated in the same order, which yields one
                    // script that ImportAutomat can run.
                    autoData += GenerateTableSql(ds.Tables[i],
                                                 tableDescriptions[i].tableName,
                                                 tableDescriptions[i].tableFields);
                }
                return autoData;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка экспорта операции [{0}]", strSQL), ex);
            }
            return "$EXPORT_ERROR$";
        }

        /// <summary>
        /// Импортировать автомат
        /// </summary>
        /// <param name="importData">Данные для импорта</param>
        /// <param name="replace">В случае True все данные должны быть удалены перед заполнением, иначе данные добавляются к существующим</param>
        /// <returns>Возвращает True в случае успеха операции, False - в случае неудачи</returns>
        public bool ImportAutomat(string importData, bool replace)
        {
            string strSQL="";
            try
            {
                // GO is a client-side batch separator, not T-SQL, so the separators written by
                // GenerateTableSql are replaced with blanks and the whole script can run as one
                // command.
                string corrData = importData.Replace("\r\nGO\r\n\r\n", "\r\n   \r\n\r\n");
                // The import call is appended after the script so that it runs in the same batch,
                // where the temp tables the script creates are visible to the procedure. The extra
                // argument 1 asks for existing data to be replaced.
                strSQL = string.Format("EXECUTE P_IMPORT_AUTOMAT {0},@p0", automatName);
                if (replace)
                {
                    strSQL += ",1";
                }
                strSQL = string.Format("{0} {1}", corrData, strSQL);
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, documentCode));
                return true;
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Ошибка импорта автомата [{0}]", strSQL), ex);
            }
            return false;
        }

        /// <summary>
        /// Создать скрипт для автомата и сразу его использовать
        /// </summary>
        public bool GenerateAutomatSql()
        {
            // Generates the automat's SQL for the current document and then runs the GRANT_PERM
            // step; automatName and documentCode come from GetOperData.
            string strSQL = string.Format("EXEC P_CREATE_AUTOMAT '{0}',@p0 EXEC GRANT_PERM 'p'",
                                          automatName);
            try
            {
                SqlCommon.ExecuteSQLCommand(NewCommand(strSQL, documentCode));
                return true;
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Ошибка генерации автомата [{0}]", strSQL), ex);
            }
            return false;
        }
    }
}
