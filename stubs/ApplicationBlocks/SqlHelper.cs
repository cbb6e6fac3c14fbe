// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper: the overloads that WebBudget calls,
// over System.Data.SqlClient. Every form takes the command timeout after the command text.
// - SqlParameter forms: the parameters are added to the command as they are; an input parameter
//   without a value is sent as NULL; output parameters keep their values after the call.
// - object forms: the callers pass a script (UserID.ConnStartSQL or FlagsScripts) after a text
//   command; each string value is run first on the same connection, then the command. A
//   SqlParameter value is added as a parameter; other values are refused.
// - SqlConnection forms: a closed connection is opened and left open for the caller, who owns
//   and disposes it: SqlCommon.NewSqlConnection sets the session's options (SET DATEFORMAT,
//   SETUSER) and #tables on it with one call and uses them with the next.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Microsoft.ApplicationBlocks.Data
{
    /// <summary>
    /// The application block's SqlHelper overloads take no command timeout; every form here takes
    /// one after the command text and sets it on each command it runs, the scripts included.
    /// </summary>
    public static class SqlHelper
    {
        // ExecuteDataset

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = Open(connectionString))
                return Fill(Prepare(connection, commandType, commandText, commandTimeout, commandParameters));
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, int commandTimeout, params object[] parameterValues)
        {
            using (SqlConnection connection = Open(connectionString))
                return Fill(Prepare(connection, commandType, commandText, commandTimeout, parameterValues));
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            OpenIfClosed(connection);
            return Fill(Prepare(connection, commandType, commandText, commandTimeout, (SqlParameter[])null));
        }

        // ExecuteNonQuery

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = Open(connectionString))
                return NonQuery(Prepare(connection, commandType, commandText, commandTimeout, commandParameters));
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, int commandTimeout, params object[] parameterValues)
        {
            using (SqlConnection connection = Open(connectionString))
                return NonQuery(Prepare(connection, commandType, commandText, commandTimeout, parameterValues));
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            OpenIfClosed(connection);
            return NonQuery(Prepare(connection, commandType, commandText, commandTimeout, (SqlParameter[])null));
        }

        // ExecuteScalar

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = Open(connectionString))
                return Scalar(Prepare(connection, commandType, commandText, commandTimeout, commandParameters));
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, int commandTimeout, params object[] parameterValues)
        {
            using (SqlConnection connection = Open(connectionString))
                return Scalar(Prepare(connection, commandType, commandText, commandTimeout, parameterValues));
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            OpenIfClosed(connection);
            return Scalar(Prepare(connection, commandType, commandText, commandTimeout, (SqlParameter[])null));
        }

        // ExecuteReader: the connection closes when the reader is closed.

        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, int commandTimeout, params object[] parameterValues)
        {
            SqlConnection connection = Open(connectionString);
            try
            {
                return Prepare(connection, commandType, commandText, commandTimeout, parameterValues)
                    .ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        // ExecuteXmlReader: the command text is a FOR XML query; the connection stays open for the reader.

        public static XmlReader ExecuteXmlReader(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
        {
            OpenIfClosed(connection);
            return Prepare(connection, commandType, commandText, commandTimeout, (SqlParameter[])null).ExecuteXmlReader();
        }

        // Helpers

        private static SqlConnection Open(string connectionString)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Unlike the application block, which closes a connection it opened itself once the
        /// command is done, the connection forms here leave the connection open for the caller.
        /// </summary>
        private static void OpenIfClosed(SqlConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (connection.State != ConnectionState.Open)
                connection.Open();
        }

        private static SqlCommand Prepare(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection)
            {
                CommandType = commandType,
                CommandTimeout = commandTimeout
            };
            if (commandParameters != null)
            {
                foreach (SqlParameter parameter in commandParameters)
                {
                    if (parameter == null)
                        continue;
                    if (parameter.Value == null
                        && (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput))
                        parameter.Value = DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// The application block's object-array overloads take a stored procedure name with no
        /// CommandType and assign the values in order to its discovered parameters; here string
        /// values are run as scripts first and only SqlParameter values become parameters.
        /// </summary>
        private static SqlCommand Prepare(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, object[] parameterValues)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (parameterValues != null)
            {
                foreach (object value in parameterValues)
                {
                    if (value is SqlParameter parameter)
                        parameters.Add(parameter);
                    else if (value is string script)
                    {
                        if (script.Trim().Length > 0)
                            using (SqlCommand first = new SqlCommand(script, connection) { CommandTimeout = commandTimeout })
                                first.ExecuteNonQuery();
                    }
                    else if (value != null && value != DBNull.Value)
                        throw new ArgumentException("A value after the command text is a script (string) or a SqlParameter, not " + value.GetType().FullName + ".");
                }
            }
            return Prepare(connection, commandType, commandText, commandTimeout, parameters.ToArray());
        }

        private static DataSet Fill(SqlCommand command)
        {
            using (command)
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                command.Parameters.Clear();
                return dataSet;
            }
        }

        private static int NonQuery(SqlCommand command)
        {
            using (command)
            {
                int rows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rows;
            }
        }

        private static object Scalar(SqlCommand command)
        {
            using (command)
            {
                object value = command.ExecuteScalar();
                command.Parameters.Clear();
                return value;
            }
        }
    }
}
