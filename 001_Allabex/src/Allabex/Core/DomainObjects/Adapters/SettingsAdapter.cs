/*
 * Reads and writes per-user object properties, and reads access rights, by running parameterized
 * text commands through OnConnection. The reader helper GetValue returns the first cell of the
 * first row, trimmed, or an empty string when there is nothing. GetValue1 and the public
 * three-argument GetValue both go through that helper. SetValue and GetAccess each open their own
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.Settings;
using Allabex.Webservice.Lib;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Настройки (свойства) объектов пользователя: чтение get_val_1, запись set_val,
    /// права на объект web_get_obj_access.
    /// </summary>
    public class SettingsAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: код объекта, код свойства, пользователь (по умолчанию 0 - текущий).
        /// </summary>
        public ObjProperty GetValue1(CommandArguments arguments)
        {
            string prop = Convert.ToString(Argument(arguments, 1));
            // When the user argument is missing, 0 is sent. The public overload also sends 0,
            // which its summary treats as the current user.
            return new ObjProperty { Code = prop, Value = GetValue(arguments, Convert.ToString(Argument(arguments, 0)), prop, Argument(arguments, 2) ?? 0) };
        }

        /// <summary>
        /// Значение свойства объекта для текущего пользователя; нет значения - пустая строка.
        /// </summary>
        public static string GetValue(CommandArguments arguments, string objectCode, string propertyCode)
        {
            return GetValue(arguments, objectCode, propertyCode, 0);
        }

        private static string GetValue(CommandArguments arguments, string objectCode, string propertyCode, object user)
        {
            DataSet ds = OnConnection(arguments, connection =>
            {
                var result = new DataSet();
                // This is a text "exec" command, not Procedure, so CommandType stays Text; the
                // timeout is still set from the settings.
                using (var command = new SqlCommand("exec get_val_1 @obj, @prop, @userId", connection) { CommandTimeout = arguments.ConnectionSettings.CommandTimeout })
                {
                    command.Parameters.Add(Parameter("@obj", objectCode));
                    command.Parameters.Add(Parameter("@prop", propertyCode));
                    command.Parameters.Add(Parameter("@userId", user));
                    new SqlDataAdapter(command).Fill(result);
                }
                return result;
            });
            // No result set, no rows or no columns all give an empty string, which matches what a
            // NULL value gives.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Columns.Count == 0)
                return string.Empty;
            object value = ds.Tables[0].Rows[0][0];
            // The value is trimmed; for example, a stored "abc  " is returned as "abc".
            return value == DBNull.Value ? string.Empty : Convert.ToString(value).Trim();
        }

        /// <summary>
        /// Аргументы: код объекта, код свойства, значение, пользователь.
        /// </summary>
        public SaveResult SetValue(CommandArguments arguments)
        {
            // The row count from ExecuteNonQuery is not used. A database error escapes as an
            // exception; otherwise SAVED is returned.
            OnConnection(arguments, connection =>
            {
                using (var command = new SqlCommand("exec set_val @obj, @prop, @userId, @value", connection) { CommandTimeout = arguments.ConnectionSettings.CommandTimeout })
                {
                    command.Parameters.Add(Parameter("@obj", Argument(arguments, 0)));
                    command.Parameters.Add(Parameter("@prop", Argument(arguments, 1)));
                    // The user is argument 3 and the value is argument 2. When the user is
                    // missing, 0 is sent; when the value is missing, NULL is sent.
                    command.Parameters.Add(Parameter("@userId", Argument(arguments, 3) ?? 0));
                    command.Parameters.Add(Parameter("@value", Argument(arguments, 2)));
                    return command.ExecuteNonQuery();
                }
            });
            return new SaveResult { Code = SaveResult.SAVED, Message = string.Empty };
        }

        /// <summary>
        /// Права текущего пользователя на объект (битовая маска в Result).
        /// Аргументы: код объекта.
        /// </summary>
        public QueryResult GetAccess(CommandArguments arguments)
        {
            // Права на объекты текущего пользователя - функция obj_access(0), как в FormPacketSVDOC.
            object access = OnConnection(arguments, connection =>
            {
                // The object code is passed as a parameter rather than built into the SQL text.
                using (var command = new SqlCommand("select access from obj_access(0) where object = dbo.obj_id(@cObjCode)", connection) { CommandTimeout = arguments.ConnectionSettings.CommandTimeout })
                {
                    command.Parameters.Add(Parameter("@cObjCode", Argument(arguments, 0)));
                    return command.ExecuteScalar();
                }
            });
            // ExecuteScalar gives null when no row matches and DBNull when access is NULL; both
            // become 0, meaning no rights.
            return new QueryResult(access == null || access == DBNull.Value ? 0 : Convert.ToInt32(access), string.Empty);
        }
    }
}
