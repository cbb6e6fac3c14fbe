/*
 * Reads, saves and exports the input-line format settings of a document. These settings are stored
 * as string properties, read with dbo.get_val and written with g_adm_change_property. GetFmtData
 * runs one query for a field list, then a batch of three property reads plus R_EDIT_USLOV, and the
 * recursive FmtConditionAdd turns the '$'-separated condition string into flat tree rows.
 * SaveFmtPrim writes back the same three property keys that GetFmtData reads, and SetFmtQueryId
 * stores the selected format query id. ExportFmtPrim builds a union query whose result rows are
 * set_val statements for the chosen document tables. All SQL text is assembled by string
 * formatting, with EscapeSql and SqlUserId shaping each inserted value.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WebBudget
{
    /// <summary>
    /// Логика формата строки ввода
    /// rem G_GET_FMT_STRING получить данные о формате строки ввода
    /// rem G_SET_FMT_STRING установить формат строки ввода
    /// rem G_EXP_FMT_STRING экспорт форматов строки ввода
    /// rem G_GET_FMT_STRING_QUERY получить идентификаторы получателей и отправителей
    /// rem G_SET_FMT_STRING_QUERY установить идентификаторы получателей и отправителей
    /// </summary>
    [System.Serializable]
    public class UserSettingsFmtLogic : UserSettingsCommon
    {
        /// <summary>
        /// Holds the result of the latest query run by GetFmtData. Each query there replaces it, so
        /// at any step it holds the tables of the query just before.
        /// </summary>
        private DataSet fmtDataSet;

        /// <summary>
        /// экранирование значения для вставки в строковый литерал запроса
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example, it's becomes it''s. A null stays null, which string.Format then renders as
            // nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// представление идентификатора пользователя в тексте запроса
        /// </summary>
        private static string SqlUserId(string value)
        {
            // There are three output shapes: the word NULL in any letter case becomes a bare NULL,
            // an integer becomes unquoted invariant digits, and anything else becomes a quoted,
            // escaped literal.
            if (value != null && string.Equals(value.Trim(), "NULL", System.StringComparison.OrdinalIgnoreCase))
                return "NULL";
            long number;
            // Surrounding spaces are dropped before parsing, so " 42 " gives 42, while "4a" falls
            // through to the quoted form '4a'.
            if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            // A null id ends up as the empty literal ''.
            return "'" + EscapeSql(value ?? "") + "'";
        }

        /// <summary>
        /// дерево условий формата строки
        /// </summary>
        /// <param name="treeList">список со строками дерева условий формата строки</param>
        /// <param name="parentIndex">родительский элемент для вставки</param>
        /// <param name="fieldData">набор имен полей для построения списка</param>
        /// <param name="condition">условие отображения текущей строки дерева (по формату R_EDIT_USLOV)</param>
        private static void FmtConditionAdd(List<string[]> treeList, int parentIndex, DataSet fieldData, string condition)
        {
            // Each call handles one block shaped as marker, head, '#', rest. The first character
            // is dropped whatever it is, and the head is either an operation word or a comparison.
            // Rows are appended to treeList as {parent, text, kind, flag}.
            string cond;
            cond = condition.Substring(1); // убираем ведущий $
            // Without a '#' the head has no terminator, and nothing is added for this block.
            int iCondEnd = cond.IndexOf("#");
            if(iCondEnd < 0)
                return;
            string currentCondition; // текущее условие
            currentCondition = cond.Substring(0, iCondEnd);
            // Head text may be padded with DEL characters (0x7F). They are trimmed here, and again
            // from each comparison part further down.
            currentCondition = currentCondition.Trim('\x007f');
            // The body keeps its leading '#', which becomes the marker that the next recursive
            // call drops.
            string bodyCondition = cond.Substring(iCondEnd);
            bodyCondition = bodyCondition.Substring(0, bodyCondition.Length); // последняя # уже отрезана
            // An operation row is added first, and its index becomes the parent of every child
            // block.
            if (currentCondition == "NO" || currentCondition == "AND" || currentCondition == "OR")
            {
                bodyCondition = bodyCondition.Substring(0, bodyCondition.Length - 1); // отрезаем закрывающую
                treeList.Add(new string[] {parentIndex.ToString(), currentCondition, "OPERATION", "" });
                // условия нескольких типов исполнения записаны вместе
                // выделяем первый блок и "запускаем" функцию для первого блока
                // последующие блоки обрабатываем в цикле
                List<string> cond_list = new List<string>();
                int iNextCondEnd;
                // Child blocks are separated by "##". Each piece keeps the first '#' and the
                // remainder keeps the second, so every block still starts with a marker that the
                // recursive call strips. The test is "> 0", so a "##" at position 0 does not
                // split.
                while((iNextCondEnd = bodyCondition.IndexOf("##")) > 0)
                {
                    cond_list.Add(bodyCondition.Substring(0, iNextCondEnd + 1));
                    bodyCondition = bodyCondition.Substring(iNextCondEnd + 1);
                }
                // This is read after the loop, but it still points at the OPERATION row, because
                // the loop appends only to cond_list and not to treeList.
                int newParentIndex = treeList.Count - 1;
                cond_list.Add(bodyCondition);
                // Example: after the first character is dropped, "AND#A=1##B=2##" gives head AND
                // and body "#A=1##B=2#" once the closing character is cut. The loop splits that
                // body into "#A=1#" and "#B=2#", each recursed under the AND row, producing rows
                // "A = 1" and "B = 2".
                foreach (string s in cond_list)
                {
                    FmtConditionAdd(treeList, newParentIndex, fieldData, s);
                }
                return;
            }
            // это условие
            Regex reCondEqual = new Regex(@"^(.*)(<=|>=|<>)(.*)$"); // <=, >=, <>
            string[] arrCond;
            if (reCondEqual.IsMatch(currentCondition))
            {
                // Regex.Split keeps captured groups, so a match yields five pieces: empty, left
                // operand, operator, right operand, empty. Indexes 1 to 3 are used below.
                arrCond = reCondEqual.Split(currentCondition);
            }
            else
            {
                reCondEqual = new Regex(@"^(.*)(<|=|>)(.*)$"); // <, >, =
                arrCond = reCondEqual.Split(currentCondition);
            }
            for (int i = 0; i < arrCond.Length; i++)
			{
                arrCond[i] = arrCond[i].Trim('\x007f');
			}
            // Example: "SUM>=100" becomes the row text "SUM >= 100" under parentIndex, with kind
            // CONDITION and an empty flag.
            treeList.Add(new string[] { parentIndex.ToString(), string.Format("{0} {1} {2}", arrCond[1], arrCond[2], arrCond[3]), "CONDITION", "" });
            // A body of just "#" means the block has ended. Otherwise the rest holds further
            // conditions, which are added as siblings under the same parent.
            if (bodyCondition != "#")
            {
                FmtConditionAdd(treeList, parentIndex, fieldData, bodyCondition);
            }
        }

        /// <summary>
        /// загрузка формата строки и форматов полей
        /// </summary>
        /// <param name="docCode">код документа</param>
        /// <param name="propCode">код поля</param>
        /// <param name="userId">идентификатор пользователя</param>
        /// <returns>дерево условий, список возможных форматов отображения, выбранный формат отображения, список справочников форматов</returns>
        public string[][][] GetFmtData(string docCode, string propCode, string userId)
        {
            // This first query returns the field list stored under propCode itself.
            string query = string.Format("select dbo.get_val('{0}', '{1}',{2}) AS VALUE", EscapeSql(docCode), EscapeSql(propCode), SqlUserId(userId));
            try
            {
                // The result always has four slots: condition tree rows, available display
                // formats, the saved selection, and dictionary descriptions.
                string[][][] retval = new string[4][][];
                string[][] treeList; // строки дерева условий
                string[][] listAction; // доступные форматы отображения
                List<string> listFields; // список полей
                List<string[]> tmpTreeList = new List<string[]>(); // строки дерева условий
                fmtDataSet = SqlCommon.ExecuteDataSet(query);
                // список полей
                string fieldCodes = fmtDataSet.Tables[0].Rows[0]["VALUE"].ToString();
                Regex reSplit = new Regex(@"\r\n");
                // Field names are CRLF-separated. Each non-empty one becomes a FIELDNAME row with
                // an empty parent, placed before any condition rows.
                string[] fields = reSplit.Split(fieldCodes);
                foreach (string s in fields)
                {
                    if (s != "") // не знаю почему появляются пустые строки
                        tmpTreeList.Add(new string[] { "", s, "FIELDNAME", null });
                }
                // формат полей
                string[] propCodes = propCode.Split('_');
                string outCode = string.Format("{0}_{1}", propCodes[0], propCodes[1]);
                query = string.Format("select dbo.get_val('{0}', '{1}", EscapeSql(docCode), EscapeSql(outCode));
                // When the third part is FMT, the keys read are _FLD and _STR; otherwise they are
                // _FIELD and _PRIM.
                query += propCodes[2] == "FMT" ? string.Format("_FLD', {0})AS VALUE", SqlUserId(userId)) : string.Format("_FIELD', {0})AS VALUE", SqlUserId(userId));
                // формат строки отображения
                query += string.Format(" select dbo.get_val('{0}', '{1}", EscapeSql(docCode), EscapeSql(outCode));
                query += propCodes[2] == "FMT" ?  string.Format("_STR', {0}) AS VALUE", SqlUserId(userId)) : string.Format("_PRIM', {0})AS VALUE", SqlUserId(userId));
                // записанный выбор типа отображения
                query += string.Format(" select dbo.get_val('{0}', '{1}_FMT_SELECT', {2}) AS VALUE",
                                          EscapeSql(docCode), EscapeSql(propCodes[0]), SqlUserId(userId));
                // загружаем дерево условий, которое соответствует выбранному формату строки
                query += string.Format(" EXECUTE R_EDIT_USLOV '{0}'", EscapeSql(docCode));
                // Tables are read in batch order: 0 is the condition string, 1 the on/off flags, 2
                // the saved selection, and 3 the R_EDIT_USLOV rows with NAME, CODE and EXE
                // columns.
                fmtDataSet = SqlCommon.ExecuteDataSet(query);
                string uslChange = fmtDataSet.Tables[0].Rows[0]["VALUE"].ToString();
                // The first and last characters are removed before splitting on '$', so the stored
                // value needs at least two characters.
                uslChange = uslChange.Substring(1, uslChange.Length - 2);


                // дерево условий
                string[] conditions = uslChange.Split('$');
                // Top-level conditions get their position i as parent index, not a row index
                // within tmpTreeList.
                if (conditions[0] != "#") // пустое условие не значит немодифицируемое
                {
                    for (int i = 0; i < conditions.Length; i++)
                    {
                        FmtConditionAdd(tmpTreeList, i, fmtDataSet, conditions[i]);
                    }
                }

                // применение/неприменение условий
                string uslOn = fmtDataSet.Tables[1].Rows[0]["VALUE"].ToString();
                // The flags string is stripped of its first and last characters, in the same way
                // as the condition string.
                uslOn = uslOn.Substring(1, uslOn.Length - 2);

                string[] uslOnList = uslOn.Split('$');
                if (tmpTreeList.Count > 0)
                {
                    // Flags are assigned by position starting at row 0, which includes the
                    // FIELDNAME rows at the head of the list. So flag i lands on tree row i.
                    for (int i = 0; i < uslOnList.Length; i++)
                    {
                        tmpTreeList[i][3] = uslOnList[i];
                    }
                }

                treeList = tmpTreeList.ToArray();

                // запросы для выборки списков возможных отображений
                listFields = new List<string>();
                // Each R_EDIT_USLOV row becomes {NAME, CODE, dictionary name}.
                listAction = new string[fmtDataSet.Tables[3].Rows.Count][];
                for (int i = 0; i < fmtDataSet.Tables[3].Rows.Count; i++)
                {
                    listAction[i] = new string[] { fmtDataSet.Tables[3].Rows[i]["NAME"].ToString(),
                        fmtDataSet.Tables[3].Rows[i]["CODE"].ToString(), ""};
                    string strDictExe =  fmtDataSet.Tables[3].Rows[i]["EXE"].ToString();
                    // анализируем запрос загружаемого справочника, чтобы отбить имя файла
                    fields = strDictExe.Split('\"');
                    if (fields.Length > 1)
                    {
                        listAction[i][2] = fields[1];
                        // Each name is collected once, in first-seen order, for the slot 3 lookups
                        // below.
                        if (listFields.IndexOf(listAction[i][2]) < 0)
                            listFields.Add(listAction[i][2]);
                    }
                    else
                    {
                        listAction[i][2] = "";
                    }                        
                }

                retval[0] = treeList;
                retval[1] = listAction;
                // The saved selection is wrapped as a single one-cell row.
                retval[2] = new string[][] { new string[] { fmtDataSet.Tables[2].Rows[0]["VALUE"].ToString() } };
                retval[3] = new string[listFields.Count][];
                for (int i = 0; i < listFields.Count; i++)
                {
                    // Each dictionary entry becomes {name, CLOSE_CODE, second element of
                    // GetSelectFormats}, costing one extra query per distinct dictionary.
                    retval[3][i] = new string[] { listFields[i], "", "" };

                    query = string.Format("select [close_code]=dbo.get_val('{0}', 'CLOSE_CODE', NULL)", EscapeSql(retval[3][i][0]));
                    fmtDataSet = SqlCommon.ExecuteDataSet(query);                    
                    retval[3][i][1] = fmtDataSet.Tables[0].Rows[0]["CLOSE_CODE"].ToString();

                    retval[3][i][2] = GetSelectFormats(retval[3][i][0])[1];
                } 
                return retval;
            }
            catch (System.Exception ex)
            {
                // query holds the SQL text assigned most recently before the failure, and that is
                // what gets logged. The caller receives null instead of an exception.
                Logger.Error(string.Format("Ошибка получения формата строки[{0}]", query), ex);
            }
            return null;
        }

        /// <summary>
        /// Stores queryId as the document's NASTR_FMT_SELECT property. Returns true when the
        /// statement ran without an exception; otherwise the error is logged and false is returned.
        /// </summary>
        public bool SetFmtQueryId(string docCode, string queryId, string userId)
        {
            string query = string.Format("g_adm_change_property '{0}','NASTR_FMT_SELECT','{1}',{2}", EscapeSql(docCode), EscapeSql(queryId), SqlUserId(userId));
            try
            {
                SqlCommon.ExecuteNonQuery(query);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Error(string.Format("Ошибка сохранения идентификатора запроса[{0}]",query), ex);
            }
            return false;
        }

        /// <summary>
        /// Sends three g_adm_change_property calls in one batch. treeFormatStr goes to outCode plus
        /// _FLD or _FIELD, fieldFormatStr to outCode plus _STR or _PRIM, and displayStr to propCode
        /// itself. GetFmtData reads these keys back as the condition string, the flags and the
        /// field list.
        /// </summary>
        public bool SaveFmtPrim(string docCode, string propCode, string displayStr, string fieldFormatStr, string treeFormatStr, string userId)
        {
            // Example: NASTR_RECV_FMT gives outCode NASTR_RECV and keys NASTR_RECV_FLD and
            // NASTR_RECV_STR, while NASTR_RECV_X gives NASTR_RECV_FIELD and NASTR_RECV_PRIM.
            string[] propCodes = propCode.Split('_');
            string outCode = string.Format("{0}_{1}", propCodes[0], propCodes[1]);   
            string query = string.Format("exec g_adm_change_property '{0}', '{1}", EscapeSql(docCode), EscapeSql(outCode));
            query += propCodes[2] == "FMT" ? "_FLD','" : "_FIELD','";
            query += string.Format("{0}',{1} exec g_adm_change_property '{2}', '{3}", EscapeSql(treeFormatStr), SqlUserId(userId), EscapeSql(docCode), EscapeSql(outCode));
            query += propCodes[2] == "FMT" ? "_STR','" : "_PRIM','";
            // Placeholder {1}, the formatted user id, is reused for the third call.
            query += string.Format("{0}',{1} exec g_adm_change_property '{2}','{3}','{4}',{1}", EscapeSql(fieldFormatStr), SqlUserId(userId), EscapeSql(docCode), EscapeSql(propCode), EscapeSql(displayStr));

            try
            {
                SqlCommon.ExecuteNonQuery(query);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Error(string.Format("Ошибка сохранения формата строки[{0}]", query), ex);
            }
            return false;
        }

        /// <summary>
        /// exportParams must hold at least eight entries, and a flag counts as set only when it
        /// equals "1". Flags 0 to 3 choose document tables; flags 4 to 7 choose groups of
        /// properties to export for each chosen table.
        /// </summary>
        public string ExportFmtPrim(string[] exportParams)
        {
            string queryTablesIds = "";
            if (exportParams[0] == "1")
            {
                queryTablesIds += "DOCUMENTS_0401003@";
            }
            if (exportParams[1] == "1")
            {
                queryTablesIds += "DOCUMENTS_0401002@";
            }
            if (exportParams[2] == "1")
            {
                queryTablesIds += "DOCUMENTS_7700118_N@";
            }
            if (exportParams[3] == "1")
            {
                queryTablesIds += "DOCUMENTS_7700116@";
            }
            // Each id is followed by '@', so the split ends with an empty element, which the
            // Length - 1 loop bound skips. For example, flags 1,0,0,1 give three elements and two
            // loop passes.
            string[] tableIds = queryTablesIds.Split('@');
            
            StringBuilder query = new StringBuilder();
            string retval = "";
            for (int i = 0; i < tableIds.Length - 1; i++)
            {
                if (exportParams[4] == "1") // преобразование данных полей
                {
                    // The word union is added only between parts, so the text never begins with
                    // it.
                    if(query.ToString() != "")
                        query.Append(" union ");
                    // Each select yields one text row that is itself an execute set_val statement.
                    // The stored value is embedded with its quotes doubled by replace, so the
                    // generated statement keeps a well-formed literal.
                    query.Append(string.Format("select 'execute set_val ''{0}'',''NASTR_SEND_FMT'',NULL,'''+replace(dbo.get_val('{0}','NASTR_SEND_FMT',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_SEND_FLD'',NULL,'''+replace(dbo.get_val('{0}','NASTR_SEND_FLD',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_SEND_STR'',NULL,'''+replace(dbo.get_val('{0}','NASTR_SEND_STR',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_SEND_EXP'',NULL,'''+replace(dbo.get_val('{0}','NASTR_SEND_EXP',NULL),'''','''''')+''' '", tableIds[i]));
                }
                if (exportParams[5] == "1") // формат отображения строки
                {
                    if (query.ToString() != "")
                        query.Append(" union ");
                    query.Append(string.Format("select 'execute set_val ''{0}'',''NASTR_RECV_STR'',NULL,'''+replace(dbo.get_val('{0}','NASTR_RECV_STR',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_RECV_FLD'',NULL,'''+replace(dbo.get_val('{0}','NASTR_RECV_FLD',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_RECV_FMT'',NULL,'''+replace(dbo.get_val('{0}','NASTR_RECV_FMT',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_RECV_EXP'',NULL,'''+replace(dbo.get_val('{0}','NASTR_RECV_EXP',NULL),'''','''''')+''' '", tableIds[i]));
                }
                if (exportParams[6] == "1") // формат отображения полей
                {
                    if (query.ToString() != "")
                        query.Append(" union ");
                    query.Append(string.Format("select 'execute set_val ''{0}'',''NASTR_FMT_PRIM'',NULL,'''+replace(dbo.get_val('{0}','NASTR_FMT_PRIM',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_FMT_FIELD'',NULL,'''+replace(dbo.get_val('{0}','NASTR_FMT_FIELD',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_FMT_PLAT'',NULL,'''+replace(dbo.get_val('{0}','NASTR_FMT_PLAT',NULL),'''','''''')+''' 'union select 'execute set_val ''{0}'',''NASTR_FMT_EXP'',NULL,'''+replace(dbo.get_val('{0}','NASTR_FMT_EXP',NULL),'''','''''')+''' '", tableIds[i]));
                }
                if (exportParams[7] == "1") // идентификатор запроса форматов
                {
                    if (query.ToString() != "")
                        query.Append(" union ");
                    query.Append(string.Format("select 'execute set_val ''{0}'',''NASTR_FMT_SELECT'',NULL,'''+replace(dbo.get_val('{0}','NASTR_FMT_SELECT',NULL),'''','''''')+''' '", tableIds[i]));
                }                
            }
            // главный запрос экспорта 
            try
            {
                DataSet ds = SqlCommon.ExecuteDataSet(query.ToString());                
                // формируем результат
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each result row, one generated statement, is followed by a newline.
                    retval += string.Format("{0}\n", dr[0]) ;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Ошибка экспорта формата строки", ex);
                // The marker replaces any partial output, so the caller gets either the whole
                // script or this marker.
                retval = "$EXPORT_ERROR$";
            }
            return retval;
        }

    }
}
