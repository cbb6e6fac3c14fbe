using System;
using System.Data;
using Allabex.Core.DomainObjects;

namespace Allabex.Meta.DomainObjects
{
    /// <summary>
    /// Записи списка.
    /// </summary>
    [Serializable]
    public class DocumentListOutcome
    {
        public DataSet Data { get; set; }
    }

    /// <summary>
    /// Записи выбора КБК со схемами таблиц.
    /// </summary>
    [Serializable]
    public class DocumentKBKSelectOutcome : SchemableRelationalOutcome
    {
    }

    /// <summary>
    /// Подчинённые объекты документа: виды документов (колонка doc_type), например "BR" -
    /// бюджетная роспись, "LBO" - лимиты бюджетных обязательств.
    /// </summary>
    [Serializable]
    public class ChildObjects
    {
        private readonly string[] m_types;

        public ChildObjects(string[] documentTypes)
        {
            m_types = documentTypes ?? new string[0];
        }

        public bool IsBR()
        {
            return Array.Exists(m_types, t => string.Equals(t, "BR", StringComparison.OrdinalIgnoreCase));
        }

        public bool IsLimit()
        {
            return Array.Exists(m_types, t => string.Equals(t, "LBO", StringComparison.OrdinalIgnoreCase));
        }
    }
}
