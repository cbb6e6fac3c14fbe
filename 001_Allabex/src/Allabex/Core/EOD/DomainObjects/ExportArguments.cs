using System;
using System.Collections.Generic;

namespace Allabex.Core.EOD.DomainObjects
{
    /// <summary>
    /// Выгрузка документов объекта по протоколу обмена.
    /// </summary>
    [Serializable]
    public class ExportArguments
    {
        /// <param name="comment">Примечание к выгрузке</param>
        /// <param name="target">Папка выгрузки на сервере (null - по настройке протокола)</param>
        public ExportArguments(string objectCode, string protocolCode, List<string> links, string comment, string target)
        {
            ObjectCode = objectCode;
            ProtocolCode = protocolCode;
            Links = links ?? new List<string>();
            Comment = comment;
            Target = target;
        }

        public string ObjectCode { get; private set; }
        public string ProtocolCode { get; private set; }
        public List<string> Links { get; private set; }
        public string Comment { get; private set; }
        public string Target { get; private set; }
    }

    /// <summary>
    /// Итог выгрузки: HTML-протокол и выгруженные файлы.
    /// </summary>
    [Serializable]
    public class ExportResult
    {
        public string HtmlLog { get; set; }

        public List<ExportFileDescriptor> ExportFiles { get; set; }
    }

    /// <summary>
    /// Выгруженный файл: имя и текст.
    /// </summary>
    [Serializable]
    public class ExportFileDescriptor
    {
        public string FileName { get; set; }

        public string Text { get; set; }
    }
}
