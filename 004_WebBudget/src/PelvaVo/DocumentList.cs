using System;
using System.Data;
using WebBudget;
using logger = WebBudget.Logger;

namespace PelvaVo
{
    /// <summary>
    /// Содержит список документов и дополнительные свойства
    /// </summary>
    [Serializable]
    public class DocumentList
    {
        /// <summary>
        /// This is the row filter applied by FilteredSource. An empty value means no rows are
        /// filtered out.
        /// </summary>
        private string m_sqlFilterValue = "";
        /// <summary>
        /// The close column and linked object column are kept by RefreshAllRecords even when they
        /// have no caption.
        /// </summary>
        private string CLOSE_CODE;
        private string LINKED_OBJECT_CODE;

        private ObjectProperties m_properties;
        private string m_selectRecordsMethodSql;
        private DataTable m_schema;
        private DataTable m_source;
        /// <summary>
        /// Not serialized, so it is null after deserialization. FilteredSource then rebuilds it
        /// from Source.
        /// </summary>
        [NonSerialized]private DataView m_filteredSource;

        private string m_gridSettings;
        private string m_stringFilter;
        public enum CreateMode
        {
            /// <summary>
            /// Стандартный метод
            /// </summary>
            Standard,
            /// <summary>
            /// связность данных с cтроками древовидной структуры
            /// </summary>
            TreeNodeLinked,
            /// <summary>
            /// связность данных со строками табулирующей структуры
            /// </summary>
            Linked
        }
        /// <summary>
        /// Left at Standard, the default enum value, unless the createMode constructor sets a
        /// non-standard mode.
        /// </summary>
        private CreateMode m_createMode;

        public DocumentList(string link)
        {            
            PrepareDocListFromLink(link);
        }

        public DocumentList(string docLink, string tabLink)
        {
            PrepareDocListFromLinkAndTabLink(docLink, tabLink,null);
        }

        public DocumentList(string docLink, string tabLink,string lsf)
        {
            PrepareDocListFromLinkAndTabLink(docLink, tabLink, lsf);
        }

        /// <summary>
        /// Конструктор с заданным режимом создания
        /// </summary>
        /// <param name="docLink"></param>
        /// <param name="nodeLink">для связи будет предполоагаться, что это linkси, для древовидной - nodeR, для не древовидной - навигатор</param>
        /// <param name="createMode"></param>
        public DocumentList(string docLink, string nodeLink, CreateMode createMode)
        {
            // Standard mode treats nodeLink as a tab link and keeps m_createMode at Standard.
            // Other modes pass it to the select call as @nLink.
            switch (createMode)
            {
                case CreateMode.Standard:
                    PrepareDocListFromLinkAndTabLink(docLink, nodeLink, null);
                    break;
                default:
                    PrepareDocListFromLink(docLink);
                    m_createMode = createMode;
                    // Appends @nLink to the stored procedure call. It becomes the first argument
                    // if the text has no "@" yet, otherwise a further one. For example, "exec X
                    // @a=1" with nodeLink 5 becomes "exec X @a=1, @nLink='5'".
                    m_selectRecordsMethodSql += m_selectRecordsMethodSql.IndexOf("@") == -1 ? " @nLink='" + EscapeSql(nodeLink) + "'" : ", @nLink='" + EscapeSql(nodeLink) + "'";
                    break;
            }
        }

        /// <summary>
        /// Экранирует кавычки в строковом значении для запроса
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value stays inside a quoted SQL literal. For example,
            // "a'b" becomes "a''b". Null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
        

