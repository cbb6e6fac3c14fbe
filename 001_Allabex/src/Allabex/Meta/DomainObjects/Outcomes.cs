using System;
using System.Collections;
using System.Collections.Specialized;
using Allabex.Core.DomainObjects;

namespace Allabex.Meta.DomainObjects
{
    /// <summary>
    /// Данные документа для редактирования.
    /// </summary>
    [Serializable]
    public class DocumentEditOutcome : SchemableRelationalOutcome
    {
        /// <summary>
        /// HTML-протокол, если вместо данных режим вернул протокол.
        /// </summary>
        public HtmlResult HtmlResult { get; set; }

        /// <summary>
        /// Отметка версии данных (для контроля изменения при сохранении).
        /// </summary>
        public string Stamp { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// Протокол доступа к документу (например, кем он занят), если доступ ограничен.
        /// </summary>
        public string AccessProtocol { get; set; }
    }

    /// <summary>
    /// Схема формы: элементы управления по кодам в порядке следования.
    /// </summary>
    [Serializable]
    public class DocumentEditSchemaOutcome
    {
        public DocumentEditSchemaOutcome()
        {
            ControlSchemas = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
        }

        public OrderedDictionary ControlSchemas { get; set; }
        public DateTime ModificationTime { get; set; }

        /// <summary>
        /// Схема не изменилась с времени, переданного в аргументах команды.
        /// </summary>
        public bool IsNotModified { get; set; }
    }

    /// <summary>
    /// Схема списка документов.
    /// </summary>
    [Serializable]
    public class DocumentListSchemaOutcome : DocumentEditSchemaOutcome
    {
    }

    /// <summary>
    /// Настройки объекта: свойства (без учёта регистра имён) и псевдонимы таблиц.
    /// </summary>
    [Serializable]
    public class DocumentSettingsOutcome
    {
        public DocumentSettingsOutcome()
        {
            Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Код объекта настроек.
        /// </summary>
        public string Code { get; set; }
        public Hashtable Properties { get; set; }
        public ObjectAliases ObjectAliases { get; set; }
        public ChildObjects ChildObjects { get; set; }

        public string Title
        {
            get { return Property("TITLE"); }
        }

        public string Name
        {
            get { return Title; }
        }

        /// <summary>
        /// Колонка ключа записи в списке.
        /// </summary>
        public string OpenCode
        {
            get { return Property("OPEN_CODE"); }
        }

        /// <summary>
        /// Колонка признака закрытой (удалённой) записи.
        /// </summary>
        public string CloseCode
        {
            get { return Property("CLOSE_CODE"); }
        }

        /// <summary>
        /// Объекты обмена электронными документами (выгрузка и загрузка).
        /// </summary>
        public string EODExportCode
        {
            get { return Property("EOD_EXPORT_CODE"); }
        }

        public string EODImportCode
        {
            get { return Property("EOD_IMPORT_CODE"); }
        }

        private string Property(string name)
        {
            return Properties[name] == null ? string.Empty : Properties[name].ToString();
        }
    }

    /// <summary>
    /// Рабочий период пользователя.
    /// </summary>
    [Serializable]
    public class BusinessPeriodOutcome
    {
        public DateTime CurrentDate { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
