using System;

namespace Allabex.Meta.DomainObjects.OutcomeFilters
{
    /// <summary>
    /// Отбор данных документа: код документа, режим и идентификатор запроса.
    /// </summary>
    [Serializable]
    public class DocumentFilterData
    {
        public string DocCode { get; set; }
        public string CMode { get; set; }
        public Guid Rid { get; set; }
    }

    /// <summary>
    /// Отбор данных документа для редактирования.
    /// </summary>
    [Serializable]
    public class DocumentEditFilterData : DocumentFilterData
    {
    }
}
