using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace Allabex.Meta.DomainObjects.Adapters
{
    /// <summary>
    /// Печатные формы: шаблоны объекта (процедура web_print_templates: LINK, obj_name, shablon,
    /// CHECKED), данные отчета и документа для печати (web_print_data), процедура ExecSQ отчета
    /// (web_print_execsq) и шаблон печати списка.
    /// </summary>
    public class PrintAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: код объекта, -, линк отчета, линк варианта, имя шаблона.
        /// </summary>
        public PrintOutcome GetNameShablons(CommandArguments arguments)
        {
            DataSet templates = ExecuteProcedure(arguments, "web_print_templates",
                Parameter("@cObjCode", Argument(arguments, 0)),
                Parameter("@cShablon", Argument(arguments, 4)));
            return new PrintOutcome { Code = Convert.ToString(Argument(arguments, 0)), DataTemplate = templates, TaskArguments = new ReportTaskArguments() };
        }

        /// <summary>
        /// Готовит задание печати по отмеченному шаблону (CHECKED = 1); без шаблонов - ошибка входных данных.
        /// </summary>
        public void PrepareTemplate(PrintOutcome outcome)
        {
            if (outcome.TaskArguments == null)
                outcome.TaskArguments = new ReportTaskArguments();
            DataRow[] rows = outcome.DataTemplate == null || outcome.DataTemplate.Tables.Count == 0 ? new DataRow[0] : outcome.DataTemplate.Tables[0].Select("CHECKED=1");
            if (rows.Length == 0)
            {
                outcome.TaskArguments.InputErrorStatusCode = GenerateErrorStatusEnum.ERROR;
                outcome.TaskArguments.InputGenerateStatusCode = GenerateStatusEnum.ERROR;
                outcome.TaskArguments.InputProtocol.Add(string.Format("Для объекта {0} не выбран шаблон печати.", outcome.Code));
                return;
            }
            outcome.TaskArguments.ReportBaseParameters.Title = Convert.ToString(rows[0]["obj_name"]);
        }

        /// <summary>
        /// Аргументы: печатная форма, контролы отчета. Отборы передаются сервису вместе с формой.
        /// </summary>
        public PrintOutcome GetOtborsForPrintService(CommandArguments arguments)
        {
            return (PrintOutcome)Argument(arguments, 0);
        }

        /// <summary>
        /// Аргументы: печатная форма, ReportOutcome, период, пользователь, режим, ячейки.
        /// </summary>
        public PrintOutcome LoadReport(CommandArguments arguments)
        {
            var outcome = (PrintOutcome)Argument(arguments, 0);
            var report = (ReportOutcome)Argument(arguments, 1);
            return LoadData(arguments, outcome, report == null ? null : report.Link, null);
        }

        /// <summary>
        /// Аргументы: печатная форма, линки документов, -, данные документа, ячейки.
        /// </summary>
        public PrintOutcome LoadDoc(CommandArguments arguments)
        {
            var outcome = (PrintOutcome)Argument(arguments, 0);
            var links = Argument(arguments, 1) as List<string>;
            var docData = Argument(arguments, 3) as DataSet;
            if (docData != null)
            {
                outcome.TaskArguments.ReportData.PrintDataSets.Data = docData;
                return outcome;
            }
            return LoadData(arguments, outcome, null, links == null ? null : string.Join(",", links));
        }

        private static PrintOutcome LoadData(CommandArguments arguments, PrintOutcome outcome, string link, string links)
        {
            if (outcome.TaskArguments.InputErrorStatusCode != GenerateErrorStatusEnum.SUCCESSFUL)
                return outcome;
            outcome.TaskArguments.ReportData.PrintDataSets.Data = ExecuteProcedure(arguments, "web_print_data",
                Parameter("@cObjCode", outcome.Code), Parameter("@cLink", link), Parameter("@cLinks", links));
            outcome.TaskArguments.ReportData.PrintDataSets.Nastr = GetDefaultNastr().Tables[0];
            outcome.TaskArguments.ReportBaseParameters.ReportFormat = ReportFormatEnum.Excel;
            return outcome;
        }

        /// <summary>
        /// Шаблон выводится в копию, исходный выбор шаблонов не меняется.
        /// </summary>
        public void CopyTemplate(PrintOutcome outcome)
        {
            if (outcome.DataTemplate != null)
                outcome.DataTemplate = outcome.DataTemplate.Copy();
        }

        /// <summary>
        /// Аргументы: код документа. Шаблоны печати документа.
        /// </summary>
        public DataTable GetNameTemplateDoc(CommandArguments arguments)
        {
            DataSet templates = ExecuteProcedure(arguments, "web_print_templates", Parameter("@cObjCode", Argument(arguments, 0)), Parameter("@cShablon", null));
            return templates.Tables.Count > 0 ? templates.Tables[0] : null;
        }

        /// <summary>
        /// Аргументы: ReportOutcome, ReportIdentifier с причиной формирования. Возвращает данные
        /// процедуры ExecSQ отчета.
        /// </summary>
        public object[] GetDataExecSQ(CommandArguments arguments)
        {
            var report = (ReportOutcome)Argument(arguments, 0);
            var identifier = (ReportIdentifier)Argument(arguments, 1);
            var result = new SchemableRelationalOutcome();
            result.Data = ExecuteProcedure(arguments, "web_print_execsq", Parameter("@cLink", report.Link),
                Parameter("@cDocCode", identifier.SummaryDocument == null ? null : identifier.SummaryDocument.ObjCode));
            return new object[] { result };
        }

        /// <summary>
        /// Аргументы: код, заголовок, сноска, итоги, имена, заголовки, ширины, выравнивания и типы
        /// колонок. Шаблон списка: таблицы header и columns.
        /// </summary>
        public DataSet GetSpisokProp(CommandArguments arguments)
        {
            var template = new DataSet();
            DataTable header = template.Tables.Add("header");
            foreach (string column in new[] { "code", "header", "footer", "total", "grouping" })
                header.Columns.Add(column);
            header.Rows.Add(Argument(arguments, 0), Argument(arguments, 1), Argument(arguments, 2), Argument(arguments, 3), "0");
            DataTable columns = template.Tables.Add("columns");
            foreach (string column in new[] { "name", "caption", "width", "align", "type" })
                columns.Columns.Add(column);
            var names = (IList)Argument(arguments, 4);
            for (int i = 0; i < names.Count; i++)
                columns.Rows.Add(names[i], Item(arguments, 5, i), Item(arguments, 6, i), Item(arguments, 7, i), Item(arguments, 8, i));
            return template;
        }

        private static object Item(CommandArguments arguments, int argument, int index)
        {
            var list = Argument(arguments, argument) as IList;
            return list != null && list.Count > index ? list[index] : null;
        }

        /// <summary>
        /// Настройки формирования по умолчанию: одна строка (font, font_size, orientation).
        /// </summary>
        public static DataSet GetDefaultNastr()
        {
            var nastr = new DataSet();
            DataTable table = nastr.Tables.Add("nastr");
            table.Columns.Add("font");
            table.Columns.Add("font_size", typeof(int));
            table.Columns.Add("orientation");
            table.Rows.Add("Arial", 10, "portrait");
            return nastr;
        }

        /// <summary>
        /// Формат файла по значению настройки NASTR_SERVER_REPORT_MODE: 1 - Excel, иначе HTML.
        /// </summary>
        public static ReportFormatEnum GetReportFormat(string value)
        {
            return Convert.ToString(value).Trim() == "1" ? ReportFormatEnum.Excel : ReportFormatEnum.Html;
        }
    }
}
