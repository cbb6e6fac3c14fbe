/*
 * Keeps per-column grid settings (width, order, visibility, title) and the page size in tables
 * keyed by lowercased column name. A stored settings string is parsed in one of two modes. XML
 * mode reads g/c elements and then sorts names by their order attribute. STR mode reads a flat
 * "name;width;..." list and keeps the names in the order they appear. The static XMLSettings
 * overloads build the same g/c XML that ParseXML reads, so settings saved from a grid can be
 * parsed back. Each builder returns the literal "ERROR" when it fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace WebBudget
{
    /// <summary>
    /// Настройки колонок грида (ширина, порядок, видимость, заголовок)
    /// </summary>
    public class GridSettings
    {
        /// <summary>
        /// Режим разбора строки настроек
        /// </summary>
        public enum MODE
        {
            /// <summary>
            /// XML expects the g/c markup produced by XMLSettings; STR expects alternating name and
            /// width items split by ';'.
            /// </summary>
            XML,
            STR
        }

        /// <summary>
        /// Highest order value accepted by ParseXML; it bounds the loop in PrepareColumns.
        /// </summary>
        private int m_maxOrder;
        /// <summary>
        /// Set only in XML mode from the ps attribute; stays 0 in STR mode.
        /// </summary>
        private int m_pageSize;
        public bool autoColumnWidth;
        public string gridTitle = "";

        /// <summary>
        /// Every accepted column gets an entry here, so the getters use this table to test whether
        /// a column is known.
        /// </summary>
        private readonly Hashtable m_columnsNameWidth = new Hashtable();
        private readonly Hashtable m_columnsNameTitle = new Hashtable();
        /// <summary>
        /// Not readonly because a parse error sets it to null, which makes PrepareColumns skip
        /// ordering.
        /// </summary>
        private Hashtable m_columnsNameOrder = new Hashtable();
        private readonly Hashtable m_columnsNameVisible = new Hashtable();
        /// <summary>
        /// Column names in display order, filled by PrepareColumns in XML mode or directly by
        /// ParseSTR.
        /// </summary>
        private readonly ArrayList m_columnsOrder = new ArrayList();

        /// <summary>
        /// Defaults to XML mode.
        /// </summary>
        public GridSettings(string settings) : this(settings, MODE.XML) { }

        public GridSettings(string settings, MODE mode)
        {
            if (mode == MODE.XML)
            {
                ParseXML(settings);
                // Ordering has to follow parsing because it needs both the order table and
                // m_maxOrder.
                PrepareColumns();
            }
            else
            {
                // STR mode has no order attribute, so the list order is simply the order of the
                // string.
                ParseSTR(settings);
            }
        }

        /// <summary>
        /// Размер страницы грида
        /// </summary>
        public int PageSize
        {
            get { return !Utils.IsStringEmpty(m_pageSize) ? m_pageSize : 0; }
        }

        /// <summary>
        /// Разбор строки настроек вида "колонка;ширина;..."
        /// </summary>
        private void ParseSTR(string strSettings)
        {
            try
            {
                if (Utils.IsStringEmpty(strSettings)) return;
                Logger.Info(string.Format("Начало распарсивания GridSettings.ParseSTR('{0}')", strSettings));

                // Names are lowercased here, so lookups must use lowercase column names.
                string[] parts = strSettings.ToLower().Split(';');
                // Items are taken in pairs; a trailing item with no width is ignored.
                for (int i = 0; i < parts.Length - 1; i += 2)
                {
                    string name = parts[i];
                    // Keeps the text before the first '$' and then before the first 'p'. For
                    // "sum;120px$x" the width of "sum" is "120".
                    string width = parts[i + 1].Split('$')[0].Split('p')[0];
                    // A repeated name keeps its first width. Every accepted column is marked
                    // visible, and no title is stored.
                    if (!Utils.IsStringEmpty(name) && !Utils.IsStringEmpty(width) && Utils.IsNumber(width) && !m_columnsNameWidth.ContainsKey(name))
                    {
                        m_columnsNameWidth.Add(name, width);
                        m_columnsOrder.Add(name);
                        m_columnsNameVisible.Add(name, "1");
                    }
                }
                Logger.Info(string.Format("Завершено распарсивание GridSettings.ParseSTR('{0}')", strSettings));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка GridSettings.ParseSTR('{0}'):{1}", strSettings, ex.Message));
                // Nulls the order table on any error; the columns read before the failure stay in
                // the other tables.
                m_columnsNameOrder = null;
            }
        }

        /// <summary>
        /// Разбор XML-строки настроек
        /// </summary>
        private void ParseXML(string xmlSettings)
        {
            if (Utils.IsStringEmpty(xmlSettings)) return;

            XmlTextReader reader = null;
            try
            {
                Logger.Info(string.Format("Начало распарсивания GridSettings.ParseXML('{0}')", xmlSettings));
                // The whole text is lowercased, so attribute values such as titles are lowercased
                // too. DTDs are ignored and no resolver is set, so no external resources are
                // loaded.
                reader = new XmlTextReader(new StringReader(xmlSettings.ToLower()))
                {
                    WhitespaceHandling = WhitespaceHandling.None,
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null
                };
                while (reader.Read())
                {
                    // Only g elements start a block; everything else at this level is skipped.
                    if (reader.NodeType != XmlNodeType.Element || !Utils.IsStringsEqual(reader.Name, "g")) continue;

                    string pageSize = reader.GetAttribute("ps");
                    // A ps value that is not a number gives page size 0.
                    m_pageSize = Utils.IsNumber(pageSize) ? Convert.ToInt32(pageSize) : 0;

                    // Reads nodes that follow as long as they are named "c". The first node with
                    // another name, such as the closing g, ends the block and is consumed.
                    while (reader.Read() && Utils.IsStringsEqual(reader.Name, "c"))
                    {
                        string name = reader.GetAttribute("n");
                        string width = reader.GetAttribute("w");
                        string order = reader.GetAttribute("o");
                        string visible = reader.GetAttribute("v");
                        string title = reader.GetAttribute("t");
                        // A missing or non-numeric width falls back to "100".
                        width = Utils.IsNumber(width) ? width : "100";

                        // A column needs a name plus numeric order and visibility values. A
                        // repeated name is ignored, so the first c element wins.
                        if (!Utils.IsStringEmpty(name) && !Utils.IsStringEmpty(order) && !Utils.IsStringEmpty(visible)
                            && Utils.IsNumber(order) && Utils.IsNumber(visible) && !m_columnsNameWidth.ContainsKey(name))
                        {
                            m_columnsNameWidth.Add(name, width);
                            m_columnsNameOrder.Add(name, order);
                            m_columnsNameVisible.Add(name, visible);
                            // Without a t attribute the lowercased name doubles as the title.
                            m_columnsNameTitle.Add(name, Utils.IsStringEmpty(title) ? name : title);
                            int orderNum = Convert.ToInt32(order);
                            if (orderNum > m_maxOrder) m_maxOrder = orderNum;
                        }
                    }
                }
                Logger.Info(string.Format("Завершено распарсивание GridSettings.ParseXML('{0}')", xmlSettings));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка разбора строки XML GridSettings.ParseXML('{0}'):{1}", xmlSettings, ex.Message));
                m_columnsNameOrder = null;
            }
            // The reader is closed after the catch, so it is released whether or not parsing
            // failed.
            if (reader != null) reader.Close();
        }

        /// <summary>
        /// Формирует список колонок в порядке их следования
        /// </summary>
        private void PrepareColumns()
        {
            // A parse error leaves ColumnNamesOrder empty.
            if (m_columnsNameOrder == null) return;
            // Each order value from 0 to the maximum is scanned, and the names with that order are
            // appended. For a with o=2 and b with o=1 the list becomes [b, a]. Names sharing one
            // order follow Hashtable enumeration order.
            for (int order = 0; order <= m_maxOrder; order++)
            {
                foreach (string name in m_columnsNameOrder.Keys)
                {
                    if (Convert.ToInt32(m_columnsNameOrder[name]) == order)
                        m_columnsOrder.Add(name);
                }
            }
        }

        /// <summary>
        /// Видимость колонки
        /// </summary>
        public bool columnVisible(string columnName)
        {
            // An unknown column counts as hidden; a known one is visible unless its value is "0".
            return m_columnsNameVisible != null
                   && m_columnsNameVisible.ContainsKey(columnName)
                   && !Utils.IsStringsEqual(m_columnsNameVisible[columnName], "0");
        }

        /// <summary>
        /// Ширина колонки
        /// </summary>
        public int columnWidth(string columnName)
        {
            // 80 is the fallback for unknown columns, for values that do not convert and for
            // widths of 5 or less. A stored "3" gives 80 and "120" gives 120.
            if (m_columnsNameWidth == null || !m_columnsNameWidth.ContainsKey(columnName)) return 80;
            try
            {
                int width = Convert.ToInt32(m_columnsNameWidth[columnName]);
                return width > 5 ? width : 80;
            }
            catch
            {
                return 80;
            }
        }

        /// <summary>
        /// Ширина колонки задана в настройках (больше 5)
        /// </summary>
        public bool columnHasWidth(string columnName)
        {
            // Uses the same threshold of more than 5 as columnWidth, so it tells a stored width
            // apart from the 80 fallback.
            return m_columnsNameWidth != null && m_columnsNameWidth.ContainsKey(columnName)
                   && Utils.IsNumber(m_columnsNameWidth[columnName]) && Convert.ToInt32(m_columnsNameWidth[columnName]) > 5;
        }

        /// <summary>
        /// Заголовок колонки
        /// </summary>
        public string columnTitle(string columnName)
        {
            // Membership is checked against the width table. Columns parsed in STR mode have no
            // title entry and get Convert.ToString(null), an empty string.
            if (m_columnsNameWidth == null || !m_columnsNameWidth.ContainsKey(columnName)) return string.Empty;
            return Convert.ToString(m_columnsNameTitle[columnName]);
        }

        /// <summary>
        /// Имена колонок в порядке следования
        /// </summary>
        public ArrayList ColumnNamesOrder
        {
            // Returns the internal list itself, so changes made by the caller affect this object.
            get { return m_columnsOrder; }
        }

        /// <summary>
        /// Формирует XML-строку настроек только по видимым колонкам
        /// </summary>
        public static string XMLSettings(ArrayList columnNames, ArrayList columnWidths, ArrayList columnVisibles, string pageSize)
        {
            // Every failure returns the literal "ERROR" instead of throwing, so callers must
            // compare against it.
            if (columnNames == null || columnVisibles == null || columnWidths == null)
            {
                Logger.Error("Ошибка формирования строки XML (настройки грида) [пустой массив колонок]");
                return "ERROR";
            }
            if (columnNames.Count != columnVisibles.Count || columnNames.Count != columnWidths.Count)
            {
                Logger.Error("Ошибка формирования строки XML (настройки грида) [не совпадает длина массивов настроек]");
                return "ERROR";
            }

            int order = 0;
            XmlTextWriter writer = null;
            // Written through a StringWriter, so the declaration emitted by WriteStartDocument
            // names utf-16 encoding.
            TextWriter textWriter = new StringWriter();
            string result;
            try
            {
                writer = new XmlTextWriter(textWriter);
                writer.WriteStartDocument();
                writer.WriteStartElement("g");
                writer.WriteAttributeString("ps", pageSize);
                for (int i = 0; i < columnNames.Count; i++)
                {
                    // Only columns whose visibility equals "1" are written. Order counts only
                    // these, starting at 1: visibilities ["1","0","1"] give o=1 and o=2.
                    if (!Utils.IsStringsEqual(columnVisibles[i], "1")) continue;
                    order++;
                    writer.WriteStartElement("c");
                    writer.WriteAttributeString("n", columnNames[i].ToString());
                    writer.WriteAttributeString("w", columnWidths[i].ToString());
                    writer.WriteAttributeString("v", "1");
                    writer.WriteAttributeString("o", order.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                result = textWriter.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка формирования строки XML (GridSettings.XMLSettings) [{0}]", ex.Message));
                result = "ERROR";
            }
            if (writer != null) writer.Close();
            return result;
        }

        /// <summary>
        /// Формирует XML-строку настроек по всем колонкам
        /// </summary>
        public static string XMLSettings(string[] columnNames, string[] columnWidths, string[] columnVisibles, string pageSize)
        {
            // Same checks and "ERROR" results as the ArrayList overload.
            if (columnNames == null || columnVisibles == null || columnWidths == null)
            {
                Logger.Error("Ошибка формирования строки XML (настройки грида) [пустой массив колонок]");
                return "ERROR";
            }
            if (columnNames.Length != columnVisibles.Length || columnNames.Length != columnWidths.Length)
            {
                Logger.Error("Ошибка формирования строки XML (настройки грида) [не совпадает длина массивов настроек]");
                return "ERROR";
            }

            int order = 0;
            XmlTextWriter writer = null;
            TextWriter textWriter = new StringWriter();
            string result;
            try
            {
                writer = new XmlTextWriter(textWriter);
                writer.WriteStartDocument();
                writer.WriteStartElement("g");
                writer.WriteAttributeString("ps", pageSize);
                for (int i = 0; i < columnNames.Length; i++)
                {
                    // Every column is written with its own visibility value, and order is its
                    // 1-based position in the arrays.
                    order++;
                    writer.WriteStartElement("c");
                    writer.WriteAttributeString("n", columnNames[i]);
                    writer.WriteAttributeString("w", columnWidths[i]);
                    writer.WriteAttributeString("v", columnVisibles[i]);
                    writer.WriteAttributeString("o", order.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                result = textWriter.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка формирования строки XML (GridSettings.XMLSettings) [{0}]", ex.Message));
                result = "ERROR";
            }
            if (writer != null) writer.Close();
            return result;
        }

        /// <summary>
        /// Формирует XML-строку настроек из строки вида "колонка:ширина;..."
        /// </summary>
        public static string XMLSettings(string settings)
        {
            // An empty string gives "ERROR" before any XML is written.
            if (Utils.IsStringEmpty(settings))
            {
                Logger.Error("Ошибка формирования строки XML (настройки грида) [пустая строка настроек]");
                return "ERROR";
            }

            int order = 0;
            XmlTextWriter writer = null;
            TextWriter textWriter = new StringWriter();
            string result;
            try
            {
                writer = new XmlTextWriter(textWriter);
                writer.WriteStartDocument();
                // No ps attribute is written by this overload.
                writer.WriteStartElement("g");
                string[] parts = settings.Split(';');
                foreach (string part in parts)
                {
                    string[] pair = part.Split(':');
                    // Items without exactly one ':' are skipped, such as the empty item after a
                    // trailing ';'.
                    if (pair.Length != 2) continue;
                    string name = pair[0];
                    // Width keeps the text before the first 'p', so "120px" becomes "120". Every
                    // column is marked visible and numbered by position.
                    string width = pair[1].Split('p')[0];
                    order++;
                    writer.WriteStartElement("c");
                    writer.WriteAttributeString("n", name);
                    writer.WriteAttributeString("w", width);
                    writer.WriteAttributeString("v", "1");
                    writer.WriteAttributeString("o", order.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                result = textWriter.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка формирования строки XML (GridSettings.XMLSettings) [{0}]", ex.Message));
                result = "ERROR";
            }
            if (writer != null) writer.Close();
            return result;
        }
    }
}
