using System.Data;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Корреспондент и счета пользователя (процедура web_get_user_corr_data): ACCOUNT, CACCOUNT,
    /// CCORR, CORR_N, DEFAULT (1 - счет по умолчанию).
    /// </summary>
    public class UserInfoAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: имя пользователя (null - текущий), все счета (true) или только счет по умолчанию.
        /// </summary>
        public UserInfoOutcome LoadOutcome(CommandArguments arguments)
        {
            object user = Argument(arguments, 0) ?? ApplicationContext.Current.UserName;
            object all = Argument(arguments, 1) ?? true;
            DataSet ds = ExecuteProcedure(arguments, "web_get_user_corr_data",
                Parameter("@cUserName", user),
                Parameter("@bAllAccounts", all));
            return new UserInfoOutcome { Data = ds };
        }
    }
}
