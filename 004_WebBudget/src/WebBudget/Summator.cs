/*
 * Groups the rows of a source table and totals its numeric columns for a summary grid. The
 * constructor loads the source, either a cached list filtered by checked links or a JSON-packed
 * document table, and keeps only the configured columns. It then adds helper summator_* columns,
 * reads per-grid settings that mark columns as grouping (2) or detail (1), and adds a decimal
 * "_total" column for each decimal or double column. Analize builds Result: one row per distinct
 * combination of shown values with its count and sums, subtotal rows per grouping prefix, and a
 * grand total row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;
using System.Data;
using Allabex.Core;
using Newtonsoft.Json;

namespace WebBudget
{
    [Serializable]
    [Allabex.Core.Serialization.SerializationFormat(Allabex.Core.Serialization.SerializationFormat.Binary)]
    public class Summator
    {
        /// <summary>
        /// Режим колонки в ColumnsMode: 2 - группировка (ключ), 1 - детализация (значение).
        /// </summary>
        public enum INFOMODE { VALUECOM = 1, KEYCOM = 2 }

        #region тело
        private DataTable m_summatorTable;
        private DataTable m_startTable;
        private DataTable m_resultTable;
        /// <summary>
        /// Index-aligned with m_columnsShow: entry i is "0" for a fixed helper column, "2" for a
        /// grouping column and "1" for a detail column.
        /// </summary>
        private System.Collections.ArrayList m_columnsMode;    
        private System.Collections.ArrayList m_columnsShow;   
        private System.Collections.ArrayList m_columnsSumma; 
        private System.Collections.Hashtable m_columnsTitle;
        /// <summary>
        /// Grouping columns in settings order; each leading prefix of this list is one subtotal
        /// level.
        /// </summary>
        private System.Collections.ArrayList m_columnsSubTotal;
        /// <summary>
        /// A comma-separated sort expression: grouping columns first, then detail columns. Analize
        /// passes it to Select.
        /// </summary>
        private string m_columnsInOrder;
        private string m_refCode;

        private string m_lpID; 
        private string m_colNames; 
        private string m_colTitles; 
        private string m_settings;
        private string m_checkedLinks;
        /// <summary>
        /// A '|'-separated string: part 0 holds the column names and part 3 the titles, both
        /// '^'-separated, and part 4 feeds the grid id that names the settings file.
        /// </summary>
        private string m_setts;
        private string m_docData;
	#endregion

        #region конструктор
        /// <summary>
        /// The settings string needs at least four '|'-separated parts here, and five once the
        /// settings file path is built. The lists are created before PrepareSummatorData runs,
        /// because that method clears and fills them.
        /// </summary>
        public Summator(string lpID, string docData, string setts, string links)
        {
            m_setts = setts;
            m_lpID= lpID;
            m_colNames = setts.Split('|')[0];
            m_colTitles = setts.Split('|')[3];
            m_checkedLinks = links;
            m_docData = docData;

            m_columnsSumma = new System.Collections.ArrayList();
            m_columnsShow = new System.Collections.ArrayList();
            m_columnsMode = new System.Collections.ArrayList();
            m_columnsSubTotal = new System.Collections.ArrayList();
            m_columnsTitle = new Hashtable();
            PrepareSummatorData();
        }
	#endregion

        #region Получение исходных данных из кеша и его обработка
        /// <summary>
        /// Получение исходных данных из кеша
        /// </summary>
        static DataTable SourceTable(string lpID, string checkedLinks, string docData)
        {
            // A non-empty lpID selects the cached list; otherwise docData is used. Either table
            // passes through Utils.DataTableWithLowerColumnNames.
            return Utils.DataTableWithLowerColumnNames(!Utils.IsStringEmpty(lpID)?ListSourceTable(lpID, checkedLinks):DocSourceTable(docData, checkedLinks));
        }

        static DataTable ListSourceTable(string lpID, string checkedLinks)
        {
            try
            {
                var list = List.Get(lpID);
                if (list == null)
                    throw new Exception(string.Format("Ошибка получения списка [{0}]", lpID));
                checkedLinks = checkedLinks ?? "";
                DataTable tab = list.FilteredSource.ToTable();
                if (Utils.IsStringEmpty(checkedLinks))
                    return tab;
                string filter = "";
                // Each non-empty link adds one OR term on the list's CloseCode column; numeric
                // links are compared as numbers and other links as quoted text.
                var arrLinks = checkedLinks.Split('_');
                foreach (string ch in arrLinks)
                    if (!Utils.IsStringEmpty(ch))
                        filter += Utils.IsNumber(ch)
                            ? string.Format("{0}={1} OR ", list.CloseCode, ch)
                            : string.Format("{0}='{1}' OR ", list.CloseCode, ch);
                // Links made only of separators, such as "__", produce no term, and the unfiltered
                // table is returned.
                if (Utils.IsStringEmpty(filter))
                    return tab;
                // "false" closes the trailing "OR ". For example, links "12_ab" on close code
                // column c give "c=12 OR c='ab' OR false".
                filter += "false";
                tab = Utils.TableFromRows(tab, tab.Select(filter), Utils.ModeRewrite.YES);
                return tab;
            }
            catch (Exception ex)
            {
                var msg = string.Format("Ошибка определения источника данных из кеша [{0}]", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }

        static DataTable DocSourceTable(string docData, string checkedLinks)
        {
            try
            {
                // docData must be a JSON array of strings. Element 1 and element 0 are passed to
                // UtilsConvert.DataTable in that order; a shorter array fails and is reported
                // through the catch.
                string[] metaData = JsonConvert.DeserializeObject(docData, typeof(string[])) as string[];
                return UtilsConvert.DataTable(metaData[1], metaData[0]);
            }
            catch (Exception ex)
            {
                var msg = string.Format("Ошибка определения источника данных из кеша [{0}]", ex.Message);
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }
        
        void PrepareSummatorData()
        {
            m_summatorTable = SourceTable(m_lpID, m_checkedLinks, m_docData);
            // Copy gives an independent table, so the column changes below do not alter the table
            // that SourceTable returned.
            m_summatorTable = m_summatorTable.Copy();
            m_summatorTable = CorrectSourceData(m_summatorTable); //удаление лишних столбцов
            
            // Every list is reset, so a rerun through PrepareForNewSettings starts from scratch.
            m_columnsInOrder = "";
            m_columnsShow.Clear();
            m_columnsMode.Clear();
            m_columnsSubTotal.Clear();
            m_columnsTitle.Clear();
            m_columnsSumma.Clear();

            // Helper columns are added first so they exist when the settings are checked against
            // table columns. Sum columns come last, and because the helper columns are int or
            // string, none of them gets a total.
            PrepareGroupColumns();
            PrepareColumnTitles();
            PrepareSettings();
            PrepareColumnsSumma();
        }


        /// <summary>
        /// Подготовка данных - удаление лишних столбцов
        /// </summary>
        DataTable CorrectSourceData(DataTable table)
        {
            // нужные колонки
            ArrayList clmns = new ArrayList(m_colNames.Split('^'));
            // данные из источника данных
            ArrayList deleteClmns = new ArrayList();
            foreach (DataColumn clm in table.Columns)
            {
                clm.ColumnName = clm.ColumnName;
                deleteClmns.Add(clm.ColumnName.ToLower());
            }
            // A column survives only if its lowercase name appears exactly in the '^' list, so
            // list entries must be lowercase. For example, the list "year^Amount" keeps column
            // "year" but drops "amount". Names are collected first because removing columns while
            // enumerating Columns would change the collection mid-loop.
            foreach (string name in deleteClmns)
                if (!clmns.Contains(name.ToLower()))
                    table.Columns.Remove(name);
            return table;
        }
	#endregion
        
        #region Группировка данных - создание общих колонок
        /// <summary>
        /// Группировка данных - создание общих колонок
        /// </summary>
        void PrepareGroupColumns()
        {
            // The count, idx, order and rowidx helpers are typed int, so getFilter compares them
            // as numbers.
            m_summatorTable.Columns.Add("summator_count", typeof(int));
            m_summatorTable.Columns.Add("summator_picter");
            m_summatorTable.Columns.Add("summator_picter_mode");

            m_summatorTable.Columns.Add("summator_idx", typeof(int));
            m_summatorTable.Columns.Add("summator_order", typeof(int));
            m_summatorTable.Columns.Add("summator_rowidx", typeof(int));

            // Обновляем список колонок для показа, фиксированные колонки
            m_columnsShow.Add("summator_count");
            m_columnsShow.Add("summator_picter");
            m_columnsShow.Add("summator_picter_mode");

            // Обновляем список колонок с режимами разворачивания
            m_columnsMode.Add("0");
            // The three "0" entries keep this list aligned index by index with the three fixed
            // entries of m_columnsShow.
            m_columnsMode.Add("0");
            m_columnsMode.Add("0");

            // Обновляем заголовки для фиксированных колонок
            m_summatorTable.Columns["summator_picter"].Caption = "";
            m_summatorTable.Columns["summator_count"].Caption = "Количество";
            int rowidx = 0;
            foreach (DataRow row in m_summatorTable.Rows)
            {
                foreach (DataColumn col in m_summatorTable.Columns)
                {
                    if (col.DataType == typeof(string))
                    {
                        if (row[col] != System.DBNull.Value)
                        {
                            // Quotes are stripped from every string value because getFilter embeds
                            // values inside quoted literals.
                            row[col] = row[col].ToString().Replace("'", "");
                            row[col] = row[col].ToString().Replace("\"", "");
                        }
                    }

                }
                // "SUMMATOR_ROWIDX" resolves to summator_rowidx because DataTable column lookup
                // falls back to a case-insensitive match. Sequential numbers give every source row
                // a non-null value, so Count(SUMMATOR_ROWIDX) counts every matching row.
                row["SUMMATOR_ROWIDX"] = rowidx++;
            }
        }
	#endregion
        
        #region Подготовка заголовков колонок
        void PrepareColumnTitles()
        {
            string[] cols = m_colNames.Split('^');
            string[] tits = m_colTitles.Split('^');
            
            // Titles are paired with column names by index. Fewer titles than names throws
            // IndexOutOfRangeException, and a duplicate name or a name equal to one of the fixed
            // keys below throws from Hashtable.Add.
            for (int i = 0; i < cols.Length; i++)
                m_columnsTitle.Add(cols[i], tits[i]);
            m_columnsTitle.Add("summator_count", "КОЛИЧЕСТВО");
            m_columnsTitle.Add("summator_picter", " ");
            m_columnsTitle.Add("summator_picter_mode", " ");
        }
	#endregion
        
        #region Добавление в таблицу столбцов сумм (итоги)
        void PrepareColumnsSumma()
        {
            foreach (DataColumn col in m_summatorTable.Columns)
            {
                // Each decimal or double column gets a decimal companion named "<lowercase
                // name>_total", so "amount" gets "amount_total". Analize and TotalRow recover the
                // source name by cutting the last six characters. Names are gathered before any
                // column is added so the loop does not enumerate a changing collection.
                if (col.DataType == typeof(decimal) || col.DataType == typeof(double))
                {
                    m_columnsSumma.Add(col.ColumnName.ToLower()+"_total");
                }
            }

            foreach (string clm in m_columnsSumma)
            {
                m_summatorTable.Columns.Add(clm.ToLower(), Type.GetType("System.Decimal"));
            }
        }
	#endregion
        
        #region Удаление невидимых столбцов
        DataTable DeleteUnshowedColumns(DataTable table)
        {
            System.Collections.ArrayList deleteClmns = new ArrayList();
            foreach (DataColumn clm in table.Columns)
            {
                string clmName = clm.ColumnName;
                // Shown columns, total columns and the listed helper columns are kept;
                // summator_idx and summator_order are removed from the result here.
                if (!m_columnsShow.Contains(clmName) && !m_columnsSumma.Contains(clmName) && ",summator_picter,summator_count,summator_summa,summator_picter_mode,summator_rowidx,".IndexOf("," + clmName + ",") == -1)
                {
                    deleteClmns.Add(clm.ColumnName);
                }
            }
            foreach (string name in deleteClmns)
                table.Columns.Remove(name);
            return table;
        }
	#endregion
        
        #region Сохранение настроек
        public void SaveSettings(string settings)
        {
            // The file path is derived from part 4 of m_setts; PrepareSettings reads the same
            // path.
            Utils.SaveTextToFile(PathProvider.Current.SummatorSettingsPath(Utils.GridID(m_setts.Split('|')[4])), settings);
        }
        #endregion
        
        #region Анализ исходной таблицы
        void PrepareSettings()
        {
            m_settings = Utils.GetTextFromFile(PathProvider.Current.SummatorSettingsPath(Utils.GridID(m_setts.Split('|')[4])));
            // Missing or empty settings leave only the three fixed columns shown and no sort
            // order.
            if (Utils.IsStringEmpty(m_settings))
            {
                m_settings = "";
                return;
            }
            System.Collections.ArrayList detailColumns = new System.Collections.ArrayList();
            
            // Settings are "column:mode" pairs separated by '|', with spaces removed and text
            // lowercased. Each pair must contain exactly one ':' and name an existing column. Mode
            // "2" columns are added at once in settings order, mode "1" columns are appended after
            // all grouping columns, and any other mode is checked but ignored. For example,
            // "Region:1|year:2|dept:2" gives the order "year,dept,region", modes 2, 2, 1, and
            // subtotal levels year and dept.
            string[] colsMode = m_settings.Replace(" ", "").ToLower().Split('|');
            for (int i = 0; i < colsMode.Length; i++)
            {
                string clm = colsMode[i].Split(':')[0];
                if (colsMode[i].Split(':').Length != 2)
                    throw new Exception(string.Format("Неверная настройка для сумматора [{0}]", m_settings));
                if (!m_summatorTable.Columns.Contains(clm))
                    throw new Exception(string.Format("Неверная настройка для сумматора [{0}] - в источнике данных нет колонки [{1}]", m_settings, clm));
                string mode = colsMode[i].Split(':')[1];                
                // группировка
                if (Utils.IsStringsEqual(mode, "2"))
                {
                    m_columnsInOrder += clm + ",";
                    m_columnsShow.Add(clm);
                    m_columnsSubTotal.Add(clm);
                    m_columnsMode.Add("2");
                }
                // детализация
                if (Utils.IsStringsEqual(mode, "1"))
                {
                    detailColumns.Add(clm);
                }
            }
            // обновляем список колонок для сортировки
            foreach (string clm in detailColumns)
            {
                m_columnsInOrder += clm + ",";
                m_columnsShow.Add(clm);
                m_columnsMode.Add("1");
            }
            // TrimEnd removes the last comma; with no mode 1 or 2 columns the order stays empty.
            m_columnsInOrder = m_columnsInOrder.TrimEnd(',');
        }
        #endregion

        #region Геттеры и методы доступа
        /// <summary>
        /// An unknown column name returns "".
        /// </summary>
        public string ColumnTitle(string columnName) { return m_columnsTitle.ContainsKey(columnName) ? m_columnsTitle[columnName].ToString() : ""; }
        public ArrayList ColumnsSumma { get { return m_columnsSumma; } }
        public ArrayList ColumnsMode { get { return m_columnsMode; } }
        public ArrayList ColumnsShow { get { return m_columnsShow; } }
        public DataTable Result { get { return m_resultTable; } }
        public string Settings { get { return m_settings; } }                
        public string[] AllSelfColumnNames { get { return m_colNames.Split('^'); } }
        public string[] AllSelfColumnTitles { get { return m_colTitles.Split('^'); } }
        #endregion

        #region Переподготовка для нового набора настроек
        /// <summary>
        /// Rebuilds the working table and all lists from the source, which picks up settings saved
        /// since construction.
        /// </summary>
        public void PrepareForNewSettings()
        {
            PrepareSummatorData();
        }
        #endregion

        #region Анализ
        public void Analize()
        {
            m_resultTable = new DataTable();
            // Clone copies the structure only, so the result has every column, including the
            // totals, but no rows.
            m_resultTable = m_summatorTable.Clone();
            string filter;

            if (m_columnsShow.Count != 0)
            {
                // Sorting puts rows with equal shown values next to each other. The loop relies on
                // this and advances i by the number of rows that match the group's filter. For
                // example, sorted years 2020, 2020, 2021 give count 2 (i moves from 0 to 2) and
                // then count 1 (i becomes 3 and the loop ends).
                DataRow[] sourceRows = m_summatorTable.Select("", m_columnsInOrder);
                for (int i = 0; i < sourceRows.Length; )
                {
                    m_resultTable.Rows.Add(sourceRows[i].ItemArray);
                    DataRow row = m_resultTable.Rows[m_resultTable.Rows.Count-1];
                    // The filter is built before summator_count is written. At this point the
                    // copied row still has nulls in the helper columns, which yields terms such as
                    // "(summator_count is null OR summator_count='0')" that match every source
                    // row.
                    filter = getFilter(m_columnsShow, m_summatorTable, row);

                    int count = Convert.ToInt32(m_summatorTable.Compute("Count(SUMMATOR_ROWIDX)", filter));
                    row["summator_count"] = count;
                    row["summator_picter_mode"] = 0;

                    foreach (string col in m_columnsSumma)
                    {
                        // Removing "_total" gives the source column, which is summed over the same
                        // filter. When no values match, the sum is DBNull and is stored as 0.
                        string clmName = col.Substring(0, col.Length - 6);
                        object sumObj = m_summatorTable.Compute($"Sum({clmName})", filter);
                        decimal sum = sumObj == null || sumObj == DBNull.Value ? 0 : Convert.ToDecimal(sumObj);
                        row[col] = sum;
                    }
                    // summator_idx records the group's first position in the sorted source.
                    row["summator_idx"] = i;
                    i += count;
                }
            }
            if (m_columnsSubTotal.Count > 0)
                AnalizeSubTotal();
            // The grand total row is appended after any subtotal rows.
            DataRow average = TotalRow();
            if (average != null)
            {
                m_resultTable.Rows.Add(average.ItemArray);
            }
            // Columns are removed only at the end, because the filters and counts above need all
            // of them.
            DeleteUnshowedColumns(m_resultTable);
        }

        /// <summary>
        /// Подитоги в сумматоре
        /// </summary>
        void AnalizeSubTotal()
        {
            ArrayList columns = new ArrayList();
            DataTable newResult = new DataTable();
            newResult = m_resultTable.Clone();
            int order = 0;
            int rowsCount = m_resultTable.Rows.Count;
            // Levels run from the deepest prefix (all grouping columns) to the shallowest (the
            // first column only). At each level, adjacent result rows with equal prefix values
            // form a block. Each block gets one subtotal row with the prefix values, the summed
            // counts and totals, PICTER_MODE 1, and an ORDER number that keeps increasing across
            // all levels.
            for (int j = m_columnsSubTotal.Count - 1; j >= 0; j--)
            {
                columns.Clear();
                for (int i = 0; i <= j; i++)
                {
                    columns.Add(m_columnsSubTotal[i].ToString().ToLower());
                }
                int m = 0;
                while (m < rowsCount)
                {
                    string filter = getFilter(columns, m_resultTable, m_resultTable.Rows[m]);
                    // The rows matching the prefix are adjacent because the result follows the
                    // grouping sort, so m jumps straight to the next block.
                    int rows = Convert.ToInt32(m_resultTable.Compute("Count(SUMMATOR_ROWIDX)", filter));
                    int countSumma = Convert.ToInt32(m_resultTable.Compute("Sum(SUMMATOR_COUNT)", filter));
                    DataRow row = newResult.NewRow();
                    foreach (string clmName in columns)
                        row[clmName] = m_resultTable.Rows[m][clmName];
                    foreach (string col in m_columnsSumma)
                    {
                        object sumObj = m_resultTable.Compute($"Sum({col})", filter);
                        decimal sum = sumObj == null || sumObj == DBNull.Value ? 0 : Convert.ToDecimal(sumObj);
                        row[col] = sum;
                    }
                    row["SUMMATOR_COUNT"] = countSumma;
                    row["SUMMATOR_PICTER_MODE"] = 1;
                    // m + rows is the position of the block's last row plus one; the merge below
                    // looks it up as m + 1.
                    row["SUMMATOR_IDX"] = m + rows;
                    row["SUMMATOR_ORDER"] = order;
                    m += rows;
                    order++;
                    newResult.Rows.Add(row.ItemArray);
                }
            }
            {
                var finResult = new DataTable();
                finResult = m_resultTable.Clone();
                // After each result row m, the subtotals whose block ends at m are inserted. They
                // are selected ORDER DESC and walked from the end, so they come out in ascending
                // ORDER, deepest level first. For example, grouping year and dept over rows
                // (2020,A), (2020,B), (2021,A) gives: row0, a dept subtotal; row1, a dept
                // subtotal, then the 2020 subtotal; row2, a dept subtotal, then the 2021 subtotal.
                for (int m = 0; m < rowsCount; m++)
                {
                    finResult.Rows.Add(m_resultTable.Rows[m].ItemArray); // добавляем группу самого верхнего уровня
                    string ff = "SUMMATOR_IDX=" + Convert.ToString(m + 1);
                    DataRow[] rows = newResult.Select(ff, "SUMMATOR_ORDER DESC");
                    if (rows.Length != 0)
                    {
                        for (int i = rows.Length - 1; i >= 0; i--)
                        {
                            DataRow rw = finResult.NewRow();
                            rw = rows[i];
                            finResult.Rows.Add(rw.ItemArray);
                        }
                    }
                }
                m_resultTable = finResult;
            }
        }

        DataRow TotalRow()
        {
            DataRow average = null;
            // An empty source returns null, and Analize then adds no total row.
            if (m_summatorTable.Rows.Count > 0)
            {
                average = m_resultTable.NewRow();

                int sumNum = Convert.ToInt32(m_summatorTable.Compute("Count(SUMMATOR_ROWIDX)", ""));
                average["SUMMATOR_COUNT"] = sumNum;
                // summator_picter_mode marks the row kind: 0 for a group row, 1 for a subtotal and
                // 2 for the grand total.
                average["SUMMATOR_PICTER_MODE"] = 2;

                foreach (string col in m_columnsSumma)
                {
                    string clmName = col.Substring(0, col.Length - 6);
                    object sumObj = m_summatorTable.Compute($"Sum({clmName})", "");
                    decimal sum = sumObj == null || sumObj == DBNull.Value ? 0 : Convert.ToDecimal(sumObj);
                    average[col] = sum;
                }
            }
            return average;
        }

        /// <summary>
        /// Joins one equality term per column with AND, choosing the literal form from the
        /// lowercase DataType name, such as "system.int32". For example, year Int32 2020 and dept
        /// String "A" give "year=2020 AND dept='A'". The substring "int" also matches the other
        /// integer type names.
        /// </summary>
        string getFilter(ArrayList columns, DataTable table, DataRow row)
        {
            var sb = new StringBuilder();
            
            foreach (string col in columns)
            {
                string type = table.Columns[col].DataType.ToString().ToLower();
                object val = row[col];

                if (val == null || val == DBNull.Value)
                {
                    // A null date matches only null; a null text also matches '', and any other
                    // null also matches 0.
                    if (type.ToLower().IndexOf("datetime") != -1)
                        sb.AppendFormat("({0} is null) AND ", col);
                    else
                        if (type.ToLower().IndexOf("string") == -1)
                            sb.AppendFormat("({0} is null OR {0}='0') AND ", col);
                        else
                            sb.AppendFormat("({0} is null OR {0}='') AND ", col);
                }
                else
                {
                    if (type.IndexOf("string") != -1 || type.IndexOf("datetime") != -1)
                    {
                        // String and datetime values are compared as quoted text after apostrophes
                        // are dropped.
                        val = val.ToString().Replace("'", "");
                        sb.AppendFormat("{0}='{1}' AND ", col, val);
                    }
                    else
                    {
                        if (type.IndexOf("int") != -1 || type.IndexOf("decimal") != -1)
                            sb.AppendFormat("{0}={1} AND ", col, val.ToString().Replace(',', '.'));
                        else if (type.IndexOf("double") != -1)
                            sb.AppendFormat("{0}={1} AND ", col, ((double)val).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                        else
                        {
                            // Other non-null types add no term and do not narrow the filter.
                            if (type.IndexOf("bool") != -1)
                                sb.AppendFormat("{0}={1} AND ", col, val);
                        }
                    }
                }
            }

            // The trailing " AND " (five characters) is cut. An empty result narrows nothing, so
            // Select or Compute with "" matches all rows.
            if (sb.Length > 0)
                return sb.ToString().Substring(0, sb.ToString().Length - 5);

            return "";
        }
        #endregion
    }
}