        /// <summary>
        /// Подготовка списка документов по линку документа
        /// </summary>
        /// <param name="link">Линк документа</param>
        private void PrepareDocListFromLink(string link)
        {
            m_properties = ObjectProperties.GetObjectProperty(link);
            // NavLink is set to the link passed in, even when GetObjectProperty resolved it
            // through the navigator.
            m_properties.NavLink = link;
            //Запрашиваем код запроса ОДНОГО/ВСЕХ документов(-а) (Специально для этой задачи)
            m_selectRecordsMethodSql = SQLCommon.GetSystemObjectPropertyValue(m_properties.Code, "SELECT_RECORDS_METHOD_SQL");
            // специально написанный код для закладки 
            m_selectRecordsMethodSql = Utils.IsStringsEqual(m_properties.Code, "rm_selection_reest")
                ? "select 0 as CHECKED, 0 as DEL, 0 UPD, convert(bit,0) as LOCKED,* from RM_SEL_REESTR"
                : m_selectRecordsMethodSql;
            // Only schema rows whose VISIBLE flag has bit 1 set are loaded. As a result,
            // ColumnCaption finds no caption for hidden fields.
            string query = string.Format("exec WEB_GET_DOC_FIELD_COLUMNS @obj_code = '{0}', @prop_list = 'ASPTYPE, TITLE,VISIBLE, FIELD_DATA, EDITABLE, DICTIONARY', @cClass = '', @cWhere = 'VISIBLE&1 = 1'", m_properties.Code);
            m_schema = SQLCommon.ExecuteDataSet(query).Tables[0];
            //Получаем код закрывающей колонки
            CLOSE_CODE = SQLCommon.GetUserObjectPropertyValue(m_properties.Code, "CLOSE_CODE").Trim();
            // Both codes are trimmed. RefreshAllRecords compares them with column names
            // case-insensitively.
            LINKED_OBJECT_CODE = SQLCommon.GetUserObjectPropertyValue(m_properties.Code, "LINKED_OBJECT_CODE").Trim();
        }

        /// <summary>
        /// Конструктор с дополнительными свойствами
        /// </summary>
        /// <param name="docLink">Линк документа</param>
        /// <param name="tabLink">Линк закладки</param>
        private void PrepareDocListFromLinkAndTabLink(string docLink, string tabLink,string lsf)
        {
            // A numeric tabLink is treated as a link. The object code is then sent as "<code>
            // <tabLink>" and FIXED is also requested. A non-numeric tabLink is itself the object
            // code.
            bool isLink = Utils.IsNumber(tabLink);
            bool isLinkDoc = Utils.IsNumber(docLink);
            
            m_properties = ObjectProperties.GetObjectProperty(docLink);
            m_properties.NavLink = docLink;
            
            string query = (isLink) ? string.Format("exec WEB_GET_DOC_FIELD_COLUMNS @obj_code = '{0} {1}', @lsf='{2}', @prop_list = 'ASPTYPE, TITLE,VISIBLE,EDITABLE, FIELD_DATA, VAL_TYPE, VAL_LEN, DICTIONARY, DICTIONARY_COLUMNS_LIST, DICTIONARY_FIELDS_LIST, FIELD_ALIAS, FIELD_KEY, FIXED', @cClass = ''", EscapeSql(m_properties.Code), EscapeSql(tabLink), EscapeSql(lsf)) :
                                    string.Format("exec WEB_GET_DOC_FIELD_COLUMNS @obj_code = '{0}', @lsf='{1}', @prop_list = 'ASPTYPE, TITLE,VISIBLE,EDITABLE, FIELD_DATA, VAL_TYPE, VAL_LEN, DICTIONARY, DICTIONARY_COLUMNS_LIST, DICTIONARY_FIELDS_LIST, FIELD_ALIAS, FIELD_KEY', @cClass = ''", EscapeSql(tabLink), EscapeSql(lsf));         

            DataSet info = SQLCommon.ExecuteDataSet(query);
            
               
            m_schema = info.Tables[0];
            // CLOSE_CODE and LINKED_OBJECT_CODE are loaded only for non-numeric tab links.
            if (!isLink)
            {
                //Получаем код закрывающей колонки
                CLOSE_CODE = SQLCommon.GetUserObjectPropertyValue(m_properties.Code, "CLOSE_CODE").Trim();
                LINKED_OBJECT_CODE = SQLCommon.GetUserObjectPropertyValue(m_properties.Code, "LINKED_OBJECT_CODE").Trim();
            }
        }
        
        #region Кэширование

