/*
 * ConvertToDataSet walks each worksheet's rows and cells in document order, and ReadIndex resolves
 * the optional Index attribute that lets a row or cell skip positions. Every problem goes through
 * AddError, which both counts and logs it, and a single error makes the whole result null.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace Allabex.CellConvert
{
    /// <summary>
    /// Чтение файла шаблона (книга Excel в формате XML Spreadsheet 2003) в DataSet: лист -> таблица
    /// с именем листа, строка листа -> строка таблицы, ячейка -> столбец с буквенным именем (A, B, ...).
    /// Ошибки разбора копятся в Errors; при ошибках результат null.
    /// </summary>
    public class CellConvert
    {
        /// <summary>
        /// Both the XPath prefix and the Name and Index attributes are namespace-qualified, so
        /// lookups without this namespace find nothing.
        /// </summary>
        private const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
        private readonly StringBuilder errors = new StringBuilder();

        public int ErrorsCount { get; private set; }

        public string Errors
        {
            get { return errors.ToString(); }
        }

        /// <summary>Буквенное имя столбца по номеру с 1: 1 -> A, 27 -> AA.</summary>
        public static string ColumnName(int index)
        {
            string name = "";
            // Bijective base 26; for example, 28 gives (27 % 26 = 1) 'B', then index becomes 27 /
            // 26 = 1, giving 'A', for "AB". Zero or a negative index gives "".
            for (; index > 0; index = (index - 1) / 26)
                name = (char)('A' + (index - 1) % 26) + name;
            return name;
        }

        public DataSet ConvertToDataSet(string fileName)
        {
            // Пути приходят с разделителем Windows.
            if (Path.DirectorySeparatorChar != '\\')
                fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
            XmlDocument doc = new XmlDocument();
            try
            {
                // Only XmlException is caught here; a missing or unreadable file throws out of the
                // method.
                doc.Load(fileName);
            }
            catch (XmlException ex)
            {
                AddError(string.Format("Файл {0} не является книгой XML: {1}", fileName, ex.Message));
                return null;
            }
            XmlNamespaceManager nm = new XmlNamespaceManager(doc.NameTable);
            nm.AddNamespace("ss", ss);
            XmlNodeList sheets = doc.SelectNodes("/ss:Workbook/ss:Worksheet", nm);
            if (sheets.Count == 0)
            {
                AddError(string.Format("В файле {0} нет листов", fileName));
                return null;
            }
            DataSet ds = new DataSet(Path.GetFileNameWithoutExtension(fileName));
            foreach (XmlElement sheet in sheets)
            {
                // Sheet names become table names, so two sheets with the same name make Add throw.
                DataTable dt = ds.Tables.Add(sheet.GetAttribute("Name", ss));
                int r = 0;
                foreach (XmlElement row in sheet.SelectNodes("ss:Table/ss:Row", nm))
                {
                    // Rows are 1-based. Empty rows are added up to r so skipped rows stay as blank
                    // rows; a first row with Index 3 adds rows 1 and 2 empty.
                    r = ReadIndex(row, r, fileName);
                    while (dt.Rows.Count < r)
                        dt.Rows.Add(dt.NewRow());
                    DataRow dr = dt.Rows[r - 1];
                    int c = 0;
                    foreach (XmlElement cell in row.SelectNodes("ss:Cell", nm))
                    {
                        c = ReadIndex(cell, c, fileName);
                        // Columns are added on demand and shared by all rows of the sheet, so the
                        // table is as wide as its widest row and shorter rows keep DBNull.
                        while (dt.Columns.Count < c)
                            dt.Columns.Add(ColumnName(dt.Columns.Count + 1), typeof(string));
                        XmlNode data = cell.SelectSingleNode("ss:Data", nm);
                        dr[c - 1] = data == null ? (object)DBNull.Value : data.InnerText;
                    }
                }
            }
            return ErrorsCount == 0 ? ds : null;
        }

        private int ReadIndex(XmlElement node, int previous, string fileName)
        {
            string index = node.GetAttribute("Index", ss);
            int value;
            if (index.Length == 0)
                return previous + 1;
            // An Index must be numeric and greater than the previous position; otherwise an error
            // is logged and the next position is used.
            if (int.TryParse(index, out value) && value > previous)
                return value;
            AddError(string.Format("{0}: неверный номер {1} у {2}", fileName, index, node.LocalName));
            return previous + 1;
        }

        private void AddError(string message)
        {
            ErrorsCount++;
            errors.AppendLine(message);
        }
    }
}
