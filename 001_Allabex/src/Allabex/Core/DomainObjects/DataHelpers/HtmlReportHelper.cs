/*
 * Builds an HTML protocol from a DataSet. BuildHtml wraps an HTML table for each DataTable between
 * the cover start and the cover end, and Resolution reads the resolution cell. The two public
 * entry points differ only in packing: one returns an HtmlResult, the other returns a one-row
 * DataTable.
 */
using Allabex.Core.Data;
using System;
using System.Data;
using System.Text;
using System.Web;

namespace Allabex.Core.DomainObjects.DataHelpers
{
    /// <summary>
    /// HTML-протокол по таблицам результата: каждая таблица - HTML-таблица с заголовками колонок.
    /// Колонка xmlheader первой строки даёт заголовок протокола, колонка resolution - резолюцию.
    /// </summary>
    public static class HtmlReportHelper
    {
        private const string HEADER = "xmlheader";
        private const string RESOLUTION = "resolution";

        public static HtmlResult GetHtmlCode(CommandArguments arguments, DataSet data)
        {
            // The HTML and the resolution are computed from the same DataSet, and the DataSet
            // itself is kept in Data.
            return new HtmlResult(BuildHtml(data), Resolution(data)) { Data = data };
        }

        /// <summary>
        /// Строка протокола: [0] - HTML, [1] - резолюция.
        /// </summary>
        public static DataRow GetHtmlCodeRow(CommandArguments arguments, DataSet data)
        {
            var table = new DataTable("protocol");
            table.Columns.Add("html", typeof(string));
            table.Columns.Add(RESOLUTION, typeof(string));
            // A new table is built on each call. Rows.Add returns the added row, which stays
            // attached to that table.
            return table.Rows.Add(BuildHtml(data), Resolution(data));
        }

        private static string Resolution(DataSet data)
        {
            // The resolution comes only from the first row of the first table. With a null
            // DataSet, no tables, no rows or no such column, it is empty.
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0 || !data.Tables[0].Columns.Contains(RESOLUTION))
                return string.Empty;
            return Convert.ToString(data.Tables[0].Rows[0][RESOLUTION]);
        }

        /// <summary>
        /// Начало HTML-документа протокола (до содержимого); кодировка - windows-1251, в которой пишут
        /// документ в файл ReportCreate и WebSignerCommon.WriteDataAndReturnPaths.
        /// </summary>
        public static void GetHtmlCoverStart(StringBuilder html)
        {
            // The markup carries only a charset declaration; the bytes must actually be written in
            // that encoding for non-Latin text to show correctly.
            html.Append("<html><head><meta charset='windows-1251'><style></style></head><body>");
        }

        /// <summary>
        /// Конец HTML-документа протокола (после содержимого).
        /// </summary>
        public static void GetHtmlCoverEnd(StringBuilder html)
        {
            html.Append("</body></html>");
        }

        private static string BuildHtml(DataSet data)
        {
            var html = new StringBuilder();
            GetHtmlCoverStart(html);
            if (data != null)
            {
                foreach (DataTable table in data.Tables)
                {
                    // The header is taken from the first row only. A table with that column but no
                    // rows gets no heading.
                    if (table.Columns.Contains(HEADER) && table.Rows.Count > 0)
                        html.AppendFormat("<h3>{0}</h3>", HttpUtility.HtmlEncode(Convert.ToString(table.Rows[0][HEADER])));
                    html.Append("<table border='1'><tr>");
                    // The header column is left out of both the column headings and the cells, so
                    // heading and data columns stay aligned.
                    foreach (DataColumn column in table.Columns)
                        if (column.ColumnName != HEADER)
                            html.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(column.ColumnName));
                    html.Append("</tr>");
                    foreach (DataRow row in table.Rows)
                    {
                        html.Append("<tr>");
                        foreach (DataColumn column in table.Columns)
                            if (column.ColumnName != HEADER)
                                html.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(Convert.ToString(row[column])));
                        html.Append("</tr>");
                    }
                    html.Append("</table>");
                }
            }
            GetHtmlCoverEnd(html);
            return html.ToString();
        }
    }
}