        /// <summary>
        /// Получить свойства документа
        /// </summary>
        public ObjectProperties Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Получить код закрывающей колонки
        /// </summary>
        public string CloseCode
        {
            get { return CLOSE_CODE; }
        }

        /// <summary>
        /// Вернуть код связанного объекта
        /// </summary>
        public string LinkedObjectCode
        {
            get { return LINKED_OBJECT_CODE; }
        }

        /// <summary>
        /// Имя файла для сохранения данных на сервере
        /// </summary>
        public string FileName
        {
            // The parts are joined with no separator. For example, user "user1", code "DOC", link
            // "12" and an empty node tag give "user1DOC12". This requires a current UserID and a
            // non-null Code, Link and NodeTag.
            get { return string.Format("{0}{1}{2}{3}", UserID.Current.Name, Properties.Code.Trim(), Properties.Link.Trim(), Properties.NodeTag.Trim()); }
        }

        #endregion

        #region Получение данных

        /// <summary>
        /// Возвращает источник данных классификатора
        /// </summary>
        public DataTable Source
        {
            get
            {
                // Loaded lazily on first read. Setting Source to null forces a reload from the
                // database on the next read.
                if (m_source == null)
                {
                    RefreshAllRecords();
                }
                return m_source;
            }

            set { m_source = value; }
        }

        public DataView FilteredSource
        {
            get
            {
                m_filteredSource = (m_filteredSource == null) ? new DataView(Source) : m_filteredSource;
                // RowFilter is assigned only when it differs, because each assignment makes the
                // view re-evaluate its filter.
                if (Utils.IsStringsEqual(m_filteredSource.RowFilter, m_sqlFilterValue))
                {
                    return m_filteredSource;
                }
                else
                {
                    m_filteredSource.RowFilter = m_sqlFilterValue;
                    return m_filteredSource;
                }
            }
        }


        /// <summary>
        /// Обновляет записи
        /// </summary>
        public void RefreshAllRecords()
        {
            try
            {
                // Tree-linked mode reads the second result set of the select call. All other modes
                // read the first.
                if (m_createMode != CreateMode.TreeNodeLinked)
                    Source = (SQLCommon.ExecuteDataSet(m_selectRecordsMethodSql)).Tables[0];
                else
                    Source = (SQLCommon.ExecuteDataSet(m_selectRecordsMethodSql)).Tables[1];
                if (Source == null)
                {
                    throw new Exception("Не определены записи списка");
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the null check above, is reported with the create mode
                // and the SQL text in the message.
                throw new Exception(string.Format("Ошибка при получении записей списка [{0} :: {1}] :: {2}", m_createMode, m_selectRecordsMethodSql, ex.Message));
            }

            // Цикл по всем колонкам полученных данных. Удаление не нужных колонок, установка заголовков для остальных колонок            
            for (int column = Source.Columns.Count - 1;column>=0 ; column--)
            {
                // The loop walks backwards so that removing a column does not shift the indexes of
                // columns not yet visited.
                DataColumn c = Source.Columns[column];
                string fieldCode = c.ColumnName;

                string title = ColumnCaption(fieldCode);
                c.Caption = title;

                // AccessRights, Checked, the close column and the linked object column are always
                // kept, compared case-insensitively. Any other column is dropped when its caption
                // is empty or "NO CAPTION". A column with no single matching schema row also gets
                // an empty caption and is dropped.
                if (fieldCode.ToLower() != "accessrights" && 
                    fieldCode.ToLower() != "checked" &&
                    fieldCode.ToLower() != CloseCode.ToLower() &&
                    fieldCode.ToLower() != LinkedObjectCode.ToLower()
                    
                    )
                    if (title == "NO CAPTION" || title == "")
                {
                    Source.Columns.Remove(c);
                }
               
            }
            // The new view has no filter. FilteredSource applies m_sqlFilterValue again on its
            // next read.
            m_filteredSource = new DataView(Source);
        }

        /// <summary>
        /// Возвращает массив метаданных
        /// </summary>
        /// <param name="selectExpression">Xифр для выборки</param>
        /// <returns>Возвратит массив строк метаданных</returns>
        public DataRow[] GetDataRows(string selectExpression)
        {
            // selectExpression is a DataTable.Select filter over the field metadata, for example
            // "[VISIBLE] = 1".
            return m_schema.Select(selectExpression);
        }
         
        /// <summary>
        /// Возвращает шифр объекта по колонке в метаданных
        /// </summary>
        /// <param name="columnName">колонка с именем поля</param>
        /// <returns>шифр объекта</returns>
        public string ColumnKey(string columnName)
        {
            // A value is returned only when exactly one schema row has this FIELD_DATA. No match
            // or a duplicate gives "".
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && row[0].Table.Columns.Contains("OBJ_CODE") && row[0]["OBJ_CODE"] != System.DBNull.Value) 
            {
                return row[0]["obj_code"].ToString().Trim();
            }
            return "";
        }

