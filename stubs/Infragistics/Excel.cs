// Stand-in for Infragistics.Excel and the grid's ExcelExport (no registry serves them): a
// workbook of worksheets, rows, columns and cells with the cell formats that WebBudget's files
// set, the grid exporter that fills a worksheet from an UltraWebGrid, and BIFF8Writer, which
// writes the workbook as an Excel XML Spreadsheet 2003 file (Excel and LibreOffice open it;
// the pages name it .xls). Only the members that WebBudget's files call.
namespace Infragistics.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;

    public enum WorkbookPaletteMode { StandardPalette, CustomOnDemand }
    public enum ExcelDefaultableBoolean { Default, True, False }
    public enum HorizontalCellAlignment { Default, Left, Center, Right }
    public enum VerticalCellAlignment { Default, Top, Center, Bottom }
    public enum FillPatternStyle { Default, None, Solid }
    public enum CellBorderLineStyle { Default, None, Thin, Medium, Thick }

    public class WorkbookFont
    {
        public ExcelDefaultableBoolean Bold { get; set; }
    }

    public class CellFormat
    {
        public WorkbookFont Font { get; } = new WorkbookFont();
        public HorizontalCellAlignment Alignment { get; set; }
        public VerticalCellAlignment VerticalAlignment { get; set; }
        public ExcelDefaultableBoolean WrapText { get; set; }
        public FillPatternStyle FillPattern { get; set; }
        public Color FillPatternBackgroundColor { get; set; }
        public Color FillPatternForegroundColor { get; set; }
        public string FormatString { get; set; }
        public Color TopBorderColor { get; set; }
        public Color BottomBorderColor { get; set; }
        public Color LeftBorderColor { get; set; }
        public Color RightBorderColor { get; set; }
        public CellBorderLineStyle TopBorderStyle { get; set; }
        public CellBorderLineStyle BottomBorderStyle { get; set; }
        public CellBorderLineStyle LeftBorderStyle { get; set; }
        public CellBorderLineStyle RightBorderStyle { get; set; }

        // The format that applies: this one's settings over the row's, over the column's.
        internal static CellFormat Resolve(params CellFormat[] formats)
        {
            var r = new CellFormat();
            foreach (CellFormat f in formats)
            {
                if (f == null)
                    continue;
                if (f.Font.Bold != ExcelDefaultableBoolean.Default) r.Font.Bold = f.Font.Bold;
                if (f.Alignment != HorizontalCellAlignment.Default) r.Alignment = f.Alignment;
                if (f.VerticalAlignment != VerticalCellAlignment.Default) r.VerticalAlignment = f.VerticalAlignment;
                if (f.WrapText != ExcelDefaultableBoolean.Default) r.WrapText = f.WrapText;
                if (f.FillPattern != FillPatternStyle.Default) r.FillPattern = f.FillPattern;
                if (!f.FillPatternForegroundColor.IsEmpty) r.FillPatternForegroundColor = f.FillPatternForegroundColor;
                if (f.FormatString != null) r.FormatString = f.FormatString;
                if (f.TopBorderStyle != CellBorderLineStyle.Default) { r.TopBorderStyle = f.TopBorderStyle; r.TopBorderColor = f.TopBorderColor; }
                if (f.BottomBorderStyle != CellBorderLineStyle.Default) { r.BottomBorderStyle = f.BottomBorderStyle; r.BottomBorderColor = f.BottomBorderColor; }
                if (f.LeftBorderStyle != CellBorderLineStyle.Default) { r.LeftBorderStyle = f.LeftBorderStyle; r.LeftBorderColor = f.LeftBorderColor; }
                if (f.RightBorderStyle != CellBorderLineStyle.Default) { r.RightBorderStyle = f.RightBorderStyle; r.RightBorderColor = f.RightBorderColor; }
            }
            return r;
        }

        internal void WriteStyle(XmlWriter w, string id)
        {
            w.WriteStartElement("", "Style", Ns.SS);
            w.WriteAttributeString("ss", "ID", Ns.SS, id);
            w.WriteStartElement("", "Alignment", Ns.SS);
            if (Alignment != HorizontalCellAlignment.Default)
                w.WriteAttributeString("ss", "Horizontal", Ns.SS, Alignment.ToString());
            if (VerticalAlignment != VerticalCellAlignment.Default)
                w.WriteAttributeString("ss", "Vertical", Ns.SS, VerticalAlignment.ToString());
            if (WrapText == ExcelDefaultableBoolean.True)
                w.WriteAttributeString("ss", "WrapText", Ns.SS, "1");
            w.WriteEndElement();
            w.WriteStartElement("", "Borders", Ns.SS);
            Border(w, "Top", TopBorderStyle, TopBorderColor);
            Border(w, "Bottom", BottomBorderStyle, BottomBorderColor);
            Border(w, "Left", LeftBorderStyle, LeftBorderColor);
            Border(w, "Right", RightBorderStyle, RightBorderColor);
            w.WriteEndElement();
            w.WriteStartElement("", "Font", Ns.SS);
            if (Font.Bold == ExcelDefaultableBoolean.True)
                w.WriteAttributeString("ss", "Bold", Ns.SS, "1");
            w.WriteEndElement();
            if (FillPattern == FillPatternStyle.Solid)
            {
                w.WriteStartElement("", "Interior", Ns.SS);
                w.WriteAttributeString("ss", "Color", Ns.SS, Hex(FillPatternForegroundColor));
                w.WriteAttributeString("ss", "Pattern", Ns.SS, "Solid");
                w.WriteEndElement();
            }
            if (!string.IsNullOrEmpty(FormatString))
            {
                w.WriteStartElement("", "NumberFormat", Ns.SS);
                w.WriteAttributeString("ss", "Format", Ns.SS, FormatString);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private static void Border(XmlWriter w, string position, CellBorderLineStyle style, Color color)
        {
            if (style == CellBorderLineStyle.Default || style == CellBorderLineStyle.None)
                return;
            w.WriteStartElement("", "Border", Ns.SS);
            w.WriteAttributeString("ss", "Position", Ns.SS, position);
            w.WriteAttributeString("ss", "LineStyle", Ns.SS, "Continuous");
            w.WriteAttributeString("ss", "Weight", Ns.SS, style == CellBorderLineStyle.Thin ? "1" : style == CellBorderLineStyle.Medium ? "2" : "3");
            if (!color.IsEmpty)
                w.WriteAttributeString("ss", "Color", Ns.SS, Hex(color));
            w.WriteEndElement();
        }

        private static string Hex(Color c) => c.IsEmpty ? "#FFFFFF" : string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);

        // A key that is the same for formats that write the same style.
        internal string Key()
        {
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                w.WriteStartElement("x", "Workbook", Ns.SS);
                WriteStyle(w, string.Empty);
                w.WriteEndElement();
            }
            return sb.ToString();
        }
    }

    internal static class Ns
    {
        internal const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
    }

    public class WorksheetCell
    {
        private CellFormat format;

        public object Value { get; set; }
        public CellFormat CellFormat => format ?? (format = new CellFormat());
        internal CellFormat OwnFormat => format;
    }

    public class WorksheetCellCollection
    {
        private readonly SortedDictionary<int, WorksheetCell> cells = new SortedDictionary<int, WorksheetCell>();

        public WorksheetCell this[int index]
        {
            get
            {
                if (!cells.TryGetValue(index, out WorksheetCell c))
                    cells[index] = c = new WorksheetCell();
                return c;
            }
        }

        internal IEnumerable<KeyValuePair<int, WorksheetCell>> Used => cells;
    }

    public class WorksheetRow
    {
        private CellFormat format;

        public WorksheetCellCollection Cells { get; } = new WorksheetCellCollection();
        public CellFormat CellFormat => format ?? (format = new CellFormat());
        internal CellFormat OwnFormat => format;

        // In twentieths of a point; 0 or less leaves the default height.
        public int Height { get; set; }
    }

    public class WorksheetColumn
    {
        private CellFormat format;

        public CellFormat CellFormat => format ?? (format = new CellFormat());
        internal CellFormat OwnFormat => format;
        public bool Hidden { get; set; }

        // In 256ths of a character's width.
        public int Width { get; set; } = 2340;
    }

    public class WorksheetRowCollection
    {
        private readonly SortedDictionary<int, WorksheetRow> rows = new SortedDictionary<int, WorksheetRow>();

        public WorksheetRow this[int index]
        {
            get
            {
                if (!rows.TryGetValue(index, out WorksheetRow r))
                    rows[index] = r = new WorksheetRow();
                return r;
            }
        }

        internal IEnumerable<KeyValuePair<int, WorksheetRow>> Used => rows;
    }

    public class WorksheetColumnCollection
    {
        private readonly SortedDictionary<int, WorksheetColumn> columns = new SortedDictionary<int, WorksheetColumn>();

        public WorksheetColumn this[int index]
        {
            get
            {
                if (!columns.TryGetValue(index, out WorksheetColumn c))
                    columns[index] = c = new WorksheetColumn();
                return c;
            }
        }

        internal WorksheetColumn Find(int index) => columns.TryGetValue(index, out WorksheetColumn c) ? c : null;
        internal int Last => columns.Count == 0 ? -1 : new List<int>(columns.Keys)[columns.Count - 1];
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        public Workbook Workbook { get; }
        public string Name { get; }
        public WorksheetRowCollection Rows { get; } = new WorksheetRowCollection();
        public WorksheetColumnCollection Columns { get; } = new WorksheetColumnCollection();
    }

    public class WorksheetCollection : IEnumerable
    {
        private readonly Workbook workbook;
        private readonly List<Worksheet> list = new List<Worksheet>();

        internal WorksheetCollection(Workbook workbook) { this.workbook = workbook; }

        public int Count => list.Count;
        public Worksheet this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(workbook, name);
            list.Add(sheet);
            return sheet;
        }
    }

    public class Workbook
    {
        public Workbook() : this(WorkbookPaletteMode.StandardPalette) { }

        /// <summary>
        /// The palette mode is ignored in this stub, which writes every color as its own RGB hex
        /// value in the style, unlike Infragistics' workbook, which keeps the mode as the way its
        /// color palette is managed.
        /// </summary>
        public Workbook(WorkbookPaletteMode paletteMode)
        {
            Worksheets = new WorksheetCollection(this);
        }

        public WorksheetCollection Worksheets { get; }
    }

    /// <summary>
    /// Unlike Infragistics' BIFF8Writer, which writes Excel 97-2003's binary BIFF8 records, both
    /// methods here write XML Spreadsheet 2003 text in UTF-8, so a reader that expects binary .xls
    /// data will not read these files.
    /// </summary>
    public static class BIFF8Writer
    {
        // A path written with Windows separators ("{0}\{1}") is taken with this platform's.
        public static void WriteWorkbookToFile(Workbook workbook, string fileName)
        {
            if (Path.DirectorySeparatorChar != '\\')
                fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                WriteWorkbookToStream(workbook, stream);
        }

        public static void WriteWorkbookToStream(Workbook workbook, Stream stream)
        {
            var styles = new Dictionary<string, KeyValuePair<string, CellFormat>>();
            var sheets = new List<List<KeyValuePair<int, List<KeyValuePair<int, string>>>>>();
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                var rows = new List<KeyValuePair<int, List<KeyValuePair<int, string>>>>();
                foreach (KeyValuePair<int, WorksheetRow> row in sheet.Rows.Used)
                {
                    var cells = new List<KeyValuePair<int, string>>();
                    foreach (KeyValuePair<int, WorksheetCell> cell in row.Value.Cells.Used)
                    {
                        CellFormat f = CellFormat.Resolve(sheet.Columns.Find(cell.Key)?.OwnFormat, row.Value.OwnFormat, cell.Value.OwnFormat);
                        string key = f.Key();
                        if (!styles.TryGetValue(key, out KeyValuePair<string, CellFormat> style))
                            styles[key] = style = new KeyValuePair<string, CellFormat>("s" + (styles.Count + 1), f);
                        cells.Add(new KeyValuePair<int, string>(cell.Key, style.Key));
                    }
                    rows.Add(new KeyValuePair<int, List<KeyValuePair<int, string>>>(row.Key, cells));
                }
                sheets.Add(rows);
            }

            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("", "Workbook", Ns.SS);
                w.WriteAttributeString("xmlns", "ss", null, Ns.SS);
                w.WriteStartElement("", "Styles", Ns.SS);
                foreach (KeyValuePair<string, CellFormat> style in styles.Values)
                    style.Value.WriteStyle(w, style.Key);
                w.WriteEndElement();
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int s = 0; s < workbook.Worksheets.Count; s++)
                {
                    Worksheet sheet = workbook.Worksheets[s];
                    string name = string.IsNullOrEmpty(sheet.Name) ? "Sheet" + (s + 1) : sheet.Name;
                    while (!names.Add(name))
                        name += "_";
                    w.WriteStartElement("", "Worksheet", Ns.SS);
                    w.WriteAttributeString("ss", "Name", Ns.SS, name);
                    w.WriteStartElement("", "Table", Ns.SS);
                    for (int c = 0; c <= sheet.Columns.Last; c++)
                    {
                        WorksheetColumn col = sheet.Columns.Find(c);
                        w.WriteStartElement("", "Column", Ns.SS);
                        w.WriteAttributeString("ss", "Index", Ns.SS, (c + 1).ToString(CultureInfo.InvariantCulture));
                        int width = col?.Width ?? 2340;
                        w.WriteAttributeString("ss", "Width", Ns.SS, (width * 5.25 / 256).ToString("0.##", CultureInfo.InvariantCulture));
                        if (col != null && (col.Hidden || col.Width == 0))
                            w.WriteAttributeString("ss", "Hidden", Ns.SS, "1");
                        w.WriteEndElement();
                    }
                    foreach (KeyValuePair<int, List<KeyValuePair<int, string>>> row in sheets[s])
                    {
                        WorksheetRow r = sheet.Rows[row.Key];
                        w.WriteStartElement("", "Row", Ns.SS);
                        w.WriteAttributeString("ss", "Index", Ns.SS, (row.Key + 1).ToString(CultureInfo.InvariantCulture));
                        if (r.Height > 0)
                            w.WriteAttributeString("ss", "Height", Ns.SS, (r.Height / 20.0).ToString("0.##", CultureInfo.InvariantCulture));
                        foreach (KeyValuePair<int, string> cell in row.Value)
                            WriteCell(w, cell.Key, cell.Value, r.Cells[cell.Key].Value);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static void WriteCell(XmlWriter w, int index, string style, object value)
        {
            w.WriteStartElement("", "Cell", Ns.SS);
            w.WriteAttributeString("ss", "Index", Ns.SS, (index + 1).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("ss", "StyleID", Ns.SS, style);
            if (value != null && !(value is DBNull))
            {
                string type = "String";
                string text;
                switch (Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.Boolean:
                        type = "Boolean";
                        text = (bool)value ? "1" : "0";
                        break;
                    case TypeCode.DateTime:
                        type = "DateTime";
                        text = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                    case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                        type = "Number";
                        text = Convert.ToString(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        text = Convert.ToString(value, CultureInfo.CurrentCulture);
                        break;
                }
                w.WriteStartElement("", "Data", Ns.SS);
                w.WriteAttributeString("ss", "Type", Ns.SS, type);
                w.WriteString(text);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }
}

namespace Infragistics.WebUI.UltraWebGrid.ExcelExport
{
    using System.Web.UI;
    using Infragistics.Excel;
    using Infragistics.WebUI.UltraWebGrid;

    public enum TypeCoercionMode { Default, Always, Never }
    public enum ExportMode { Custom, DownloadAsFile, InBrowser }

    // Fills a worksheet from a grid: the visible columns' captions at the start row, then the
    // rows that the grid shows, each cell as its value (or text where TypeCoercion is Never).
    public class UltraWebGridExcelExporter : Control
    {
        public UltraWebGridExcelExporter() { }
        public UltraWebGridExcelExporter(string id) { ID = id; }

        public TypeCoercionMode TypeCoercion { get; set; }
        public ExportMode ExportMode { get; set; }

        public Workbook Export(UltraWebGrid grid, Worksheet worksheet, int rowIndex, int columnIndex)
        {
            int c = columnIndex;
            foreach (UltraGridColumn column in grid.Columns)
                if (!column.Hidden)
                {
                    worksheet.Rows[rowIndex].Cells[c].Value = column.Header.Caption;
                    worksheet.Rows[rowIndex].Cells[c].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                    if (!column.Width.IsEmpty)
                        worksheet.Columns[c].Width = (int)(column.Width.Value * 256 / 7);
                    c++;
                }
            int r = rowIndex + 1;
            foreach (UltraGridRow row in grid.Rows)
            {
                if (row.Hidden || !row.PassesFilters(grid.Bands[0]))
                    continue;
                c = columnIndex;
                foreach (UltraGridColumn column in grid.Columns)
                    if (!column.Hidden)
                    {
                        UltraGridCell cell = row.Cells[column.Index];
                        worksheet.Rows[r].Cells[c++].Value = TypeCoercion == TypeCoercionMode.Never ? cell.Text : cell.Value;
                    }
                r++;
            }
            return worksheet.Workbook;
        }
    }
}
