using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.DataHelpers;

namespace Allabex.Budget.EOD.Models.Service
{
    /// <summary>
    /// Файлы пакета "умного импорта" и режим импорта.
    /// </summary>
    [Serializable]
    public class BeginImportContainer
    {
        /// <param name="fromArchive">Файлы - архивы (распаковывает сервер)</param>
        /// <param name="showList">Показать список документов пакета для выбора</param>
        /// <param name="directImport">Сразу импортировать документы объекта по умолчанию</param>
        /// <param name="deleteFiles">Удалить файлы после чтения</param>
        public BeginImportContainer(List<string> files, string objectCode, string protocolCode, bool fromArchive, bool showList, bool directImport, bool deleteFiles)
        {
            Files = files ?? new List<string>();
            ObjectCode = objectCode;
            ProtocolCode = protocolCode;
            FromArchive = fromArchive;
            ShowList = showList;
            DirectImport = directImport;
            DeleteFiles = deleteFiles;
        }

        public List<string> Files { get; private set; }
        public string ObjectCode { get; private set; }
        public string ProtocolCode { get; private set; }
        public bool FromArchive { get; private set; }
        public bool ShowList { get; private set; }
        public bool DirectImport { get; private set; }
        public bool DeleteFiles { get; private set; }
    }

    /// <summary>
    /// Документы пакета, отмеченные для импорта.
    /// </summary>
    [Serializable]
    public class CheckedDocumentsForImport
    {
        public List<int> CheckedLinks { get; set; }
    }

    /// <summary>
    /// Итог шага импорта: протокол (HtmlResult) или список документов пакета (Result - DataSet).
    /// </summary>
    [Serializable]
    public class ImportLongCommandResult
    {
        public HtmlResult HtmlResult { get; set; }
        public object Result { get; set; }
    }

    /// <summary>
    /// "Умный импорт" электронных документов: файлы пакета передаются процедуре web_eod_import
    /// (по одному), отмеченные документы - процедуре web_eod_import_continue. Таблица с колонкой
    /// xmlheader - протокол, иначе - список документов пакета.
    /// </summary>
    public class ImportService : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: идентификатор команды, BeginImportContainer, признак повторного импорта.
        /// </summary>
        public ImportLongCommandResult BeginImport(CommandArguments arguments)
        {
            var container = (BeginImportContainer)Argument(arguments, 1);
            var data = new DataSet();
            foreach (string file in container.Files)
            {
                DataSet part = ExecuteProcedure(arguments, "web_eod_import",
                    Parameter("@cObjCode", container.ObjectCode),
                    Parameter("@cProtocolCode", container.ProtocolCode),
                    Parameter("@cFileName", Path.GetFileName(file)),
                    Parameter("@bContent", File.ReadAllBytes(file)),
                    Parameter("@bArchive", container.FromArchive ? 1 : 0),
                    Parameter("@bDirect", container.DirectImport ? 1 : 0));
                if (container.DeleteFiles) File.Delete(file);
                foreach (DataTable table in part.Tables)
                {
                    if (data.Tables.Count == 0) data.Tables.Add(table.Copy());
                    else data.Tables[0].Merge(table);
                }
            }
            return Outcome(arguments, data, container.ShowList);
        }

        /// <summary>
        /// Аргументы: CheckedDocumentsForImport.
        /// </summary>
        public ImportLongCommandResult ContinueImport(CommandArguments arguments)
        {
            var documents = (CheckedDocumentsForImport)Argument(arguments, 0);
            DataSet data = ExecuteProcedure(arguments, "web_eod_import_continue",
                Parameter("@cLinks", string.Join(",", (documents.CheckedLinks ?? new List<int>()).ConvertAll(l => l.ToString()).ToArray())));
            return Outcome(arguments, data, false);
        }

        private static ImportLongCommandResult Outcome(CommandArguments arguments, DataSet data, bool showList)
        {
            bool protocol = data.Tables.Count == 0 || data.Tables[0].Columns.Contains("xmlheader");
            if (showList && !protocol)
                return new ImportLongCommandResult { Result = data };
            return new ImportLongCommandResult { HtmlResult = HtmlReportHelper.GetHtmlCode(arguments, data), Result = data };
        }
    }
}
