using System.Data;
using System.Data.SqlClient;

namespace WebBudget
{
    /// <summary>
    /// Общие действия страниц настроек пользователя.
    /// </summary>
    public static class UserSettingsMainLogic
    {
        /// <summary>
        /// Код (uid) пользователя базы данных по его имени; пустая строка, если такого нет.
        /// </summary>
        public static string GetUID(string userName)
        {
            SqlCommand command = new SqlCommand("select uid from sysusers where name = @name");
            command.Parameters.AddWithValue("@name", userName ?? "");
            DataSet ds = SqlCommon.ExecuteDataSet(command);
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0]["uid"].ToString() : "";
        }
    }
}
