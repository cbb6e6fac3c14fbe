using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Budget.DomainObjects.Adapters.SystemAdapters;

namespace Allabex.Budget.DomainObjects.Adapters
{
    /// <summary>
    /// Бюджетный счёт (процедура web_budget_account): таблица счёта и таблица общих реквизитов.
    /// </summary>
    public class BudgetAccountAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: счёт, корреспонденция.
        /// </summary>
        public RelationalOutcome LoadOutcome(CommandArguments arguments)
        {
            return new RelationalOutcome
            {
                Data = ExecuteProcedure(arguments, "web_budget_account",
                    Parameter("@nAccount", Argument(arguments, 0)), Parameter("@nCorr", Argument(arguments, 1)))
            };
        }
    }

    /// <summary>
    /// Связи документов.
    /// </summary>
    public class DocumentRelationAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Имя значка связанного документа; у удалённого - с окончанием "_del".
        /// </summary>
        public static string GetImage(string imageId, bool deleted)
        {
            string image = OperationTreeAdapter.GetImage(imageId);
            return deleted ? image + "_del" : image;
        }
    }

    /// <summary>
    /// Дополнительные реквизиты документов.
    /// </summary>
    public class AdditionalPropsAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Схема формы дополнительных реквизитов объекта (процедура web_get_extra_attr_schema):
        /// свойства, псевдонимы и строки полей (третья таблица). Аргументы: код объекта.
        /// </summary>
        public System.Data.DataSet GetSchema(CommandArguments arguments)
        {
            return ExecuteProcedure(arguments, "web_get_extra_attr_schema", Parameter("@cObjCode", Argument(arguments, 0)));
        }
    }
}
