using System;
using System.Collections.Generic;
using Allabex.Webservice.Lib.LongCommands;
using Allabex.Budget.EOD.Models.Service;
using Allabex.Core.DomainObjects;
using Allabex.Core.Multithreading;
using Allabex.Core.Data;
using System.Data;
using Allabex.Core;



namespace WebBudget
{
    /// <summary>
    /// "Обертка" умного импорта с асин. методом получения списка
    /// </summary>
    public class SmartImport
    {

        private readonly LongCommandProxy m_Proxy = new LongCommandProxy();
        private readonly ImportService m_ImportService = new ImportService();
        private const bool DIRECT_IMPORT = true;	// Сразу импортировать без показа списка документов
        private const bool SHOW_LIST = true;		// Показать список документов
        /// <summary>
        /// One token per instance is shared by Import and ContinueImport, so both steps run under
        /// the same cancel token.
        /// </summary>
        private Guid m_cancelToken = Guid.NewGuid();

        private Guid SessionId;
        private string ObjectCode;
        private string ProtocolCode;
        IBackgroundHandler bghandler;

        private string m_message;
        private int m_progress;
        private Exception m_exception;
        private BeginImportContainer m_fileContainer;
        private ImportLongCommandResult m_result;

        /// <summary>
        /// True only when the last result has no HTML part and carries a DataSet, meaning a
        /// document list is waiting for selection.
        /// </summary>
        public bool IsDocList
        {
            get { return (m_result != null) && (m_result.HtmlResult == null) && (m_result.Result is DataSet); }
        }
        public string HtmlCode
        {
            get { return m_result == null ? null : m_result.HtmlResult.HtmlCode; }
        }
        public DataSet DocList
        {
            get { return m_result == null ? null : m_result.Result as DataSet; }
        }

        /// <summary>
        /// Новый "умный импорт"
        /// </summary>
        /// <param name="objectCode"></param>
        /// <param name="protocolCode"></param>
        /// <param name="files"></param>
        public SmartImport(string objectCode, string protocolCode, List<string> files)
        {
            this.ObjectCode = objectCode;
            this.ProtocolCode = protocolCode;
            // Both codes are upper-cased here, so a null code throws at construction.
            m_fileContainer = new BeginImportContainer(files, this.ObjectCode.ToUpper(), this.ProtocolCode.ToUpper(), false, SHOW_LIST, DIRECT_IMPORT, true);
        }

        /// <summary>
        /// Выполнить "умный импорт", который выводит список для выбора, или сразу добавляет файл. Если в файле есть код объекта "по умолчанию", то эта операция возможна.
        /// </summary>
        public void Import()
        {
            // Each import call gets a fresh command id.
            var arguments = CommandArgumentsBuilder.Create(Guid.NewGuid(), m_fileContainer, false);
            var result = m_Proxy.ExecuteLongCommand<ImportLongCommandResult>(m_cancelToken, m_ImportService.BeginImport, arguments);

            var eRes = result.Result;
            // A failed command hands back its exception as the result value. It is rethrown here
            // so the caller sees the failure instead of an empty result.
            if (eRes is Exception)
                throw (eRes as Exception);

            // A result of any other type leaves m_result null, and then IsDocList is false and
            // DocList is null.
            m_result = result.Result as ImportLongCommandResult;
        }

        /// <summary>
        /// Продолжить "умный импорт" с отмеченными документами в списке
        /// </summary>
        /// <param name="links"></param>
        public void ContinueImport(List<int> links)
        {
            var checkedDocs = new CheckedDocumentsForImport { CheckedLinks = links };
            var arguments = CommandArgumentsBuilder.Create(checkedDocs);
            var result = m_Proxy.ExecuteLongCommand<ImportLongCommandResult>(m_cancelToken, m_ImportService.ContinueImport, arguments);
            // As in Import, an exception result is rethrown here.
            var eRes = result.Result;
            if (eRes is Exception)
                throw (eRes as Exception);

            m_result = result.Result as ImportLongCommandResult;
        }
    }
}
