/*
 * Runs SQL Server stored procedures and queries for the domain adapters and turns their results
 * into DataSets. Every call goes through OnConnection, which opens a new connection for that call
 * only, runs the optional start script on it, runs the caller's work and then disposes the
 * connection. Procedure builds the command for that work. ExecuteProcedure fills a DataSet through
 * SqlDataAdapter. ExecuteOutcome reads each result set with a reader and also keeps that result
 * set's schema table. Parameter, IdentifierParameters and Argument turn command arguments and
 * identifier objects into procedure parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Основа адаптеров доменных объектов: вызовы хранимых процедур на подключении команды.
    /// Перед вызовом на том же соединении выполняется скрипт начала соединения.
    /// </summary>
    public abstract class DomainObjectAdapter
    {
        /// <summary>
        /// Выполняет действие на открытом соединении команды.
        /// </summary>
        protected static T OnConnection<T>(CommandArguments arguments, Func<SqlConnection, T> action)
        {
            // A new connection is opened and disposed on each call, so nothing returned by the
            // action may need the connection to stay open after the action returns.
            ConnectionSettings settings = arguments.ConnectionSettings;
            using (var connection = new SqlConnection(settings.ConnectionString))
            {
                connection.Open();
                // The start script runs on the same connection before the action, so anything it
                // sets for the session is already in effect when the action runs.
                if (!string.IsNullOrEmpty(settings.StartSql))
                {
                    using (var start = new SqlCommand(settings.StartSql, connection))
                        start.ExecuteNonQuery();
                }
                // The action runs inside the using block, so results must be fully read here; a
                // reader returned from the action would be closed by the time the caller used it.
                return action(connection);
            }
        }

        /// <summary>
        /// The caller owns the returned command and must dispose it.
        /// </summary>
        protected static SqlCommand Procedure(SqlConnection connection, CommandArguments arguments, string procedure, params SqlParameter[] parameters)
        {
            var command = new SqlCommand(procedure, connection)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = arguments.ConnectionSettings.CommandTimeout
            };
            // A SqlParameter can belong to only one command's collection, so each call needs
            // freshly built parameters.
            command.Parameters.AddRange(parameters);
            return command;
        }

        protected static DataSet ExecuteProcedure(CommandArguments arguments, string procedure, params SqlParameter[] parameters)
        {
            return OnConnection(arguments, connection =>
            {
                var result = new DataSet();
                using (var command = Procedure(connection, arguments, procedure, parameters))
                    new SqlDataAdapter(command).Fill(result);
                return result;
            });
        }

        /// <summary>
        /// Вызывает процедуру и возвращает её таблицы вместе со схемами колонок.
        /// </summary>
        protected static T ExecuteOutcome<T>(CommandArguments arguments, string procedure, params SqlParameter[] parameters)
            where T : SchemableRelationalOutcome, new()
        {
            return OnConnection(arguments, connection =>
            {
                // Data and DataSchema are created first so that a procedure that returns no result
                // sets still yields empty, non-null collections.
                var outcome = new T { Data = new DataSet(), DataSchema = new TableSchemaCollection() };
                using (var command = Procedure(connection, arguments, procedure, parameters))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        DataTable schema = reader.GetSchemaTable();
                        // A result with no columns has no schema table. In a do-while, continue
                        // jumps straight to NextResult, so such a result is skipped without adding
                        // a table.
                        if (schema == null) continue;
                        // Tables get the same names that SqlDataAdapter.Fill would give: the first
                        // is "Table", then "Table1", "Table2", and so on.
                        var table = new DataTable("Table" + (outcome.Data.Tables.Count == 0 ? string.Empty : outcome.Data.Tables.Count.ToString()));
                        for (int i = 0; i < reader.FieldCount; i++)
                            table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        // One buffer serves every row; Rows.Add copies the values into a new row,
                        // so reusing the buffer is allowed.
                        var values = new object[reader.FieldCount];
                        while (reader.Read())
                        {
                            reader.GetValues(values);
                            table.Rows.Add(values);
                        }
                        outcome.Data.Tables.Add(table);
                        // The schema is added in the same pass as its table, so DataSchema[i]
                        // describes Data.Tables[i].
                        outcome.DataSchema.Add(new TableSchema(schema));
                    } while (reader.NextResult());
                }
                return outcome;
            });
        }

        /// <summary>
        /// Параметр процедуры; null передаётся как NULL.
        /// </summary>
        protected static SqlParameter Parameter(string name, object value)
        {
            // A null value becomes DBNull, so the procedure gets SQL NULL rather than a parameter
            // left without a value.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Параметры процедуры по свойствам идентификатора: @ИмяСвойства; свойства вложенных
        /// объектов (отбор, КБК) передаются своими именами.
        /// </summary>
        protected static SqlParameter[] IdentifierParameters(object identifier)
        {
            var parameters = new System.Collections.Generic.List<SqlParameter>();
            foreach (var property in identifier.GetType().GetProperties())
            {
                // Properties that cannot be read, and indexers, are skipped; GetValue without
                // index arguments would throw for an indexer.
                if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
                object value = property.GetValue(identifier, null);
                // Nullable types are unwrapped, so an int? property is handled like an int, and
                // its null value becomes DBNull through Parameter.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // A Guid is sent as its string form. Other structs that are not listed, and null
                // nested objects, produce no parameter.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(Guid))
                    parameters.Add(Parameter("@" + property.Name, value is Guid ? value.ToString() : value));
                else if (value != null && type.IsClass && !(value is System.Collections.IEnumerable))
                    parameters.AddRange(IdentifierParameters(value));
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// Аргумент команды по номеру; отсутствующий - null.
        /// </summary>
        protected static object Argument(CommandArguments arguments, int index)
        {
            // Returns null both when the argument array is null and when the index is past its
            // end; a null stored in the array also comes back as null.
            return arguments.Arguments != null && arguments.Arguments.Length > index ? arguments.Arguments[index] : null;
        }
    }
}
