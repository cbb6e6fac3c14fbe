/*
 * Carry the results of loading a report and of preparing a print task. ReportOutcome holds the
 * report controls, variant, toolbar and grouping data, and starts with an empty table of
 * hierarchical selections. PrintOutcome pairs the object's templates with a ReportTaskArguments,
 * whose constructor builds the nested chain down to PrintDataSets. Once TaskArguments is assigned,
 * ReportData.PrintDataSets can be reached without null checks.
 */
using System;
using System.Collections;
using System.Data;
using Allabex.Core.ReportManager;
using Allabex.Core.ReportManager.Enumerators;

namespace Allabex.Meta.DomainObjects
{
    /// <summary>
    /// Загруженный отчет: его контролы (ReportControls), вариант, панель инструментов, данные
    /// группировки и иерархические отборы по именам.
    /// </summary>
    [Serializable]
    public class ReportOutcome
    {
        public ReportOutcome()
        {
            // Created empty, so entries can be added by name without creating the table first.
            HierarchicalTrees = new Hashtable();
        }

        public string Link { get; set; }
        public object ReportControls { get; set; }
        public string VariantName { get; set; }
        public string ToolbarCode { get; set; }
        public bool IsAdmin { get; set; }
        public DataSet GroupAndSort { get; set; }
        public Hashtable HierarchicalTrees { get; set; }
    }

    /// <summary>
    /// Печатная форма: шаблоны объекта (DataTemplate, отмеченный - CHECKED = 1) и задание печати.
    /// </summary>
    [Serializable]
    public class PrintOutcome
    {
        public string Code { get; set; }
        public DataSet DataTemplate { get; set; }
        public ReportTaskArguments TaskArguments { get; set; }
    }

    [Serializable]
    public class ReportTaskArguments
    {
        public ReportTaskArguments()
        {
            // Each nested object is created here, so InputProtocol, ReportBaseParameters and
            // ReportData are non-null after construction. The two status codes start at their
            // enum's zero value.
            InputProtocol = new Protocol();
            ReportBaseParameters = new ReportBaseParameters();
            ReportData = new ReportData();
        }

        public GenerateErrorStatusEnum InputErrorStatusCode { get; set; }
        public GenerateStatusEnum InputGenerateStatusCode { get; set; }
        public Protocol InputProtocol { get; set; }
        public ReportBaseParameters ReportBaseParameters { get; set; }
        public ReportData ReportData { get; set; }
    }

    [Serializable]
    public class ReportBaseParameters
    {
        public string Title { get; set; }
        public ReportFormatEnum ReportFormat { get; set; }
    }

    [Serializable]
    public class ReportData
    {
        public ReportData()
        {
            PrintDataSets = new PrintDataSets();
        }

        public PrintDataSets PrintDataSets { get; set; }
    }

    [Serializable]
    public class PrintDataSets
    {
        /// <summary>
        /// Both stay null until assigned; no constructor here creates them.
        /// </summary>
        public DataTable Nastr { get; set; }
        public DataSet Data { get; set; }
    }
}
