using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using Allabex.Core.ReportManager;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Meta.DomainObjects;

namespace Allabex.Core.ReportGenerator.Base
{
    /// <summary>
    /// Генератор файла отчета в каталоге формирования. Шаблон списка (таблицы header и columns)
    /// выводится таблицей в файл HTML или в книгу Excel (XML Spreadsheet 2003); шаблон-книга
    /// (CellConvert) заполняется данными генератором Repmaker: Excel - книга, Word - HTML; PDF не
    /// формируется.
    /// </summary>
    public class Generator
    {
        private readonly DataTable m_nastr;

        public Generator(DataTable nastr)
        {
            m_nastr = nastr;
            Protocol = new Protocol();
        }

        public Protocol Protocol { get; private set; }

        public GenerateStatusEnum Generate(DataSet data, TemplateClass template, ReportFormatEnum format, string generatePath, string webPath, out List<string> outFiles)
        {
            DataTable header = template.Template == null ? null : template.Template.Tables["header"];
            DataTable columns = template.Template == null ? null : template.Template.Tables["columns"];
            if (columns == null)
                return Fill(data, template, format, generatePath, webPath, out outFiles);
            string title = header != null && header.Rows.Count > 0 ? Convert.ToString(header.Rows[0]["header"]) : string.Empty;
            string footer = header != null && header.Rows.Count > 0 ? Convert.ToString(header.Rows[0]["footer"]) : string.Empty;
            return Write(data.Tables.Count > 0 ? data.Tables[0] : new DataTable(), columns, title, footer, format, generatePath, out outFiles);
        }

        public GenerateStatusEnum Generate(ReportTaskArguments task, string generatePath, string webPath, out List<string> outFiles)
        {
            DataSet data = task.ReportData.PrintDataSets.Data;
            return Write(data != null && data.Tables.Count > 0 ? data.Tables[0] : new DataTable(), null, task.ReportBaseParameters.Title, string.Empty,
                task.ReportBaseParameters.ReportFormat, generatePath, out outFiles);
        }

        private GenerateStatusEnum Fill(DataSet data, TemplateClass template, ReportFormatEnum format, string generatePath, string webPath, out List<string> outFiles)
        {
            outFiles = new List<string>();
            if (format == ReportFormatEnum.PDF)
            {
                Protocol.Add("Формат PDF не поддерживается генератором отчетов.");
                return GenerateStatusEnum.Error;
            }
            var maker = new Allabex.Repmaker.Repmaker { reportType = format == ReportFormatEnum.Html || format == ReportFormatEnum.Word2007 ? 4 : 1 };
            List<string> files = maker.ReportGenerate(template.Template, data, m_nastr, generatePath, webPath, template.TemplateFile ?? "report");
            foreach (string line in maker.protocol.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                Protocol.Add(line);
            if (files.Count == 1 && files[0].StartsWith("#"))
                return GenerateStatusEnum.Error;
            outFiles.AddRange(files);
            return GenerateStatusEnum.SUCCESSFUL;
        }

        private GenerateStatusEnum Write(DataTable data, DataTable columns, string title, string footer, ReportFormatEnum format, string generatePath, out List<string> outFiles)
        {
            outFiles = new List<string>();
            var names = new List<string>();
            var captions = new List<string>();
            if (columns != null)
                foreach (DataRow column in columns.Rows)
                {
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

            Directory.CreateDirectory(generatePath);
            string file = Path.Combine(generatePath, string.Format("report_{0:yyyyMMdd_HHmmss}_{1}.{2}", DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8), format == ReportFormatEnum.Excel ? "xls" : "html"));
            var text = new StringBuilder();
            if (format == ReportFormatEnum.Excel)
            {
                text.Append("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Отчет\"><Table>");
                if (!string.IsNullOrEmpty(title)) text.AppendFormat("<Row><Cell><Data ss:Type=\"String\">{0}</Data></Cell></Row>", WebUtility.HtmlEncode(title));
                text.Append("<Row>");
                foreach (string caption in captions) text.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", WebUtility.HtmlEncode(caption));
                text.Append("</Row>");
                foreach (DataRow row in data.Rows)
                {
                    text.Append("<Row>");
                    foreach (string name in names) text.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", WebUtility.HtmlEncode(Convert.ToString(row[name])));
                    text.Append("</Row>");
                }
                if (!string.IsNullOrEmpty(footer)) text.AppendFormat("<Row><Cell><Data ss:Type=\"String\">{0}</Data></Cell></Row>", WebUtility.HtmlEncode(footer));
                text.Append("</Table></Worksheet></Workbook>");
            }
            else
            {
                text.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body><h3>{0}</h3><table border=\"1\"><tr>", WebUtility.HtmlEncode(title));
                foreach (string caption in captions) text.AppendFormat("<th>{0}</th>", WebUtility.HtmlEncode(caption));
                text.Append("</tr>");
                foreach (DataRow row in data.Rows)
                {
                    text.Append("<tr>");
                    foreach (string name in names) text.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(Convert.ToString(row[name])));
                    text.Append("</tr>");
                }
                text.AppendFormat("</table><p>{0}</p></body></html>", WebUtility.HtmlEncode(footer));
            }
            File.WriteAllText(file, text.ToString(), Encoding.UTF8);
            outFiles.Add(file);
            return data.Rows.Count == 0 ? GenerateStatusEnum.WARNING : GenerateStatusEnum.SUCCESSFUL;
        }
    }
}
