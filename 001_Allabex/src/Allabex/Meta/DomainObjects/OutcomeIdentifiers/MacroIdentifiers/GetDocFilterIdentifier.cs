/*
 * Carry the arguments of a document search for one object. The object code, link and filter
 * instance are fixed at construction, while the filter's own fields and the search inputs stay
 * writable.
 */
using System;
using System.Data;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.OutcomeFilters;

namespace Allabex.Meta.DomainObjects.OutcomeIdentifiers.MacroIdentifiers
{
    /// <summary>
    /// Поиск документов объекта: условия поиска SearchCode или заполненные поля SearchData.
    /// </summary>
    [Serializable]
    public class GetDocFilterIdentifier : IOutcomeIdentifier
    {
        public GetDocFilterIdentifier(string objectCode, string link)
        {
            ObjectCode = objectCode;
            Link = link;
            FilterData = new DocumentFilterData();
        }

        public string ObjectCode { get; private set; }
        public string Link { get; private set; }
        /// <summary>
        /// The setter is private, but the DocumentFilterData created in the constructor is mutable,
        /// so callers fill DocCode, CMode and Rid on this instance.
        /// </summary>
        public DocumentFilterData FilterData { get; private set; }
        public string SearchCode { get; set; }
        public DataSet SearchData { get; set; }
    }
}
