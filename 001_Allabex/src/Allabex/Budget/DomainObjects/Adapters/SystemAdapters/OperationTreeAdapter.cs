using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.Adapters;

namespace Allabex.Budget.DomainObjects.Adapters.SystemAdapters
{
    /// <summary>
    /// Дерево операции (процедура web_operation_tree): строки SORT, LINK_SELF, NAME, CODE, LINK,
    /// IMAGE_ID, COMMAND_EDITOR.
    /// </summary>
    public class OperationTreeAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: код операции.
        /// </summary>
        public DataSet LoadDataSet(CommandArguments arguments)
        {
            return ExecuteProcedure(arguments, "web_operation_tree", Parameter("@cOper", Argument(arguments, 0)));
        }

        /// <summary>
        /// Имя значка узла по коду изображения ("default", если не задан).
        /// </summary>
        public static string GetImage(string imageId)
        {
            return string.IsNullOrEmpty(imageId) || imageId.Trim().Length == 0 ? "default" : imageId.Trim();
        }
    }
}
