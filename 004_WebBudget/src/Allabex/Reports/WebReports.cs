/*
 * Loads report data and filter lists for ASP.NET pages and reshapes that data for Infragistics
 * grids and line charts. The filter methods read a file from the Filters folder under the current
 * request's directory, three lines per entry, and fill either a DropDownList or a DataTable. The
 * data methods call ExecuteWebReport through SmartServiceHelper and deserialize the reply. They
 * bind its query_result table to a grid and then keep, caption, scale or group its columns. The
 * Transform methods pivot one bound grid into another, turning distinct values of one column into
 * output columns, and DrawChart turns each grid row into a line series.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using System.Web.UI.WebControls;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.WebUI.UltraWebChart;
using Infragistics.UltraChart.Data.Series;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using Allabex.Core.Utils;

namespace Allabex.Reports
{
    /// <summary>
    /// Every member is static and works only on the grids, lists and arguments passed in, so
    /// nothing is shared between calls.
    /// </summary>
    public class WebReports
    {
        /// <summary>
        /// Дескриптор для информации фильтра
        /// </summary>
        private struct FilterInfo
        {
            /// <summary>
            /// Display text of a filter entry, taken from the first of its three lines.
            /// </summary>
            public string name;
            /// <summary>
            /// Item value, taken from the second line.
            /// </summary>
            public string value;
            /// <summary>
            /// Taken from the third line; the parent overload of GetFilter compares against it.
            /// </summary>
            public string parent;
        }
        /// <summary>
        /// Дескриптор для информации о колонки
        /// </summary>
        public struct ColumnInfo
        {
            /// <summary>
            /// In the colsDict overload of GetDataInTable an empty caption also leaves the bound
            /// format and width unchanged, because all three settings are gated on this field.
            /// </summary>
            public string capution;
            /// <summary>
            /// Format string copied to the grid column's Format property.
            /// </summary>
            public string format;
            /// <summary>
            /// Only "double" is recognised by the switches below; it unboxes the cell as a double.
            /// </summary>
            public string dataType;
            /// <summary>
            /// Divisor for numeric cells; for example, 1500000 with scale 1000 becomes 1500. Only
            /// TransformRowsToCol1 skips division when it is 0; elsewhere a double divided by 0
            /// gives Infinity or NaN.
            /// </summary>
            public int scale;
            public int width;
            /// <summary>
            /// When true, GetDataInTable rewrites this column's cells in place, divided by scale.
            /// </summary>
            public bool transfToformat;
            public HorizontalAlign align;
        }
        public struct HeadsInfo
        {
            public string capution;
            public int width;
        }
        /// <summary>
        /// Получение пути к фильтрам
        /// </summary>
        public static string GetPatchFilters()
        {
            // MapPath("") resolves the physical folder of the current request, so the result
            // depends on the calling page and needs HttpContext.Current to be set; the trailing
            // backslash lets a file name be appended directly.
            return HttpContext.Current.Server.MapPath("") + "\\Filters\\";
        }
        /// <summary>
        /// Получение таблицы по файлу фильтра
        /// </summary>
        public static DataTable GetFilterInTable(string filterName)
        {
            // Rows.Add(object[]) fills columns by position, so the first line of each entry lands
            // in value, the second in name and the third in parent.
            DataTable table = new DataTable();
            table.Columns.Add("value");
            table.Columns.Add("name");
            table.Columns.Add("parent");
            try
            {
                // The file is read with the Windows-1251 code page, and each entry occupies
                // exactly three consecutive lines.
                StreamReader sReader = new StreamReader(GetPatchFilters() + filterName + ".xml", System.Text.Encoding.GetEncoding("windows-1251"));
                string line = "";
                string[] attr = new string[3];

                while (!sReader.EndOfStream)
                {
                    // Each Substring strips fixed-length text from both ends. The first line loses
                    // 6 leading and 7 trailing characters, so a 20-character line yields
                    // characters 6 to 12. A line shorter than 13 characters throws, and so does a
                    // file ending mid-entry, because ReadLine then returns null.
                    line = sReader.ReadLine(); attr[0] = line.Substring(6, line.Length - 13);
                    // Second line: 7 leading and 8 trailing characters are removed.
                    line = sReader.ReadLine(); attr[1] = line.Substring(7, line.Length - 15);
                    // Third line: 8 leading and 9 trailing characters are removed.
                    line = sReader.ReadLine(); attr[2] = line.Substring(8, line.Length - 17);
                    // Rows.Add copies the array's values into a new row, so overwriting attr on
                    // the next pass does not alter earlier rows.
                    table.Rows.Add(attr);
                }
                sReader.Close();
            }
            catch (Exception)
            {
                // Any failure, including a missing file, a short line or a truncated entry, yields
                // null rather than a table, so callers have to test for null.
                return null;
            }
            return table;
        }
        /// <summary>
        /// Получить фильтр
        /// </summary>
        public static bool GetFilter(string filterName, DropDownList drList)
        {
            try
            {
                // The list is cleared before reading, so after a failure it keeps whatever entries
                // were added before the exception.
                drList.Items.Clear();
                List<FilterInfo> filterList = new List<FilterInfo>();
                StreamReader sReader = new StreamReader(GetPatchFilters() + filterName + ".xml", System.Text.Encoding.GetEncoding("windows-1251"));
                string line = "";
                FilterInfo finfo = new FilterInfo();
                while (!sReader.EndOfStream)
                {
                    // Same three-line layout as GetFilterInTable, but here the first line becomes
                    // the item text and the second its value.
                    line = sReader.ReadLine(); finfo.name = line.Substring(6, line.Length - 13);
                    line = sReader.ReadLine(); finfo.value = line.Substring(7, line.Length - 15);
                    line = sReader.ReadLine(); finfo.parent = line.Substring(8, line.Length - 17);
                    drList.Items.Add(new ListItem(finfo.name, finfo.value));
                }
                sReader.Close();
            }
            catch (Exception)
            {
                // Returns false for any exception raised while opening or parsing the file.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as the two-argument overload, except that when setEmrty is true one extra item is
        /// placed first, with empty as its text and a fixed string as its value.
        /// </summary>
        public static bool GetFilter(string filterName, DropDownList drList, bool setEmrty, string empty)
        {
            try
            {
                drList.Items.Clear();
                List<FilterInfo> filterList = new List<FilterInfo>();
                StreamReader sReader = new StreamReader(GetPatchFilters() + filterName + ".xml", System.Text.Encoding.GetEncoding("windows-1251"));
                string line = "";
                FilterInfo finfo = new FilterInfo();
                if (setEmrty)
                    drList.Items.Add(new ListItem(empty, "Все"));
                while (!sReader.EndOfStream)
                {
                    line = sReader.ReadLine(); finfo.name = line.Substring(6, line.Length - 13);
                    line = sReader.ReadLine(); finfo.value = line.Substring(7, line.Length - 15);
                    line = sReader.ReadLine(); finfo.parent = line.Substring(8, line.Length - 17);
                    drList.Items.Add(new ListItem(finfo.name, finfo.value));
                }
                sReader.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Получить фильтр
        /// </summary>
        public static bool GetFilter(string filterName, DropDownList drList, string parent)
        {
            try
            {
                drList.Items.Clear();
                List<FilterInfo> filterList = new List<FilterInfo>();
                StreamReader sReader = new StreamReader(GetPatchFilters() + filterName + ".xml", System.Text.Encoding.GetEncoding("windows-1251"));
                string line = "";
                FilterInfo finfo = new FilterInfo();
                while (!sReader.EndOfStream)
                {
                    line = sReader.ReadLine(); finfo.name = line.Substring(6, line.Length - 13);
                    line = sReader.ReadLine(); finfo.value = line.Substring(7, line.Length - 15);
                    line = sReader.ReadLine(); finfo.parent = line.Substring(8, line.Length - 17);
                    // Case-sensitive string equality decides which entries are added. If none
                    // match, the list is left empty and the method still returns true.
                    if (parent == finfo.parent)
                        drList.Items.Add(new ListItem(finfo.name, finfo.value));
                }
                sReader.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Получение данных отчёта
        /// </summary>
        public static bool GetData(CommandArguments args, UltraWebGrid dataT)
        {
            // The service method is identified by assembly, type and method name; args are
            // forwarded as given and the reply arrives as serialized bytes.
            byte[] result = SmartServiceHelper.ExecuteServiceCommand("Allabex.DWH.DomainObjects, Version=1.0.0.1056, Culture=neutral, PublicKeyToken=null", "Allabex.DWH.DomainObjects.DWHReportingHelper", "ExecuteWebReport", false, args);
            // The deserialized object is cast to ServiceResult. Its error flag and result decide
            // success, and result is then treated as a DataSet that holds a table named
            // query_result.
            ServiceResult sresult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(DataSet));
            if (!sresult.error && sresult.result != null)
            {
                
                    // DataSet.Tables returns null when no table has that name.
                    dataT.DataSource = ((DataSet)sresult.result).Tables["query_result"];
                    dataT.DataBind();
                
            }
            else
                return false;
            // An empty result counts as failure, so false covers both a service error and a query
            // that returned no rows or no columns.
            if (dataT.Rows.Count == 0 || dataT.Columns.Count == 0)
                return false;
            return true;

        }
        /// <summary>
        /// Получить данные для таблиц
        /// </summary>
        public static bool GetDataInTable(CommandArguments args, UltraWebGrid dataTable, Hashtable hashColumns)
        {
            dataTable.Clear();
            byte[] result = SmartServiceHelper.ExecuteServiceCommand("Allabex.DWH.DomainObjects, Version=1.0.0.1056, Culture=neutral, PublicKeyToken=null", "Allabex.DWH.DomainObjects.DWHReportingHelper", "ExecuteWebReport", false, args);
            ServiceResult sresult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(DataSet));
            if (!sresult.error && sresult.result != null)
            {
                    dataTable.DataSource = ((DataSet)sresult.result).Tables["query_result"];
                    dataTable.DataBind();
            }
            else
                return false;
            // Unlike GetData, zero rows still returns true here; only a result with no columns
            // fails.
            if (dataTable.Columns.Count == 0)
                return false;
            // Columns to drop are marked with 1 while captions are applied, so captions use the
            // original indices before any removal shifts them.
            int[] colsForDelete = new int[dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                // Hashtable compares boxed keys by value, so column i is kept only when the caller
                // used int keys; keys of another numeric type do not match.
                if (hashColumns.ContainsKey(i))
                {
                    dataTable.Columns[i].Header.Caption = hashColumns[i].ToString();
                }
                else
                    colsForDelete[i] = 1;
            }
            // k counts the columns already removed, and each removal shifts later columns left by
            // one. For example, with five columns and keys 0 and 2, removals happen at 1, then
            // 3-1=2, then 4-2=2, leaving original columns 0 and 2.
            int k = 0;
            for (int i = 0; i < colsForDelete.Length; i++)
            {
                if (colsForDelete[i] > 0)
                {
                    dataTable.Columns.RemoveAt(i - k);
                    k++;
                }
            }
            return true;
        }
        /// <summary>
        /// Получить данные для таблиц
        /// </summary>
        public static bool GetDataInTable(CommandArguments args, UltraWebGrid dataTable, Dictionary<int, ColumnInfo> colsDict)
        {
            dataTable.Clear();
            byte[] result = SmartServiceHelper.ExecuteServiceCommand("Allabex.DWH.DomainObjects, Version=1.0.0.1056, Culture=neutral, PublicKeyToken=null", "Allabex.DWH.DomainObjects.DWHReportingHelper", "ExecuteWebReport", false, args);
            ServiceResult sresult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(DataSet));
            if (!sresult.error && sresult.result != null)
            {

                dataTable.DataSource = ((DataSet)sresult.result).Tables["query_result"];
                dataTable.DataBind();
            }
            else
                return false;
            if (dataTable.Columns.Count == 0)
                return false;
            int[] colsForDelete = new int[dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                if (colsDict.ContainsKey(i))
                {
                    // Scaling runs over every bound row before the headers are touched. For
                    // dataType "double", each non-null cell is unboxed and divided by scale, so
                    // 2500000 / 1000 = 2500. A cell that is not a boxed double throws
                    // InvalidCastException, which this method does not catch.
                    if (colsDict[i].transfToformat)
                        for (int j = 0; j < dataTable.Rows.Count; j++)
                        {
                            object ob = null;
                            if (dataTable.Columns.Count > i)
                                ob = dataTable.Rows[j].Cells[i].Value;
                            if (ob != null)
                            {
                                switch (colsDict[i].dataType)
                                {
                                    case "double":
                                        {
                                            ob = (double)ob / colsDict[i].scale;
                                            break;
                                        }
                                }
                                // Other dataType values fall through the switch, and the cell
                                // value is written back unchanged.
                                dataTable.Rows[j].Cells[i].Value = ob;
                            }
                        }
                    if (colsDict[i].capution != "")
                        dataTable.Columns[i].Header.Caption = colsDict[i].capution;
                    if (colsDict[i].capution != "")
                        dataTable.Columns[i].Format = colsDict[i].format;
                    if (colsDict[i].capution != "")
                        dataTable.Columns[i].Width = colsDict[i].width;
                    // Alignment is applied to every kept column, whatever its caption.
                    dataTable.Columns[i].CellStyle.HorizontalAlign = colsDict[i].align;
                }
                else
                    colsForDelete[i] = 1;
            }
            // Same shifted-index removal as the Hashtable overload.
            int k = 0;
            for (int i = 0; i < colsForDelete.Length; i++)
            {
                if (colsForDelete[i] > 0)
                {
                    dataTable.Columns.RemoveAt(i - k);
                    k++;
                }
            }
            return true;
        }
        /// <summary>
        /// Получить данные для таблиц
        /// </summary>
        public static bool GetDataInTableSum(CommandArguments args, UltraWebGrid dataTable, Dictionary<int, ColumnInfo> colsDict, int indSumColName, int indSumColPos)
        {
            dataTable.Clear();
            byte[] result = SmartServiceHelper.ExecuteServiceCommand("Allabex.DWH.DomainObjects, Version=1.0.0.1056, Culture=neutral, PublicKeyToken=null", "Allabex.DWH.DomainObjects.DWHReportingHelper", "ExecuteWebReport", false, args);
            // Raw query rows go into a temporary grid. dataTable is built by hand from the
            // colsDict columns plus bold group header rows, and is not bound.
            UltraWebGrid dataT = new UltraWebGrid();
            ServiceResult sresult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(DataSet));
            if (!sresult.error && sresult.result != null)
            {
                dataT.DataSource = ((DataSet)sresult.result).Tables["query_result"];
                dataT.DataBind();
            }

            else
                return false;
            if (dataT.Columns.Count == 0)
                return false;

            int k = 0;
            // Captions are assigned in the order colsDict enumerates its keys, while cells are
            // later filled by ascending source index. The two line up when the keys enumerate in
            // ascending order.
            foreach (int key in colsDict.Keys)
            {
                ColumnInfo cInfo = colsDict[key];
                dataTable.Columns.Add(cInfo.capution);
                if (cInfo.capution != "")
                    dataTable.Columns[k].Header.Caption = cInfo.capution;
                // Format has its own non-empty test here, unlike GetDataInTable; width and
                // alignment are always applied.
                if (cInfo.format != "")
                    dataTable.Columns[k].Format = cInfo.format;
                dataTable.Columns[k].Width = cInfo.width;
                dataTable.Columns[k].CellStyle.HorizontalAlign = cInfo.align;
                k++;
            }
            int j = dataTable.Columns.Count - 1;
            string lastCol = "";
            // Running sums for three consecutive source columns starting at indSumColPos, stored
            // at index j - indSumColPos. A fourth summed column would index past the array and
            // throw.
            double[] vals = new double[3];
            // nextRow is the index of the current group's header row, which later receives that
            // group's totals; newind is the index the next added row will take.
            int nextRow = 0;
            int newind = 0;
            // For example, with group values A, A, B: row 0 is header A, rows 1 and 2 hold A's
            // data, row 3 is header B and row 4 holds B's data. A's totals go into row 0 when B
            // starts, and B's totals go into row 3 after the loop.
            for (int i = 0; i < dataT.Rows.Count; i++)
            {
                // A group starts whenever this value differs from the previous row's, so input
                // must arrive grouped by indSumColName. A null cell here throws on ToString.
                string toCur = dataT.Rows[i].Cells[indSumColName].Value.ToString();
                if (lastCol != toCur)
                {
                    dataTable.Rows.Add();
                    dataTable.Rows[newind].Cells[0].Value = toCur;
                    dataTable.Rows[newind].Cells[0].Style.Font.Bold = true;
                    lastCol = toCur;
                    // Totals for a group are written into its header row when the next group
                    // starts; the last group's totals are written after the loop.
                    if (newind != 0)
                    {
                        int j1 = 1;
                        foreach (double val in vals)
                        {
                            double v = val;
                            // The values written are the sums accumulated over the group's rows.
                            dataTable.Rows[nextRow].Cells[j1].Value = v;
                            dataTable.Rows[nextRow].Cells[j1++].Style.Font.Bold = true;
                        }
                    }
                  nextRow=newind;
                    newind++;
                }
                dataTable.Rows.Add();
                k = 0;
                for (j = 0; j < dataT.Columns.Count; j++)
                {
                    if (colsDict.ContainsKey(j))
                    {
                        // k tracks the output column and advances only for source columns that
                        // colsDict keeps.
                        dataTable.Rows[newind].Cells[k].Value = dataT.Rows[i].Cells[j].Value;
                        k++;
                        // The first data row of a group sits directly after its header, so sums
                        // are zeroed there before adding. By then the previous group's totals have
                        // already been written to its header.
                        if (j >= indSumColPos && newind == nextRow + 1)
                            vals[j - indSumColPos] = 0;
                        // Summed cells are unboxed as double, so a null or non-double value in
                        // those columns throws.
                        if (j >= indSumColPos)
                            vals[j - indSumColPos] += (double)dataT.Rows[i].Cells[j].Value;
                    }

                }
                newind++;
            }
            // Writes the last group's sums into cells 1 to 3 of its header row, whatever
            // indSumColPos is.
            if (newind != 0)
            {
                int j1 = 1;
                foreach (double val in vals)
                {
                    dataTable.Rows[nextRow].Cells[j1].Value = val;
                    dataTable.Rows[nextRow].Cells[j1++].Style.Font.Bold = true;
                }
            }
            dataT.Dispose();
            return true;
        }
        /// <summary>
        /// Получение колонок
        /// </summary>
        public static string[] GetColumns(UltraWebGrid dataTable, int indCol)
        {
            // The Hashtable only records which values were seen. The order comes from the string
            // built alongside it, so values come back in the order they first appear.
            Hashtable hashCols = new Hashtable();
            string s = "";
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                if (!hashCols.ContainsKey(dataTable.Rows[i].Cells[indCol].Value.ToString()))
                {
                    hashCols.Add(dataTable.Rows[i].Cells[indCol].Value.ToString(), 1);
                    // Values are joined with '²' as a separator, so a value containing that
                    // character comes back as several entries; a null cell throws on ToString.
                    s += dataTable.Rows[i].Cells[indCol].Value.ToString() + '²';
                }
            }
            // With no rows s is empty and an empty array is returned.
            if (s.Length == 0)
                return new string[0];
            // Removes the trailing separator so Split produces no empty last entry.
            s = s.Substring(0, s.Length - 1);
            string[] resStr = new string[hashCols.Count];
            resStr = s.Split('²');
            return resStr;
        }
        /// <summary>
        /// Получить данные для таблиц
        /// </summary>
        public static bool GetAllDataInTable(CommandArguments args, UltraWebGrid dataTable)
        {
            dataTable.Clear();
            byte[] result = SmartServiceHelper.ExecuteServiceCommand("Allabex.DWH.DomainObjects, Version=1.0.0.1056, Culture=neutral, PublicKeyToken=null", "Allabex.DWH.DomainObjects.DWHReportingHelper", "ExecuteWebReport", false, args);
            ServiceResult sresult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(DataSet));
            if (!sresult.error && sresult.result != null)
            {
                dataTable.DataSource = ((DataSet)sresult.result).Tables["query_result"];
                dataTable.DataBind();
            }

            else
                return false;
            // Same check as GetData: no rows or no columns returns false.
            if (dataTable.Rows.Count == 0 || dataTable.Columns.Count == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Преобразовать таблицу строки в столбец
        /// </summary>
        public static bool TransformRowsToCol(int indCol, int indRow, int indValue, UltraWebGrid inDataTable, UltraWebGrid outDataTable)
        {
            // The output grid is rebuilt from scratch. Column 0 holds the row key under a fixed
            // caption, and each distinct indCol value becomes a column from index 1 on, in
            // first-appearance order, using its text as both key and caption.
            outDataTable.ResetColumns();
            outDataTable.ResetRows();
            Hashtable hashCols = new Hashtable();
            int colIndex = 1;
            outDataTable.Columns.Add("Строка");
            int i;
            for (i = 0; i < inDataTable.Rows.Count; i++)
            {
                if (!hashCols.ContainsKey(inDataTable.Rows[i].Cells[indCol].Value.ToString()))
                {
                    hashCols.Add(inDataTable.Rows[i].Cells[indCol].Value.ToString(), colIndex++);
                    outDataTable.Columns.Add(inDataTable.Rows[i].Cells[indCol].Value.ToString(), inDataTable.Rows[i].Cells[indCol].Value.ToString());
                }
            }
            // Row 0 is read up front, so an empty input grid throws here.
            string row = inDataTable.Rows[0].Cells[indRow].Value.ToString();
            outDataTable.Rows.Add();
            outDataTable.Rows[0].Cells[0].Value = row;
            string cur = "";
            int k = 0;
            for (i = 0; i < inDataTable.Rows.Count; i++)
            {
                cur = inDataTable.Rows[i].Cells[indRow].Value.ToString();
                // A new output row starts only when the indRow value differs from the previous
                // input row, so input must be grouped by that column; a key that reappears later
                // gets a second output row.
                if (row != cur)
                {
                    k++;
                    row = cur; outDataTable.Rows.Add(); outDataTable.Rows[k].Cells[0].Value = row; cur = "";
                }
                // Each value lands where its row key meets its column value and is stored as text.
                // Missing combinations stay empty and a repeated pair keeps the last value; for
                // example, (r1,c1,5), (r1,c2,7), (r2,c1,3) gives rows r1|5|7 and r2|3|empty.
                int ind = (int)hashCols[inDataTable.Rows[i].Cells[indCol].Value.ToString()];
                outDataTable.Rows[k].Cells[ind].Value = inDataTable.Rows[i].Cells[indValue].Value.ToString();
            }
            return true;
        }

        /// <summary>
        /// Преобразовать таблицу строки в столбец
        /// </summary>
        public static bool TransformRowsToCol1(int indCol, int indRow, Hashtable hashColumns, Dictionary<int, ColumnInfo> colsDict, UltraWebGrid inDataTable, UltraWebGrid outDataTable)
        {
            // Only rows are reset, so outDataTable must already have its columns; hashColumns maps
            // each indCol value to the first output column of that value's block.
            outDataTable.ResetRows();
            string row = inDataTable.Rows[0].Cells[indRow].Value.ToString();
            outDataTable.Rows.Add();
            outDataTable.Rows[0].Cells[0].Value = row;
            string cur = "";
            int c = 0;
            for (int i = 0; i < inDataTable.Rows.Count; i++)
            {
                cur = inDataTable.Rows[i].Cells[indRow].Value.ToString();
                if (row != cur)
                {
                    c++;
                    row = cur; outDataTable.Rows.Add(); outDataTable.Rows[c].Cells[0].Value = row; cur = "";
                }
                // A value missing from hashColumns yields null, and the int cast then throws
                // NullReferenceException.
                int indMin = (int)hashColumns[inDataTable.Rows[i].Cells[indCol].Value.ToString()];
                int j = 0;
                // Each colsDict entry fills the next column of the block, at indMin + j, in the
                // order colsDict yields its keys; a source index beyond the input's columns leaves
                // that cell null.
                foreach (int ind in colsDict.Keys)
                {
                    object ob = null;
                    if (inDataTable.Columns.Count > ind)
                        ob = inDataTable.Rows[i].Cells[ind].Value;
                    if (ob != null)
                    {
                        switch (colsDict[ind].dataType)
                        {
                            case "double":
                                {
                                    ob = (double)ob;
                                    break;
                                }
                        }
                        // Division happens only for a non-zero scale, and it unboxes ob as double,
                        // so a non-double value throws only in that case.
                        if (colsDict[ind].scale != 0)
                            ob = (double)ob / colsDict[ind].scale;
                    }
                    outDataTable.Rows[c].Cells[indMin + j].Value = ob;
                    j++;
                }
            }
            return true;
        }
        /// <summary>
        /// Преобразовать таблицу строки в столбец
        /// </summary>
        public static bool TransformRowsToCol(int indCol, int indRow, Dictionary<int, ColumnInfo> colsDict, UltraWebGrid inDataTable, UltraWebGrid outDataTable)
        {
            // Columns are kept, and each distinct indCol value must already exist as a column key
            // in outDataTable; that column's index becomes the start of the value's block of
            // cells.
            outDataTable.ResetRows();
            Hashtable hashCols = new Hashtable();
            for (int i = 0; i < inDataTable.Rows.Count; i++)
            {
                if (!hashCols.ContainsKey(inDataTable.Rows[i].Cells[indCol].Value.ToString()))
                {
                    string curKey=inDataTable.Rows[i].Cells[indCol].Value.ToString();
                    // FromKey looks the column up by key, so the grid's column keys must match the
                    // cell text exactly.
                    hashCols.Add(curKey, outDataTable.Columns.Band.Columns.FromKey(curKey).Index);
                }
            }
            string row = inDataTable.Rows[0].Cells[indRow].Value.ToString();
            outDataTable.Rows.Add();
            outDataTable.Rows[0].Cells[0].Value = row;
            string cur = "";
            int k = 0;
            for (int i = 0; i < inDataTable.Rows.Count; i++)
            {
                cur = inDataTable.Rows[i].Cells[indRow].Value.ToString();
                if (row != cur)
                {
                    k++;
                    row = cur; outDataTable.Rows.Add(); outDataTable.Rows[k].Cells[0].Value = row; cur = "";
                }
                int ind = (int)hashCols[inDataTable.Rows[i].Cells[indCol].Value.ToString()];
                int j = 0;
                foreach (int curInd in colsDict.Keys)
                {
                    object ob = null;
                    if (inDataTable.Columns.Count > curInd)
                        ob = inDataTable.Rows[i].Cells[curInd].Value;
                    if (ob != null)
                    {
                        switch (colsDict[curInd].dataType)
                        {
                            case "double":
                                {
                                    ob = (double)ob;
                                    break;
                                }
                        }
                        // Division by scale is unconditional here, so a scale of 0 gives Infinity
                        // or NaN.
                        ob = (double)ob / colsDict[curInd].scale;
                        // The second colsDict entry of each block gets an arrow background: up for
                        // positive values, down for negative ones, and none for zero or null.
                        if (j == 1)
                        {
                            if ((double)ob > 0)
                                outDataTable.Rows[k].Cells[ind + j].Style.BackgroundImage = "~/images/arrowup.png";
                            else if ((double)ob < 0)
                                outDataTable.Rows[k].Cells[ind + j].Style.BackgroundImage = "~/images/arrowdown.png";
                        }
                    }
                    outDataTable.Rows[k].Cells[ind + j].Value = ob;
                    j++;
                }
            }
            return true;
        }
        /// <summary>
        /// Разделение строки
        /// </summary>
        public static string SetInStrTransfofLine(string line, int size)
        {
            // Wraps line into pieces of at most size characters joined by CR LF. Each break falls
            // at the last space inside the current size-wide window, and that space is dropped.
            // For example, "hello world foo" with size 8 becomes "hello", "world" and "foo".
            string s = "";
            int i = 0;
            while (line.Length >= i + size)
            {
                int l = line.Substring(i, size).LastIndexOf(' ');
                if (l == -1)
                    l = line.Length - i + size > 0 ? size : line.Length - i + size;
                s = s + line.Substring(i, l) + "\r\n";
                i += l + 1;
            }
            // The remainder, shorter than size, is appended without a trailing line break.
            if (i <= line.Length)
                s = s + line.Substring(i);
            return s;
        }
        /// <summary>
        /// Преобразовать таблицу строки в столбец
        /// </summary>
        public static bool TransformRowsToColTest(int indCol, int[] indRows, Hashtable hashColumns, Dictionary<int, ColumnInfo> colsDict, UltraWebGrid inDataTable, UltraWebGrid outDataTable)
        {
            // Works like TransformRowsToCol1, but the row key spans several columns: each indRows
            // column is copied into the leading output cells, and their texts are concatenated for
            // grouping.
            outDataTable.ResetRows();
            string row = "";
            outDataTable.Rows.Add();
            int ip = 0;
            foreach (int ii in indRows)
            {
                outDataTable.Rows[0].Cells[ip++].Value = inDataTable.Rows[0].Cells[ii].Value.ToString();
                // The texts are joined without a separator, so "ab" + "c" and "a" + "bc" compare
                // equal and fall into one output row.
                row += inDataTable.Rows[0].Cells[ii].Value.ToString();
            }
            string cur = "";
            int k = 0;
            for (int i = 0; i < inDataTable.Rows.Count; i++)
            {
                ip = 0;
                cur = "";
                foreach(int ii in indRows)
                    cur += inDataTable.Rows[i].Cells[ii].Value.ToString();
                if (row != cur)
                {
                    k++;
                    row = cur; outDataTable.Rows.Add();
                    ip = 0;
                    foreach (int ii in indRows)
                        outDataTable.Rows[k].Cells[ip++].Value = inDataTable.Rows[i].Cells[ii].Value.ToString();
                    cur = "";
                }
                // hashColumns gives the block start for this indCol value, as in
                // TransformRowsToCol1; a missing value throws on the int cast.
                int ind = (int)hashColumns[inDataTable.Rows[i].Cells[indCol].Value.ToString()];
                int j = 0;
                foreach (int curInd in colsDict.Keys)
                {
                    object ob = null;
                    if (inDataTable.Columns.Count > curInd)
                        ob = inDataTable.Rows[i].Cells[curInd].Value;
                    if (ob != null)
                    {
                        switch (colsDict[curInd].dataType)
                        {
                            case "double":
                                {
                                    ob = (double)ob;
                                    break;
                                }
                        }
                        // Scale is applied unconditionally and no arrow styling is set.
                        ob = (double)ob / colsDict[curInd].scale;
                    }
                    outDataTable.Rows[k].Cells[ind + j].Value = ob;
                    j++;
                }
            }
            return true;
        }
        /// <summary>
        /// Нарисовать график
        /// </summary>
        public static bool DrawChart(UltraWebGrid dataTable, UltraChart dataChart, int chartInd, int yInd, int diffY, string[] headS, double scale)
        {

            // Every grid row becomes one line series labelled with the text of its chartInd cell;
            // its points come from every diffY-th column starting at yInd.
            dataChart.ResetData();
            double val = 0;
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                int ind = 0;
                NumericSeries ChartDataPointsVolume = new NumericSeries();
                ChartDataPointsVolume.Label = dataTable.Rows[i].Cells[chartInd].Text;
                for (int j = yInd; j < dataTable.Columns.Count; j += diffY)
                {
                    bool isEmptyValue = false;
                    // A null cell becomes an empty point with value 0, and the DontPlot null
                    // handling set below leaves a gap there rather than plotting zero.
                    if (dataTable.Rows[i].Cells[j].Value == null)
                    {
                        val = 0;
                        isEmptyValue = true;
                    }
                    else
                        val = (double)dataTable.Rows[i].Cells[j].Value * scale;
                    // headS supplies the point labels in order and must hold at least as many
                    // entries as there are points per row.
                    ChartDataPointsVolume.Points.Add(new NumericDataPoint(val, headS[ind++], isEmptyValue));
                }
                // A row adds no series when it yields no points, which happens when yInd is at or
                // past the last column.
                if (ChartDataPointsVolume.Points.Count > 0)
                    dataChart.LineChart.ChartComponent.Series.Add(ChartDataPointsVolume);
            }
            // The X range uses integer division. For example, 10 columns with yInd 1 and diffY 3
            // give points at 1, 4 and 7, and RangeMax is 9 / 3 = 3. diffY must be positive for the
            // loop above to end.
            dataChart.Axis.X.RangeMax = (dataTable.Columns.Count - yInd) / diffY;
            dataChart.Axis.X.TickmarkInterval = 0;
            dataChart.LineChart.NullHandling = Infragistics.UltraChart.Shared.Styles.NullHandling.DontPlot;
            return true;
        }


    }
}
