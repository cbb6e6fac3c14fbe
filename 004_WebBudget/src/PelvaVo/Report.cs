using System;
using WebBudget;
using logger = WebBudget.Logger;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace PelvaVo
{
    /// <summary>
    /// Only the file name and tab state live in the object. The data itself is kept in a file in
    /// the session folder.
    /// </summary>
    [Serializable]
    public class Report 
    {
        
        private bool m_IsTableOfFormTables = false;
        
        /// <summary>
        /// полный путь к файлу
        /// </summary>
        private string m_fileName;
        /// <summary>
        /// идентификатор закладки, которая будет активна при получении документа на редактирование (запланированный показатель)
        /// </summary>
        private int m_idxTabTree;

        /// <summary>
        /// таблица с типами колонок полей
        /// </summary>
        private Hashtable m_columnTypes;

        /// <summary>
        /// Значение DataSet
        /// </summary>
        public DataSet Values
        {
            // Every read deserializes the session file again. It needs the same session that ran
            // ReportCreate.
            get { return DocumentFiles.LoadDSfromFile(m_fileName); }
        }

        /// <summary>
        /// Список закладок
        /// </summary>
        private ArrayList m_Tabs;
        public ArrayList Tabs
        {
            get { return m_Tabs; }
        }
        
        /// <summary>
        /// Идентификатор закладки, которая будет активна при получении документа на редактирование (запланированный показатель)
        /// </summary>
        public int IdxTabTree
        {
            get { return m_idxTabTree; }
        }

        /// <summary>
        /// Призак, указывающий К этому докумлету будет привязана группа таблиц. Используется для группы Показателей
        /// </summary>
        public bool IsTableOfFormTables
        {
            get { return m_IsTableOfFormTables; }
        }


        /// <summary>
        /// Конструктор для НЕ Согласованных Показателей
        /// </summary>
        /// <param name="code"></param>
        /// <param name="link"></param>
        /// <param name="nodeTag"></param>
        /// <param name="tip"></param>
        /// <param name="rn"></param>
        /// <param name="isHeader"></param>
        public Report(string code, string link, string nodeTag, TIP tip, string rn, string isHeader, string formCode,string linksMDKS)
        {
            // -1 leaves @bDeleteEmptyRows out of the DOC_EDIT call.
            this.ReportCreate(code, link, nodeTag, tip, rn, isHeader, -1,formCode,linksMDKS);
        }

        public Report(string code, string link, string nodeTag, TIP tip, string rn, string isHeader, string formCode)
        {
            this.ReportCreate(code, link, nodeTag, tip, rn, isHeader, -1, formCode, "");
        }

        /// <summary>
        /// Конструктор для Согласованных Показателей
        /// </summary>
        /// <param name="code"></param>
        /// <param name="link"></param>
        /// <param name="deleteEmptyRows"></param> 
        public Report(string code, string link, string nodeTag, TIP tip,string rn,string isHeader, int delEmptyRow)
        {
            // Uses form code "rep" and no extra links.
            this.ReportCreate(code, link, nodeTag, tip, rn, isHeader, delEmptyRow,"rep","");

        }

        /// <summary>
        /// Экранирует кавычки в строковом значении для запроса
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Возвращает запрос для получения данных
        /// </summary>
        /// <param name="code">код Показателя</param>
        /// <param name="link">базисная связь объекта</param>
        /// <param name="nodeTag"></param>
        /// <param name="delEmptyRow">-1 - не задавать (тогда в методе присвоится значение 0), 0 - база KMD, 1 - получить все значения БД</param>
        /// <param name="isHeader"></param>
        private string QueryForData(string code,string link, string nodeTag, int delEmptyRow, string isHeader,string linksMDKS)
        {
            // linksMDKS uses "_sep_" as separator. For example, "1_sep_2_sep_" becomes "1,2"
            // before going into @cParam.
            try
            {
                //Убираем последнюю запятую
                if(!WebBudget.Utils.IsStringEmpty(linksMDKS))
                    linksMDKS = linksMDKS.Replace("_sep_", ",").TrimEnd(',').Replace("'", "''"); 

                string query;
                // A numeric code goes straight into @iCode. Any other code is first turned into
                // its s_objects link, and @bNavLink=0 and @bIsHeader are added.
                if (Utils.IsNumber(code))
                {
                    if (delEmptyRow == -1)
                        query = string.Format("DOC_EDIT @iCode='{0}',@biLink='{1}',@iNodeTag='{2}',@cParam='{3}'", EscapeSql(code), EscapeSql(link), EscapeSql(nodeTag), linksMDKS);
                    else
                        query = string.Format("DOC_EDIT @iCode='{0}',@biLink='{1}',@iNodeTag='{2}',@bDeleteEmptyRows={3},@cParam='{4}'", EscapeSql(code), EscapeSql(link), EscapeSql(nodeTag), delEmptyRow, linksMDKS);
                }
                else
                {
                    string value = SQLCommon.ExecuteScalar(string.Format("select link from s_objects where code='{0}'", EscapeSql(code)));
                    if (delEmptyRow == -1)
                        query = string.Format("DOC_EDIT @iCode={0},@biLink='{1}',@iNodeTag='{2}',@bNavLink=0,@bIsHeader='{3}',@cParam='{4}'", value, EscapeSql(link), EscapeSql(nodeTag), EscapeSql(isHeader), linksMDKS);
                    else
                        query = string.Format("DOC_EDIT @iCode={0},@biLink='{1}',@iNodeTag='{2}',@bNavLink=0,@bIsHeader='{3}',@bDeleteEmptyRows={4},@cParam='{5}'",value, EscapeSql(link), EscapeSql(nodeTag), EscapeSql(isHeader), delEmptyRow, linksMDKS);
                }
                return query;
            }
            catch (Exception e)
            {
                string msg = (string.Format("Ошибка QueryForData(...) \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Метод формирует DataSet с данными, исходя из кода Показателя
        /// </summary>
        /// <param name="code">код Показателя</param>
        /// <param name="link">базисная связь объекта</param>
        /// <param name="nodeTag"></param>
        /// <param name="tip">Режим редактирования или печати</param>
        /// <param name="delEmptyRow">-1 - не задавать (тогда в методе присвоится значение 0), 0 - база KMD, 1 - получить все значения БД</param>
        /// <param name="isHeader"></param>
        /// <param name="formCode">код формы</param>
        public void ReportCreate(string code, string link, string nodeTag, TIP tip,string rn, string isHeader,int delEmptyRow,string formCode,string linksMDKS)
        {
            try
            {
                Logger.Info(string.Format("Начало ReportCreate(code={0}, link={1}, nodeTag={2}, tip={3}, rn={4}, isHeader={5}, delEmptyRow={6})", code, link, nodeTag, tip, rn, isHeader, delEmptyRow));
                
                formCode = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(formCode)));
                
                // The file name is "code_link_nodeTag", for example "12_345_7". The same arguments
                // in the same session overwrite the earlier file.
                m_fileName = string.Format("{0}_{1}_{2}",code,link,nodeTag);
                m_Tabs = new ArrayList();
                // Column types are filled in by Utils.GetDataTables while it reads the query
                // results.
                m_columnTypes = new Hashtable(100);
                
                string query = QueryForData(code, link, nodeTag, delEmptyRow, isHeader, linksMDKS);
                Logger.Info(string.Format("запрос для получения данных QueryForData(...) = {0}", query));

                using (DataSet ds = Utils.GetDataTables(query, m_columnTypes))
                {
                    // This must run before tables are named. It removes merged tables together
                    // with their metadata rows, keeping data table i+1 paired with metadata row i.
                    CorrectRGBtables(ds);
                    DataTable dt = ds.Tables[0];
                    m_IsTableOfFormTables = false;
                    // The flag is set only for report_forms_tables when exactly one metadata row
                    // has table_type 0 or 1 and an alias other than rep_atr.
                    if (code.Trim().ToLower() == "report_forms_tables")
                    {
                        DataRow[] rows = dt.Select("(table_type=1 or table_type=0) and alias <> 'rep_atr'");
                        if (rows.Length == 1)
                            m_IsTableOfFormTables = true;
                    }
                    for (int index = 1; index < ds.Tables.Count; index++)
                    {
                        
                        // Table 0 is the metadata. Data table n is named after the alias in
                        // metadata row n-1.
                        ds.Tables[index].TableName = dt.Rows[index - 1]["alias"].ToString().Trim();
                        System.Web.HttpContext.Current.Cache.Insert(m_fileName, ds.Tables[index]);
                    }
                    // Saved under the session folder. Values reads it back from there.
                    DocumentFiles.SaveDStoFile(ds, m_fileName);
            
                }
                Logger.Info(string.Format("Конец ReportCreate(code={0}, link={1}, nodeTag={2}, tip={3}, rn={4}, isHeader={5}, delEmptyRow={6})", code, link, nodeTag, tip, rn, isHeader, delEmptyRow));
            }
            catch (SqlException e)
            {
                string msg = (string.Format("Ошибка ReportCreate() (sqlexception) \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);
            }
            catch (Exception e)
            {
                string msg = (string.Format("Ошибка ReportCreate() \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);

            }
        }

        /// <summary>
        /// Корректированный данных при получении Консолидированных документов
        /// </summary>
        /// <param name="ds"></param>
        private static void CorrectRGBtables(DataSet ds)
        {
            // Folds each type-21 table into its main table: the one of type 0, 1 or 3 with the
            // same LINK_TABLE. Each folded table is removed along with its metadata row.
            try
            {
                Logger.Info("Начало корректировки данных CorrectRGBtables(...)");
                //
                // ** реализуем свёртку таблиц запланированного показателя в одну таблицу
                //
                DataTable dt = ds.Tables[0];

                // проставляем номер в таблице метаданных, что тот же самый порядок идёт в таблицах содержащих данные
                dt.Columns.Add("OLD_INDEX_IN_START_DS", typeof(string));
                // Records each row's original 1-based position before any rows are removed. For
                // example, the third metadata row gets "3".
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["OLD_INDEX_IN_START_DS"] = (i + 1).ToString();
                }

                for (int i = 0; i < dt.Rows.Count;i++ )
                {
                    
                    DataRow dr = dt.Rows[i];
                    // Only table types 0, 1 and 3 are numbered and can receive associated columns.
                    if (dr["TABLE_TYPE"].ToString() != "0" && dr["TABLE_TYPE"].ToString() != "1" && dr["TABLE_TYPE"].ToString() != "3")
                        continue;
                    
                    DataTable dtData = ds.Tables[i+1];
                    
                    // вставляем нумератор строк, от нуля
                    dtData.Columns.Add("link_close_code", typeof(int));
                    
                    for (int rowNumber = 0; rowNumber < dtData.Rows.Count; rowNumber++)
                    {
                        // Each data row gets its own position, starting at 0.
                        dtData.Rows[rowNumber]["link_close_code"] = rowNumber;
                    }
                                        
                    //-- поиск ассоциированной таблицы --
                    object link = dr["LINK_TABLE"];
                    // Only the first type-21 row with the same LINK_TABLE is used.
                    DataRow[] assocRows = dt.Select(string.Format("TABLE_TYPE = 21 AND LINK_TABLE = '{0}'", link));
                    if (assocRows.Length == 0)
                        continue;
                    int index = dt.Rows.IndexOf(assocRows[0]);
                    // Adding 1 accounts for the metadata table preceding the data tables.
                    int assocIndex = dt.Rows.IndexOf(assocRows[0])+1;
                    DataTable assocTable = ds.Tables[assocIndex];
                    
                    //-- создаём в таблице колонки ассоциированной таблицы
                    foreach (DataColumn col in assocTable.Columns)
                    {
                        // Each associated column is added as an int named "dop_" plus its
                        // lower-cased name. For example, "Sum" becomes "dop_sum".
                        dtData.Columns.Add(string.Format("dop_{0}", col.ColumnName.ToLower()), typeof(int));
                    }
                    // переносим в колонки данные
                    for (int rowNumberAssocTable = 0; rowNumberAssocTable < assocTable.Rows.Count; rowNumberAssocTable++)
                    {
                        // Rows are paired by position. The data table needs at least as many rows
                        // as the associated table.
                        DataRow dataRow = dtData.Rows[rowNumberAssocTable];
                        DataRow dataRowAssoc = assocTable.Rows[rowNumberAssocTable];
                        foreach (DataColumn col in assocTable.Columns)
                        {
                            dataRow[string.Format("dop_{0}", col.ColumnName.ToLower())] = dataRowAssoc[col];
                        }
                    }
                    //-- удаляем строку связанной таблицы в метаданнных
                    dt.Rows[index].Delete();
                    // AcceptChanges physically removes the deleted row, so the metadata indexes
                    // shrink in step with RemoveAt below.
                    dt.AcceptChanges();
                    //-- удаляем ассоциированную таблицу, т.к. она попала в основную таблицу
                    ds.Tables.RemoveAt(assocIndex);
                }
                Logger.Info("Конец корректировки данных CorrectRGBtables(...)");
            }

            catch (Exception e)
            {
                string msg = (string.Format("Ошибка корректировки данных CorrectRGBtables(...) \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);
            }            
        }


        /// <summary>
        /// Признак, является ли документ таблицей.
        /// </summary>
        /// <returns></returns>
        private bool isTableForSave()
        {
            // Always returns false.
            return false;
        }

        /// <summary>
        /// Создать строковую коллекцию из всех таблиц
        /// </summary>
        /// <returns></returns>
        public System.Collections.Specialized.StringCollection SQLScriptsCreate
        {
            get
            {
                try
                {
                    System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                    // Builds one collection from every tab in order. With no tabs the collection
                    // is empty.
                    for (int i = 0; i < m_Tabs.Count; i++)
                    {
                        System.Collections.Specialized.StringCollection strings = SQLScriptsCreateForOneTable(i);
                        for (int j = 0; j < strings.Count; j++)
                            sc.Add(strings[j].ToString());
                    }
                    return sc;
                }
                catch (Exception e)
                {
                    string msg = (string.Format("Ошибка определения скриптов создания SQLScriptsCreate \r\n {0}", e.Message));
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Создать массив строк для одной таблицы для удаления если только не просто вставлять, что будет если вставлять уже существующую запись
        /// </summary>
        /// <returns></returns>
        public System.Collections.Specialized.StringCollection SQLScriptsCreateForOneTable(int idxTab)
        {
            try
            {
                System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                return null;
            }
            catch (Exception e)
            {
                string msg = (string.Format("Ошибка определения скриптов создания SQLScriptsCreate \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Создать строковую коллекцию из всех таблиц
        /// </summary>
        /// <returns></returns>
        public System.Collections.Specialized.StringCollection SQLScriptsInsert
        {
            get
            {
                try
                {
                    
                    System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                    for (int i = 0; i < m_Tabs.Count; i++)
                    {
                        System.Collections.Specialized.StringCollection strings = SQLScriptsInsertForOneTable(i);
                        for (int j = 0; j < strings.Count; j++)
                            sc.Add(strings[j].ToString());
                    }
                    return sc;
                }
                catch (Exception e)
                {
                    string msg = (string.Format("Ошибка определения скриптов вставки SQLScriptsInsert \r\n {0}", e.Message));
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Создать массив строк для одной таблицы
        /// </summary>
        /// <returns></returns>
        public System.Collections.Specialized.StringCollection SQLScriptsInsertForOneTable(int idxTab)
        {
            try
            {
                System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                return null;
            }
            catch (Exception e)
            {
                string msg = (string.Format("Ошибка определения скриптов вставки SQLScriptsInsert \r\n {0}", e.Message));
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }
                
        #region тегов
        /// <summary>
        /// Типы отображаемой информации
        /// </summary>
        public enum TIP
        {
            /// <summary>
            /// In the shown code the mode only appears in the ReportCreate log lines.
            /// </summary>
            EDIT,
            PRINT
        }        
        #endregion
    }

}
