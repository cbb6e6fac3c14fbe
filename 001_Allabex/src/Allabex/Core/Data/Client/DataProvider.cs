/*
 * Runs SQL Server commands for a CommandArguments. Each method takes an optional connection: when
 * it is null, GetOpenConnection opens one from the arguments' ConnectionSettings and the method
 * disposes it afterwards; a connection passed in is left open for its owner. Execute holds this
 * open and dispose pattern and applies the command timeout and parameters, and ExecuteNonQuery and
 * ExecuteDataSet differ only in the delegate they hand it.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Allabex.Core.Data.Client
{
    /// <summary>
    /// Прямой доступ к базе данных на подключении команды.
    /// </summary>
    public static class DataProvider
    {
        /// <summary>
        /// Открытое соединение с выполненным скриптом начала соединения; закрывает вызывающий.
        /// </summary>
        public static DbConnection GetOpenConnection(CommandArguments arguments)
        {
            // The caller owns the returned connection and must dispose it.
            var connection = new SqlConnection(arguments.ConnectionSettings.ConnectionString);
            connection.Open();
            // StartSql runs once per new connection, before any command, so its session settings
            // apply to everything executed on it.
            if (!string.IsNullOrEmpty(arguments.ConnectionSettings.StartSql))
            {
                using (var start = new SqlCommand(arguments.ConnectionSettings.StartSql, connection))
                    start.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// Значение скалярной функции ("dbo.f(...)"); без соединения открывается своё.
        /// </summary>
        public static object ExecuteScalarFunction(CommandArguments arguments, DbConnection connection, string function)
        {
            DbConnection used = connection ?? GetOpenConnection(arguments);
            try
            {
                using (DbCommand command = used.CreateCommand())
                {
                    // The text is concatenated unchanged, so it must be a complete expression such
                    // as dbo.f(1) with any literals already formatted.
                    command.CommandText = "select " + function;
                    command.CommandTimeout = arguments.ConnectionSettings.CommandTimeout;
                    return command.ExecuteScalar();
                }
            }
            finally
            {
                // Only a connection opened here is disposed; a caller's connection stays open.
                if (connection == null) used.Dispose();
            }
        }
    
        /// <summary>
        /// Параметр команды; имя дополняется "@", если его нет.
        /// </summary>
        public static DbParameter CreateParameter(CommandArguments arguments, string name, object value)
        {
            // A SqlParameter whose Value is null is not sent, so null becomes DBNull.Value;
            // "nAccount" becomes "@nAccount".
            return new SqlParameter(name.StartsWith("@") ? name : "@" + name, value ?? System.DBNull.Value);
        }

        public static int ExecuteNonQuery(CommandArguments arguments, DbConnection connection, CommandType commandType, string commandText, params DbParameter[] parameters)
        {
            return Execute(arguments, connection, commandType, commandText, parameters, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Таблицы результата команды; в наборе не меньше minTables таблиц (недостающие - пустые).
        /// </summary>
        public static DataSet ExecuteDataSet(CommandArguments arguments, DbConnection connection, CommandType commandType, string commandText, int minTables, params DbParameter[] parameters)
        {
            return Execute(arguments, connection, commandType, commandText, parameters, command =>
            {
                var result = new DataSet();
                // The cast needs the connection to be a SqlConnection. Fill adds one table per
                // result set.
                new SqlDataAdapter((SqlCommand)command).Fill(result);
                while (result.Tables.Count < minTables) result.Tables.Add();
                // Padding lets callers index up to Tables[minTables - 1] safely; with minTables 3
                // and one result set, two empty tables are added.
                return result;
            });
        }

        private static T Execute<T>(CommandArguments arguments, DbConnection connection, CommandType commandType, string commandText, DbParameter[] parameters, System.Func<DbCommand, T> action)
        {
            DbConnection used = connection ?? GetOpenConnection(arguments);
            try
            {
                using (DbCommand command = used.CreateCommand())
                {
                    command.CommandType = commandType;
                    command.CommandText = commandText;
                    command.CommandTimeout = arguments.ConnectionSettings.CommandTimeout;
                    // A SqlParameter can belong to only one command's collection, so reusing the
                    // same parameter objects in a second call throws.
                    command.Parameters.AddRange(parameters);
                    return action(command);
                }
            }
            finally
            {
                if (connection == null) used.Dispose();
            }
        }
    }
}
