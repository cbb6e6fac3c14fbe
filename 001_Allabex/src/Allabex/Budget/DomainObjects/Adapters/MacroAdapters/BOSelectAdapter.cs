/*
 * Loads budget obligations for selection by running web_bo_select with parameters built from the
 * load command's identifier, and wraps the returned DataSet as the Data of a DocumentListOutcome.
 */
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects;

namespace Allabex.Budget.DomainObjects.Adapters.MacroAdapters
{
    /// <summary>
    /// Выбор бюджетных обязательств (процедура web_bo_select, параметры - свойства BOSelectIdentifier).
    /// </summary>
    public class BOSelectAdapter : DomainObjectAdapter
    {
        public DocumentListOutcome LoadOutcome(CommandArguments arguments)
        {
            // The cast requires a LoadCommandArguments; passing plain CommandArguments throws
            // InvalidCastException before any database call.
            object identifier = ((LoadCommandArguments)arguments).Identifier;
            return new DocumentListOutcome { Data = ExecuteProcedure(arguments, "web_bo_select", IdentifierParameters(identifier)) };
        }
    }
}
