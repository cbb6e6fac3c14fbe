/*
 * Expands a template table row by row against data and settings, then writes the result as HTML or
 * an XML spreadsheet. ReportGenerate checks the template and format, and uses BandTable to decide
 * whether a template row repeats per data row. It builds each output row with Fill and Value, then
 * passes the rows to WriteHtml or WriteXml. Set reportType and HTML_settings before calling
 * ReportGenerate. The protocol field keeps accumulating across calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Allabex.Repmaker
{
    /// <summary>
    /// Генератор отчётов: заполняет шаблон (первая таблица DataSet шаблона, см. CellConvert) данными
    /// и пишет файл отчёта в формате reportType (1 - Excel, книга XML Spreadsheet; 2 - OpenOffice,
    /// плоский документ ODS; 4 - HTML). В ячейке шаблона [Поле] - значение поля: строка шаблона,
    /// ссылающаяся на столбец данных ([Столбец] первой таблицы или [Таблица.Столбец]), повторяется для
    /// каждой строки этой таблицы; прочие [Имя] берутся из таблицы настроек (столбец Имя первой строки
    /// или строка с Имя в первом столбце и значением во втором). Ход генерации пишется в protocol.
    /// Возвращает пути файлов, собранные из переданного физического пути, или код ошибки "#n".
    /// </summary>
    public class Repmaker
    {
        /// <summary>
        /// Matches one bracketed name with no nested brackets; in "Total: [Sum]" the group is
        /// "Sum".
        /// </summary>
        private static readonly Regex field = new Regex(@"\[([^\[\]]+)\]");

        public int reportType = 4;
        public HtmlSettings HTML_settings = new HtmlSettings();
        public StringBuilder protocol = new StringBuilder();

        public List<string> ReportGenerate(DataSet template, DataSet data, DataTable settings, string phisicalPath,
            string virtualPath, string templateName)
        {
            protocol.AppendLine(string.Format("Шаблон: {0}; формат: {1}; каталог: {2}; адрес: {3}", templateName, reportType, phisicalPath, virtualPath));
            // On failure the method returns a one-element list holding the error code instead of a
            // path, and the message goes to protocol.
            if (template == null || template.Tables.Count == 0 || template.Tables[0].Rows.Count == 0)
                return Fail("#1");
            // Only 1, 2 and 4 map to an extension; any other reportType fails with "#2" before any
            // data is read.
            string extension = reportType == 1 ? ".xls" : reportType == 2 ? ".fods" : reportType == 4 ? ".html" : null;
            if (extension == null)
                return Fail("#2");

            List<object[]> rows = new List<object[]>();
            foreach (DataRow templateRow in template.Tables[0].Rows)
            {
                // A row that references no data column is emitted once and filled only from
                // settings. Otherwise it repeats once per row of that table: 3 data rows give 3
                // report rows, and an empty table gives none.
                DataTable band = BandTable(templateRow.ItemArray, data);
                if (band == null)
                    rows.Add(Fill(templateRow.ItemArray, null, settings));
                else
                    foreach (DataRow dataRow in band.Rows)
                        rows.Add(Fill(templateRow.ItemArray, dataRow, settings));
            }

            // Without a physical path, the file goes to the system temporary directory.
            if (string.IsNullOrEmpty(phisicalPath))
                phisicalPath = Path.GetTempPath();
            // The name is the directory, a separator if it is missing, the template name without
            // extension, an underscore, a millisecond timestamp and the extension. On Windows,
            // directory "C:\rep" with template "inv.xml" in HTML gives "C:\rep\inv_<stamp>.html".
            string fileName = phisicalPath + (phisicalPath.EndsWith("\\") || phisicalPath.EndsWith("/") ? "" : Path.DirectorySeparatorChar.ToString())
                + Path.GetFileNameWithoutExtension(templateName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension;
            // Пути приходят с разделителем Windows.
            string file = Path.DirectorySeparatorChar == '\\' ? fileName : fileName.Replace('\\', Path.DirectorySeparatorChar);
            // The directory is created if it is missing. Writing uses file, while the returned
            // path is fileName with the separators as built.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string sheet = template.Tables[0].TableName;
            if (reportType == 4)
                WriteHtml(file, rows);
            else
                WriteXml(file, sheet, rows, reportType == 1);
            protocol.AppendLine(string.Format("Строк шаблона: {0}; строк отчёта: {1}; файл: {2}", template.Tables[0].Rows.Count, rows.Count, fileName));
            return new List<string> { fileName };
        }

        public string getErrorMessage(string code)
        {
            switch (code)
            {
                case "#1": return "Шаблон отчёта не найден или пуст";
                case "#2": return "Неизвестный формат отчёта: " + reportType;
                default: return "Ошибка генератора отчётов " + code;
            }
        }

        private List<string> Fail(string code)
        {
            protocol.AppendLine(getErrorMessage(code));
            return new List<string> { code };
        }

        /// <summary>Таблица данных, на столбец которой ссылается строка шаблона, или null.</summary>
        private static DataTable BandTable(object[] cells, DataSet data)
        {
            if (data == null || data.Tables.Count == 0)
                return null;
            // The first bracketed name, taking cells in order, that resolves to a column decides
            // the table; later references in the same row do not change it.
            foreach (object cell in cells)
                foreach (Match m in field.Matches(Convert.ToString(cell)))
                {
                    string name = m.Groups[1].Value;
                    int dot = name.IndexOf('.');
                    // A dotted "Table.Column" selects that table when it exists and has the
                    // column. Otherwise the whole name, dot included, is looked up in the first
                    // table.
                    if (dot > 0 && data.Tables.Contains(name.Substring(0, dot)) && data.Tables[name.Substring(0, dot)].Columns.Contains(name.Substring(dot + 1)))
                        return data.Tables[name.Substring(0, dot)];
                    if (data.Tables[0].Columns.Contains(name))
                        return data.Tables[0];
                }
            return null;
        }

        /// <summary>Ячейки строки отчёта; ячейка из одного поля сохраняет тип значения.</summary>
        private static object[] Fill(object[] cells, DataRow dataRow, DataTable settings)
        {
            object[] result = new object[cells.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                string text = Convert.ToString(cells[i]);
                Match whole = field.Match(text);
                // A cell that is exactly one field, such as "[Sum]", takes the raw value, so
                // numbers keep their type for alignment and numeric cell types. In mixed text each
                // field is replaced by its formatted value and unresolved fields stay as written:
                // "No [N] of [D]" with N = 5 and D unknown gives "No 5 of [D]".
                if (whole.Success && whole.Length == text.Length)
                    result[i] = Value(whole.Groups[1].Value, dataRow, settings) ?? text;
                else
                    result[i] = field.Replace(text, m => Format(Value(m.Groups[1].Value, dataRow, settings) ?? m.Value));
            }
            return result;
        }

        private static object Value(string name, DataRow dataRow, DataTable settings)
        {
            // With no dot, IndexOf returns -1 and the whole name is used. For "Orders.Sum" the
            // column is "Sum", read from the current row whatever its table.
            string column = name.Substring(name.IndexOf('.') + 1);
            if (dataRow != null && dataRow.Table.Columns.Contains(column))
                return dataRow[column];
            // Settings are tried only after the data row, so a data column hides a settings value
            // with the same name.
            if (settings == null)
                return null;
            // Settings are searched first as a column of their first row, using the full name.
            // Then they are searched as name-value pairs in the first two columns, comparing
            // trimmed names case-insensitively.
            if (settings.Columns.Contains(name) && settings.Rows.Count > 0)
                return settings.Rows[0][name];
            if (settings.Columns.Count > 1)
                foreach (DataRow row in settings.Rows)
                    if (string.Equals(Convert.ToString(row[0]).Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return row[1];
            return null;
        }

        private static bool IsNumber(object value)
        {
            // Only these numeric types count as numbers; byte values and numeric strings are
            // written as text.
            return value is int || value is long || value is short || value is decimal || value is double || value is float;
        }

        private static string Format(object value)
        {
            // Dates lose their time part and use the current culture's short date pattern. Other
            // values go through Convert.ToString, so null and DBNull become an empty string.
            if (value is DateTime)
                return ((DateTime)value).ToShortDateString();
            return Convert.ToString(value);
        }

        private void WriteHtml(string file, List<object[]> rows)
        {
            StringBuilder html = new StringBuilder();
            // The title is HTML-encoded, as is every cell below, so markup in the data is shown as
            // text.
            html.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>", HttpUtility.HtmlEncode(HTML_settings.DocumentTitle));
            // The pixel width is ScreenWidth * ScalableWidth / 100 in integer arithmetic, so 1280
            // and 75 give 960. When ScreenWidth is 0 or less, no width is written and the argument
            // is ignored.
            html.AppendFormat(HTML_settings.ScreenWidth > 0 ? "<table border=\"1\" style=\"width:{0}px\">" : "<table border=\"1\">",
                HTML_settings.ScreenWidth * HTML_settings.ScalableWidth / 100);
            foreach (object[] row in rows)
            {
                html.Append("<tr>");
                // Numeric cells are right-aligned; in HTML all values are formatted with the
                // current culture.
                foreach (object cell in row)
                    html.AppendFormat(IsNumber(cell) ? "<td align=\"right\">{0}</td>" : "<td>{0}</td>", HttpUtility.HtmlEncode(Format(cell)));
                html.Append("</tr>");
            }
            html.Append("</table></body></html>");
            File.WriteAllText(file, html.ToString(), Encoding.UTF8);
        }

        /// <summary>Книга XML Spreadsheet 2003 (excel) или плоский документ OpenDocument.</summary>
        private static void WriteXml(string file, string sheet, List<object[]> rows, bool excel)
        {
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            const string office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
            const string table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
            // Only the container elements are opened explicitly here; WriteEndDocument closes
            // whichever are still open at the end.
            using (XmlWriter w = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {
                if (excel)
                {
                    w.WriteStartElement("", "Workbook", ss);
                    w.WriteAttributeString("xmlns", "ss", null, ss);
                    w.WriteStartElement("", "Worksheet", ss);
                    w.WriteAttributeString("ss", "Name", ss, sheet);
                    w.WriteStartElement("", "Table", ss);
                }
                else
                {
                    w.WriteStartElement("office", "document", office);
                    w.WriteAttributeString("xmlns", "table", null, table);
                    w.WriteAttributeString("xmlns", "text", null, "urn:oasis:names:tc:opendocument:xmlns:text:1.0");
                    w.WriteAttributeString("office", "version", office, "1.2");
                    w.WriteAttributeString("office", "mimetype", office, "application/vnd.oasis.opendocument.spreadsheet");
                    w.WriteStartElement("office", "body", office);
                    w.WriteStartElement("office", "spreadsheet", office);
                    w.WriteStartElement("table", "table", table);
                    w.WriteAttributeString("table", "name", table, sheet);
                }
                foreach (object[] row in rows)
                {
                    w.WriteStartElement(excel ? "" : "table", excel ? "Row" : "table-row", excel ? ss : table);
                    foreach (object cell in row)
                    {
                        bool number = IsNumber(cell);
                        // Numbers use the invariant culture, so the decimal separator is a dot
                        // whatever the server culture; text goes through Format.
                        string text = number ? Convert.ToString(cell, CultureInfo.InvariantCulture) : Format(cell);
                        if (excel)
                        {
                            w.WriteStartElement("", "Cell", ss);
                            w.WriteStartElement("", "Data", ss);
                            w.WriteAttributeString("ss", "Type", ss, number ? "Number" : "String");
                            w.WriteString(text);
                            // Closes Data; the shared WriteEndElement below closes Cell.
                            w.WriteEndElement();
                        }
                        else
                        {
                            w.WriteStartElement("table", "table-cell", table);
                            // OpenDocument keeps the numeric value in office:value and the
                            // displayed text in a text:p paragraph.
                            w.WriteAttributeString("office", "value-type", office, number ? "float" : "string");
                            if (number)
                                w.WriteAttributeString("office", "value", office, text);
                            w.WriteElementString("text", "p", "urn:oasis:names:tc:opendocument:xmlns:text:1.0", text);
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndDocument();
            }
        }
    }
}
