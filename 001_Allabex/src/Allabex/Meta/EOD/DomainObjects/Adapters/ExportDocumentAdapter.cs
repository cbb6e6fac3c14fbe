/*
 * Runs the electronic document export procedure for a set of records and splits its result into
 * exported files and a protocol. Tables that have both filename and text columns become
 * ExportFileDescriptor entries and are removed from the set. Whatever tables remain are rendered
 * to HTML as the export log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Core.EOD.DomainObjects;

namespace Allabex.Meta.EOD.DomainObjects.Adapters
{
    /// <summary>
    /// Выгрузка электронных документов (процедура web_eod_export): записи передаются списком
    /// через запятую, ответ - таблицы протокола.
    /// </summary>
    public class ExportDocumentAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: ExportArguments.
        /// </summary>
        public ExportResult LoadOutcome(CommandArguments arguments)
        {
            var export = (ExportArguments)Argument(arguments, 0);
            // Links are joined into one comma-separated string, so records "12" and "15" are
            // passed as "12,15"; an empty list gives an empty string.
            DataSet protocol = ExecuteProcedure(arguments, "web_eod_export",
                Parameter("@cObjCode", export.ObjectCode),
                Parameter("@cProtocolCode", export.ProtocolCode),
                Parameter("@cLinks", string.Join(",", export.Links.ToArray())),
                Parameter("@cComment", export.Comment),
                Parameter("@cTarget", export.Target));
            // Таблицы с колонками filename и text - выгруженные файлы, остальные - протокол.
            var files = new List<ExportFileDescriptor>();
            // The tables are copied into a separate list first because the loop removes tables
            // from protocol.Tables, and changing a collection while a foreach enumerates it would
            // throw.
            foreach (DataTable table in new List<DataTable>(protocol.Tables.Cast<DataTable>()))
            {
                if (!table.Columns.Contains("filename") || !table.Columns.Contains("text"))
                    continue;
                foreach (DataRow row in table.Rows)
                    files.Add(new ExportFileDescriptor { FileName = Convert.ToString(row["filename"]), Text = Convert.ToString(row["text"]) });
                // Removing file tables here leaves only protocol tables for the HTML log.
                protocol.Tables.Remove(table);
            }
            // When every table held files, HtmlLog is an empty string and the HTML helper is not
            // called.
            return new ExportResult
            {
                HtmlLog = protocol.Tables.Count == 0 ? string.Empty : HtmlReportHelper.GetHtmlCode(arguments, protocol).HtmlCode,
                ExportFiles = files
            };
        }
    }
}
