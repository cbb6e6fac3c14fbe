/*
 * Thin static wrappers over two stored procedures, each run through DataProvider with freshly
 * built command arguments. AddUser reports its outcome as a string code instead of throwing for
 * SQL errors, while WiShow returns the procedure's DataSet unchanged.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Allabex.Core.Data;
using Allabex.Core.Data.Client;

namespace WebBudget
{
    /// <summary>
    /// Класс оберка для методов портала
    /// </summary>
    public class UtilsPortal
    {
        /// <summary>
        /// Добавление пользователя
        /// </summary>
        public static string AddUser(string name, string pass, string admi, string note)
        {
            try
            {
                Logger.Info(string.Format("Запрос создания пользователя [{0}]", name));
                CommandArguments cArgs = CommandArgumentsBuilder.Create();                
                // An empty admi value is sent as "0"; the other values go through as given.
                DataProvider.ExecuteNonQuery(cArgs, null, CommandType.StoredProcedure, "dbo.admin_add_user",
                       DataProvider.CreateParameter(cArgs, "cLoginName", name),
                       DataProvider.CreateParameter(cArgs, "cPassword", pass),
                       DataProvider.CreateParameter(cArgs, "AdmArm", Utils.IsStringEmpty(admi) ? "0" : admi),
                       DataProvider.CreateParameter(cArgs, "cNote", note),
                       DataProvider.CreateParameter(cArgs, "@nBitComplexId", 67108863)
                    );
            }
            catch (SqlException ex)
            {
                // Severity-15 SQL errors return the server's message to the caller. Other SQL
                // errors return "0", and exceptions of other types propagate.
                var r = ex.Class == 15 ? ex.Message : "0";
                Logger.Info(string.Format("Ошибка создания пользователя с результатом [{0}]", r));
                return r;
            }
            // "1" means the procedure ran without a SQL error.
            return "1";
        }
        /// <summary>
        /// Проверка возможности считать проект по коду и ссылке
        /// </summary>
        public static DataSet WiShow(string code, string link)
        {
            CommandArguments cArgs = CommandArgumentsBuilder.Create();
            // Passes code and link to dbo.wi_show and returns its result as a DataSet.
            return DataProvider.ExecuteDataSet(cArgs, null, CommandType.StoredProcedure, "dbo.wi_show", 1,
                DataProvider.CreateParameter(cArgs, "Code", code), DataProvider.CreateParameter(cArgs, "Link", link));
        }
    }
}
