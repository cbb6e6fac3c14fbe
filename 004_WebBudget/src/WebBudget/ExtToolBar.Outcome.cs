using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    public partial class ExtToolBar
    {
        /// <summary>
        /// Панель инструментов объекта; права на объект ограничены маской addMask и дополнены orMask.
        /// </summary>
        private ToolbarOutcome GetToolbarOutcome()
        {
            CommandArguments arguments = CommandArgumentsBuilder.Create(objCode, modeVisible, varLink);
            ToolbarOutcome outcome = DomainProxy<ToolbarOutcome>.ExecuteCommand(new BaseToolbarAdapter().LoadOutcome, arguments);
            outcome.AccessMask = (outcome.AccessMask & addMask) | orMask;
            return outcome;
        }
    }
}
