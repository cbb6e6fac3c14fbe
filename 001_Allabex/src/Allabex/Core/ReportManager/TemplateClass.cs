using System;
using System.Data;

namespace Allabex.Core.ReportManager
{
    /// <summary>
    /// Шаблон отчета-списка: таблица "header" (code, header, footer, total, grouping) и таблица
    /// "columns" (name, caption, width, align, type).
    /// </summary>
    [Serializable]
    public class TemplateClass
    {
        public TemplateClass(DataSet template, string templateFile, DataSet groupData)
        {
            Template = template;
            TemplateFile = templateFile;
        }

        public DataSet Template { get; private set; }
        public string TemplateFile { get; private set; }

        /// <summary>
        /// Шаблон использует группировку (header.grouping = 1).
        /// </summary>
        public static bool CheckGroupingModeTemplate(DataSet template)
        {
            DataTable header = template == null ? null : template.Tables["header"];
            return header != null && header.Rows.Count > 0 && header.Columns.Contains("grouping")
                && Convert.ToString(header.Rows[0]["grouping"]) == "1";
        }
    }
}
