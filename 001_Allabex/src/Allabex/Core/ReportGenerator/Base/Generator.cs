/*
 * Builds report files by running the Repmaker generator in one of two ways. When the template has
 * a columns table, or when a print task is given, Write builds a one-sheet list template and
 * applies it to the first data table. That template holds the title, the column captions, a row of
 * bracketed field names and the footer. Otherwise Fill passes the workbook template through
 * unchanged. Both paths end in Make, which runs Repmaker with the settings table and copies its
 * protocol lines into Protocol.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.ReportManager;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Meta.DomainObjects;

namespace Allabex.Core.ReportGenerator.Base
{
    /// <summary>
    /// Генератор файла отчета в каталоге формирования. Файл пишет генератор Repmaker: шаблон списка
    /// (таблицы header и columns) выводится таблицей в файл HTML или в книгу Excel (XML Spreadsheet
    /// 2003); шаблон-книга (CellConvert) заполняется данными: Excel - книга, Word - HTML; PDF не
    /// формируется.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// Settings table passed unchanged to every Repmaker run.
        /// </summary>
        private readonly DataTable m_nastr;

        public Generator(DataTable nastr)
        {
            m_nastr = nastr;
            // There is one Protocol per generator, so messages from successive Generate calls
            // accumulate.
            Protocol = new Protocol();
        }

        public Protocol Protocol { get; private set; }

        public GenerateStatusEnum Generate(DataSet data, TemplateClass template, ReportFormatEnum format, string generatePath, string webPath, out List<string> outFiles)
        {
            DataTable header = template.Template == null ? null : template.Template.Tables["header"];
            DataTable columns = template.Template == null ? null : template.Template.Tables["columns"];
            // A template without a columns table, or with no template data at all, goes to Fill.
            // Title and footer come from the first header row when there is one.
            if (columns == null)
                return Fill(data, template, format, generatePath, webPath, out outFiles);
            string title = header != null && header.Rows.Count > 0 ? Convert.ToString(header.Rows[0]["header"]) : string.Empty;
            string footer = header != null && header.Rows.Count > 0 ? Convert.ToString(header.Rows[0]["footer"]) : string.Empty;
            // Only the first result table is used; a DataSet with no tables yields an empty table
            // and, on success, a WARNING status.
            return Write(data.Tables.Count > 0 ? data.Tables[0] : new DataTable(), columns, title, footer, format, generatePath, out outFiles);
        }

        public GenerateStatusEnum Generate(ReportTaskArguments task, string generatePath, string webPath, out List<string> outFiles)
        {
            DataSet data = task.ReportData.PrintDataSets.Data;
            // No column list is passed, so every column of the first table is printed under its
            // Caption.
            return Write(data != null && data.Tables.Count > 0 ? data.Tables[0] : new DataTable(), null, task.ReportBaseParameters.Title, string.Empty,
                task.ReportBaseParameters.ReportFormat, generatePath, out outFiles);
        }

        private GenerateStatusEnum Fill(DataSet data, TemplateClass template, ReportFormatEnum format, string generatePath, string webPath, out List<string> outFiles)
        {
            outFiles = new List<string>();
            // PDF is rejected before Repmaker runs, and the file list stays empty.
            if (format == ReportFormatEnum.PDF)
            {
                Protocol.Add("Формат PDF не поддерживается генератором отчетов.");
                return GenerateStatusEnum.Error;
            }
            // Html and Word2007 map to report type 4 (HTML); every other format maps to 1 (Excel).
            int reportType = format == ReportFormatEnum.Html || format == ReportFormatEnum.Word2007 ? 4 : 1;
            // A template with no file name is generated under the name "report".
            return Make(template.Template, data, reportType, template.TemplateFile ?? "report", generatePath, webPath, null, outFiles);
        }

        /// <summary>
        /// Шаблон списка для генератора: заголовок, подписи столбцов, строка полей данных, подвал.
        /// </summary>
        private GenerateStatusEnum Write(DataTable data, DataTable columns, string title, string footer, ReportFormatEnum format, string generatePath, out List<string> outFiles)
        {
            outFiles = new List<string>();
            var names = new List<string>();
            var captions = new List<string>();
            if (columns != null)
                foreach (DataRow column in columns.Rows)
                {
                    // Template columns missing from the data are skipped, and template order is
                    // kept.
                    if (!data.Columns.Contains(Convert.ToString(column["name"]))) continue;
                    names.Add(Convert.ToString(column["name"]));
                    captions.Add(Convert.ToString(column["caption"]));
                }
            else
                foreach (DataColumn column in data.Columns)
                {
                    names.Add(column.ColumnName);
                    captions.Add(column.Caption);
                }
            if (data.Rows.Count == 0)
                Protocol.Add("Нет данных для отчета.");

            var sheet = new DataTable("Отчет");
            // At least one column is created, so the title, caption and footer rows can be added
            // even when no data column matched. A single value such as the title lands in the
            // first cell.
            for (int i = 0; i < Math.Max(1, names.Count); i++)
                sheet.Columns.Add();
            if (!string.IsNullOrEmpty(title))
                sheet.Rows.Add(title);
            sheet.Rows.Add(captions.ToArray());
            // The field row holds each name in square brackets, for example [Sum]. It is left out
            // when there are no fields.
            if (names.Count > 0)
                sheet.Rows.Add(names.ConvertAll(name => "[" + name + "]").ToArray());
            if (!string.IsNullOrEmpty(footer))
                sheet.Rows.Add(footer);
            var template = new DataSet();
            template.Tables.Add(sheet);
            var values = new DataSet();
            values.Tables.Add(data.Copy());

            // Only Excel gives report type 1; Excel2007, Word2007 and the other formats go through
            // as type 4. No web path is passed.
            GenerateStatusEnum status = Make(template, values, format == ReportFormatEnum.Excel ? 1 : 4, "report", generatePath, null, title, outFiles);
            // A successful run over zero rows becomes WARNING, matching the "no data" protocol
            // line.
            return status == GenerateStatusEnum.SUCCESSFUL && data.Rows.Count == 0 ? GenerateStatusEnum.WARNING : status;
        }

        /// <summary>Файл отчета генератором Repmaker (reportType: 1 - Excel, 4 - HTML).</summary>
        private GenerateStatusEnum Make(DataSet template, DataSet data, int reportType, string templateName, string generatePath, string webPath, string title, List<string> outFiles)
        {
            var maker = new Allabex.Repmaker.Repmaker { reportType = reportType };
            // Fill passes null here and leaves the document title unset.
            if (title != null)
                maker.HTML_settings.DocumentTitle = title;
            List<string> files = maker.ReportGenerate(template, data, m_nastr, generatePath, webPath, templateName);
            // Repmaker's protocol is split into lines, empty lines are dropped, and the rest are
            // appended to Protocol.
            foreach (string line in maker.protocol.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                Protocol.Add(line);
            // A single result starting with "#" counts as a failure: Error is returned and no file
            // names are passed back.
            if (files.Count == 1 && files[0].StartsWith("#"))
                return GenerateStatusEnum.Error;
            outFiles.AddRange(files);
            return GenerateStatusEnum.SUCCESSFUL;
        }
    }
}
