using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects;

namespace Allabex.Budget.DomainObjects.Adapters
{
    /// <summary>
    /// Выбор КБК из справочника (процедура web_kbk_select, параметры - свойства DictionaryKBKIdentifier).
    /// </summary>
    public class DictionaryKBKAdapter : DomainObjectAdapter
    {
        public DocumentKBKSelectOutcome LoadOutcome(CommandArguments arguments)
        {
            object identifier = ((LoadCommandArguments)arguments).Identifier;
            return ExecuteOutcome<DocumentKBKSelectOutcome>(arguments, "web_kbk_select", IdentifierParameters(identifier));
        }
    }

    /// <summary>
    /// Бюджетная классификация.
    /// </summary>
    public class BudgetClassAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Схемы полей частей КБК для формы выбора (процедура web_get_bk_schema): таблица на часть,
        /// строки в формате схемы формы (OBJ_CODE, FIELD_ALIAS, FIELD_DATA, ASPTYPE, ...).
        /// </summary>
        public DataSet GetSchema(CommandArguments arguments)
        {
            return ExecuteProcedure(arguments, "web_get_bk_schema");
        }
    }
}
