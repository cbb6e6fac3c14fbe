/*
 * Builds a document search form and the selection condition for it by calling two stored
 * procedures with the same object code. That code is the filter's document code when set, and the
 * identifier's object code otherwise. LoadOutcome returns the form's fields and records.
 * GetFilterCondition serializes the entered search data to XML and returns the condition text as a
 * list of strings.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers.MacroIdentifiers;

namespace Allabex.Meta.DomainObjects.Adapters.MacroAdapters
{
    /// <summary>
    /// Поиск документов: поля формы поиска (процедура web_doc_filter - поля и записи) и условие
    /// отбора по заполненным полям (web_doc_filter_condition, поля передаются XML-ом набора данных).
    /// </summary>
    public class GetDocFilterAdapter : DomainObjectAdapter
    {
        public DocumentEditOutcome LoadOutcome(CommandArguments arguments)
        {
            var identifier = (GetDocFilterIdentifier)((LoadCommandArguments)arguments).Identifier;
            return ExecuteOutcome<DocumentEditOutcome>(arguments, "web_doc_filter",
                Parameter("@cObjCode", identifier.FilterData.DocCode ?? identifier.ObjectCode),
                Parameter("@cSearchCode", identifier.SearchCode));
        }

        /// <summary>
        /// Условие отбора: первый элемент - текст условия.
        /// </summary>
        public List<string> GetFilterCondition(CommandArguments arguments)
        {
            var identifier = (GetDocFilterIdentifier)((LoadCommandArguments)arguments).Identifier;
            string xml = null;
            // With no search data the XML stays null, and the procedure receives a null
            // @xSearchData.
            if (identifier.SearchData != null)
            {
                using (var writer = new StringWriter())
                {
                    identifier.SearchData.WriteXml(writer);
                    xml = writer.ToString();
                }
            }
            DataSet ds = ExecuteProcedure(arguments, "web_doc_filter_condition",
                Parameter("@cObjCode", identifier.FilterData.DocCode ?? identifier.ObjectCode),
                Parameter("@xSearchData", xml));
            var result = new List<string>();
            // Each row's first column becomes one list item; a NULL cell becomes an empty string
            // through Convert.ToString.
            if (ds.Tables.Count > 0)
                foreach (DataRow row in ds.Tables[0].Rows)
                    result.Add(System.Convert.ToString(row[0]));
            // An empty result still yields one empty string, so a caller can always read element 0
            // as the condition text.
            if (result.Count == 0) result.Add(string.Empty);
            return result;
        }
    }
}