        /// <summary>
        /// Заголовок колонки
        /// </summary>
        /// <param name="columnName">колонка с заголовком в метаданных</param>
        /// <returns></returns>
        public string ColumnCaption(string columnName)
        {
            // Returns "" when there is no single matching row or the title is DBNull.
            // RefreshAllRecords treats "" as a column to drop.
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && row[0].Table.Columns.Contains("TITLE") && row[0]["TITLE"] != System.DBNull.Value) 
            {
                return row[0]["TITLE"].ToString().Trim();
            }
            return "";
        }

        /// <summary>
        /// возвращает тип данных 
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int ColumnValType(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && row[0].Table.Columns.Contains("VAL_TYPE") && row[0]["VAL_TYPE"] != System.DBNull.Value)
            {
                return Convert.ToInt32(row[0]["VAL_TYPE"]);
            }
            // -1 means the value type is unknown.
            return -1;
        }

        /// <summary>
        /// возвращает видимость поля
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int ColumnVisible(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && row[0].Table.Columns.Contains("VISIBLE") && row[0]["VISIBLE"] != System.DBNull.Value)
            {
                return Convert.ToInt32(row[0]["VISIBLE"]);
            }
            // 0 is returned when the field is unknown, so unknown fields count as not visible.
            return 0;
        }

        /// <summary>
        /// возвращает длину данных 
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int ColumnValLen(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && row[0].Table.Columns.Contains("VAL_LEN") && row[0]["VAL_LEN"] != System.DBNull.Value)
            {
                return Convert.ToInt32(row[0]["VAL_LEN"]);
            }
            // -1 means the length is unknown.
            return -1;
        }

        /// <summary>
        /// Возвращвет тип данных для колонки
        /// </summary>
        /// <param name="key">имя колонки</param>
        /// <returns>Тип данных колонки</returns>
        public Type GetColumnDataType(string key)
        {
            // Matches by name case-insensitively. Returns null when Source has no such column.
            // Reading Source may trigger a database load.
            foreach (DataColumn dc in Source.Columns)
            {
                if (dc.ColumnName.ToLower() == key.ToLower())
                    return dc.DataType;
            }
            return null;
        }

        /// <summary>
        /// Возвращает имя dataset'а для справочника
        /// </summary>
        /// <param name="columnName">Колонка в которой хранится имя dataset'а</param>
        /// <returns></returns>
        public string Dictionary(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            // The DICTIONARY column must exist in the schema. DBNull and a missing or duplicate
            // field both give "".
            if (row.Length == 1 && m_schema.Columns.Contains("DICTIONARY"))
            {
                object val = row[0]["DICTIONARY"];
                if (val != System.DBNull.Value)
                {
                    return val.ToString().Trim();
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// Возвращает имя dataset'а для справочника
        /// </summary>
        /// <param name="columnName">Колонка в которой хранится имя dataset'а</param>
        /// <returns></returns>
        public string DictionaryColumnsList(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1)
            {
                // Requires DICTIONARY_COLUMNS_LIST in the schema, which only the doc/tab link
                // constructors request. DBNull becomes "".
                return row[0]["DICTIONARY_COLUMNS_LIST"].ToString().Trim();
            }
            return "";
        }

        /// <summary>
        /// Возвращает имя dataset'а для справочника
        /// </summary>
        /// <param name="columnName">Колонка в которой хранится имя dataset'а</param>
        /// <returns></returns>
        public string DictionaryFieldsList(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1)
            {
                // Requires DICTIONARY_FIELDS_LIST in the schema, which only the doc/tab link
                // constructors request.
                return row[0]["DICTIONARY_FIELDS_LIST"].ToString().Trim();
            }
            return "";
        }

        /// <summary>
        /// возвращает первую строку класса
        /// </summary>
        /// <param name="columnName">Колонка в которой хранится строка класса</param>
        /// <returns></returns>
        public string ColumnAspType(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            if (row.Length == 1 && m_schema.Columns.Contains("ASPTYPE"))
            {
                return row[0]["ASPTYPE"].ToString().Trim();
            }
            return "";
        }

        /// <summary>
        /// Возвращает порядковый номер колонки в объекте
        /// </summary>
        public string GetColumnOrder(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            // The order is returned as text. A missing "orders" column, DBNull or no single match
            // all give "0".
            if (row.Length == 1 && row[0].Table.Columns.Contains("orders"))
            {
                if (row[0]["orders"] == System.DBNull.Value)
                    return "0";

                return row[0]["orders"].ToString();
                
            }
            return "0";
        }

        /// <summary>
        /// закреплённость поля в таблице
        /// </summary>
        public int ColumnFixedValue(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            // FIXED is requested only when the tab link is numeric. Otherwise the column is absent
            // and 0 is returned.
            if (row.Length == 1 && m_schema.Columns.Contains("FIXED"))
            {
                return Convert.ToInt32(row[0]["FIXED"]);
            }
            return 0;
        }

        /// <summary>
        ///  Возвращает признак того можно ли редактировать данные
        /// </summary>
        /// <param name="columnName">Колонка в которой хранится признак можно ли редактировать данные</param>
        /// <returns></returns>
        public bool IsEditable(string columnName)
        {
            DataRow[] row = m_schema.Select(string.Format("[FIELD_DATA] = '{0}'", columnName));
            string result = "";
            if (row.Length == 1)
            {
                result = row[0]["EDITABLE"].ToString().Trim();
            }
            // A field is editable only when EDITABLE trims to exactly "1". An unknown field is not
            // editable.
            if (result != "1")
                return false;
            return true;
        }

        #endregion

        #region Удаление документов
        /// <summary>
        /// Перечень кодов объектов в одном теге
        /// </summary>
        /// <param name="documentsLinks"></param>
        public void DeleteDocuments(string documentsLinks)
        {
            // A null or empty list is a no-op, so no delete call is sent.
            if (documentsLinks == null || documentsLinks.Length == 0)
            {   // нечего удалять =/
                return;
            }

            string deleteLinksScript;
            // если это раздел ИС тогда..
            if (m_properties.Code.ToUpper().Trim() == "RM_SELECTION_REEST")
            {
                // For the selection registry only the first comma-separated link is passed to
                // RM_DELETE_SELECTION.
                string[] allLinks = documentsLinks.Split(',');
                // в выборке содержится только одна строка, и ссылка на документ в 1-й колонке всегда
                deleteLinksScript = string.Format("exec RM_DELETE_SELECTION '{0}'", EscapeSql(allLinks[0]));
            }
            else
            {
                // иначе удаляем всё по очень простой схеме..
                deleteLinksScript =
                    string.Format("exec WEB_REMOVE_DOC" + " @Object={0}," + " @Links='{1}'",
                                  m_properties.Link, documentsLinks.Replace("'", "''"));
            }

            try
            {
                SQLCommon.ExecuteNonQuery(deleteLinksScript);
            }
            catch (Exception ex)
            {
                // Adds a marker to HelpLink and rethrows the same exception object.
                ex.HelpLink += "<br>Ошибка удаления документа(-ов)";
                throw ex;
            }
        }
        #endregion
    }
}
