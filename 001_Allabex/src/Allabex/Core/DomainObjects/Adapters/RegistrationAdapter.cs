using Allabex.Core.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.Webservice.Lib;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Регистрация пользователя: сведения о входе и пароле (процедура admin_check_pwl).
    /// </summary>
    public class RegistrationAdapter : DomainObjectAdapter
    {
        public enum PasswordMode
        {
            USER_CLIENT_INFO = 1,
            CHANGE_PASSWORD = 2,
            PASSWORD_EXPIRE = 3,
            GET_EXPIRE_DAYS = 6
        }

        /// <summary>
        /// Аргументы: режим (PasswordMode), затем до двух строковых параметров режима
        /// (логин; или старый и новый пароль). Возвращает код (отрицательный - ошибка) и сообщение.
        /// </summary>
        public QueryResult AdminCheckPwl(CommandArguments arguments)
        {
            object mode = Argument(arguments, 0);
            if (mode == null)
                return new QueryResult(-1, "Не задан режим проверки пароля.");
            DataSet ds = ExecuteProcedure(arguments, "admin_check_pwl",
                new SqlParameter("@nMode", SqlDbType.Int) { Value = Convert.ToInt32(mode) },
                new SqlParameter("@cParam1", SqlDbType.VarChar, 128) { Value = Argument(arguments, 1) ?? DBNull.Value },
                new SqlParameter("@cParam2", SqlDbType.VarChar, 128) { Value = Argument(arguments, 2) ?? DBNull.Value });
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return new QueryResult(0, string.Empty);
            DataRow row = ds.Tables[0].Rows[0];
            return new QueryResult(Convert.ToInt32(row["result"]), Convert.ToString(row["message"]));
        }
    }
}
