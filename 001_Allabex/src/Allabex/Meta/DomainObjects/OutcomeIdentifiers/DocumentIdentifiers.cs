/*
 * Carry the parameters of document commands: opening a record for editing, saving it, fetching a
 * form or dispense-form schema, and running a service mode over marked records. The save
 * identifier extends the edit identifier, so it inherits ObjectCode, Link and a pre-built filter,
 * and adds the edited data, aliases and stamp. Schema identifiers fix their object code at
 * construction. Every type here is Serializable and implements IOutcomeIdentifier, directly or
 * through its base.
 */
using System;
using System.Collections.Generic;
using Allabex.Core.Collections;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.OutcomeFilters;

namespace Allabex.Meta.DomainObjects.OutcomeIdentifiers
{
    /// <summary>
    /// Документ для редактирования: объект, запись и отбор.
    /// </summary>
    [Serializable]
    public class DocumentEditIdentifier : IOutcomeIdentifier
    {
        public DocumentEditIdentifier()
        {
            // The filter is created as a DocumentEditFilterData while the property is typed as
            // DocumentFilterData, so FilterData is non-null right after construction.
            FilterData = new DocumentEditFilterData();
        }

        public string ObjectCode { get; set; }
        public string Link { get; set; }
        public DocumentFilterData FilterData { get; set; }
    }

    /// <summary>
    /// Сохранение документа: данные, псевдонимы таблиц и отметка версии.
    /// </summary>
    [Serializable]
    public class DocumentSaveIdentifier : DocumentEditIdentifier
    {
        /// <summary>
        /// The parameterless base constructor runs first, so a save identifier also starts with an
        /// empty DocumentEditFilterData. DocumentEditOutcome, Aliases, Stamp and TemplateName stay
        /// null until set.
        /// </summary>
        public DocumentSaveIdentifier(string objectCode, string link)
        {
            ObjectCode = objectCode;
            Link = link;
        }

        public DocumentEditOutcome DocumentEditOutcome { get; set; }
        public ObjectAliases Aliases { get; set; }
        public string Stamp { get; set; }
        public string TemplateName { get; set; }
    }

    /// <summary>
    /// Схема формы объекта.
    /// </summary>
    [Serializable]
    public class DocumentSchemaIdentifier : IOutcomeIdentifier
    {
        public DocumentSchemaIdentifier(string objectCode)
        {
            ObjectCode = objectCode;
        }

        /// <summary>
        /// The setter is private, so the object code can only come from the constructor, including
        /// for DispenseEditSchemaIdentifier.
        /// </summary>
        public string ObjectCode { get; private set; }
        public string Link { get; set; }
    }

    /// <summary>
    /// Схема формы разноски (распределения) документа.
    /// </summary>
    [Serializable]
    public class DispenseEditSchemaIdentifier : DocumentSchemaIdentifier
    {
        public DispenseEditSchemaIdentifier(string objectCode, string linkVar) : base(objectCode)
        {
            LinkVar = linkVar;
        }

        public string LinkVar { get; set; }
        public bool DispenseSplitMode { get; set; }
    }

    /// <summary>
    /// Сервисный режим объекта над отмеченными записями.
    /// </summary>
    [Serializable]
    public class ServiceModuleIdentifier : IOutcomeIdentifier
    {
        public string ObjectCode { get; set; }

        /// <summary>
        /// Код режима (кнопки).
        /// </summary>
        public string Mode { get; set; }
        /// <summary>
        /// None of the list properties are created here; they are null until the caller assigns
        /// them.
        /// </summary>
        public List<string> Links { get; set; }
        public bool SkipLinks { get; set; }
        public string TableLinks { get; set; }
        public string TableDict { get; set; }
        public List<string> DictLinks { get; set; }

        /// <summary>
        /// Пары (признак "1" - добавлена, "0" - удалена; запись справочника).
        /// </summary>
        public List<string[]> DictValues { get; set; }
        public string CloseCode { get; set; }
        public bool NCheck { get; set; }
        public SerializableStringDictionary ObjectParameters { get; set; }
    }
}
