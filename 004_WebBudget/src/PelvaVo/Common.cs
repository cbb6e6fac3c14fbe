/*
 * Runs SQL text against SQL Server through ADO.NET and the Data Application Block's SqlHelper.
 * Results come back as nothing, a trimmed scalar string, a DataTable, a DataSet, an XmlDocument,
 * or a DataSetInfo that pairs the data with per-column type and size descriptions. Most overload
 * families chain from a short form that uses the current user's SvodConnectionString, to a form
 * that opens and disposes its own connection through NewSqlConnection, to a form that works on a
 * caller-supplied connection. Each connection opened here first runs the current user's
 * FlagsScripts, and optional pre-scripts then run on that same connection before the main query.
 * SqlExceptions in the execute paths are logged with the query and error number, have every
 * SqlError appended to HelpLink, and are rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.ApplicationBlocks.Data;
using Infragistics.WebUI.UltraWebChart;

using System.Web.Configuration;
using WebBudget;
using log4net;

namespace PelvaVo
{
    /// <summary>
    /// Holds no state of its own, so the connection string and the command timeout are read from
    /// UserID at each call unless the caller passes a connection or connection string.
    /// </summary>
    public class SQLCommon
    {
        /// <summary>
        /// The object and field go in as SQL parameters, with null turned into an empty string, and
        /// dbo.get_val gets 0 as its third argument. The result is formatted by the same trimming
        /// rule as ExecuteScalar.
        /// </summary>
        public static string GetUserObjectPropertyValue(string aObject, string objectField)
        {
            string _sql = "select dbo.get_val(@object, @field, 0)";
            return ExecuteScalarWithParameters(_sql,
                new SqlParameter("@object", aObject ?? string.Empty),
                new SqlParameter("@field", objectField ?? string.Empty));
        }

        /// <summary>
        /// Differs from GetUserObjectPropertyValue only in passing SQL NULL instead of 0 as the
        /// third argument of dbo.get_val.
        /// </summary>
        public static string GetSystemObjectPropertyValue(string aObject, string objectField)
        {
            string _sql = "select dbo.get_val(@object, @field, null)";
            return ExecuteScalarWithParameters(_sql,
                new SqlParameter("@object", aObject ?? string.Empty),
                new SqlParameter("@field", objectField ?? string.Empty));
        }

        public static string GetObjectCodeByNavigatorLink(string sNavLink)
        {
            string _sql = "select code from s_objects where link=(select object from s_navigator where link=@link)";
            // Unlike the other lookups, a null link is sent as DBNull rather than an empty string.
            // The subquery on s_navigator must yield at most one row, or SQL Server raises an
            // error that comes back as a rethrown SqlException.
            return ExecuteScalarWithParameters(_sql, new SqlParameter("@link", (object)sNavLink ?? DBNull.Value));
        }

        public static string GetObjectClassCodeByNavigatorLink(string sNavLink)
        {

            // When Utils.IsNumber accepts the value, it is treated as a navigator link and
            // resolved through s_navigator to an object and then to that object's class. Any other
            // text is treated as an object code and resolved straight to its class. For example,
            // "15" takes the three-step path and "ABC" takes the two-step one.
            string _sql = Utils.IsNumber(sNavLink) 
                ? "select code from s_objects where link=(select link_class from s_objects where link=(select object from s_navigator where link=@link))" 
                : "select code from s_objects where link=(select link_class from s_objects where code=@link)";
                return ExecuteScalarWithParameters(_sql, new SqlParameter("@link", sNavLink ?? string.Empty));
        }


        public static void SQLCheckRegistration(SqlConnection sqlConnection)
        {
        }

        public static void CheckSQLUserError(SqlException ex)
        {
        }

        /// <summary>
        /// Adds one bracketed entry per SqlError to HelpLink, holding procedure, line number,
        /// severity class and message, with HTML line breaks between entries. Entries are appended,
        /// so any text already in HelpLink stays in front of them.
        /// </summary>
        private static void CorrectSqlExceptionHelpLink(SqlException ex)
        {
            string info = string.Empty;

            foreach (SqlError e in ex.Errors)
            {
                ex.HelpLink += string.Format(@"[PROC: {0}][LN: {1}][SL: {2}][MS: {3}]<br>", e.Procedure, e.LineNumber, e.Class, e.Message);
            }
        }


        /// <summary>
        /// Returns an open connection that the caller owns and must dispose.
        /// </summary>
        public static SqlConnection NewSqlConnection()
        {
            return NewSqlConnection(WebBudget.UserID.Current.SvodConnectionString);
        }

        /// <summary>
        /// The order is fixed: open, run the registration check, then run FlagsScripts on the same
        /// connection. This makes the settings from those scripts apply to everything the caller
        /// sends afterwards on the returned connection.
        /// </summary>
        public static SqlConnection NewSqlConnection(string connectionString)
        {
            SqlConnection cnn = new SqlConnection(connectionString);

            cnn.Open();
            SQLCheckRegistration(cnn);
            SQLCommon.ExecuteNonQuery(cnn, WebBudget.UserID.Current.FlagsScripts);
            return cnn;
        }

        public static void ExecuteNonQuery(string queryString)
        {
            ExecuteNonQuery(WebBudget.UserID.Current.SvodConnectionString, queryString);
        }

        public static void ExecuteNonQuery(string connectionString, string queryString)
        {
            // A literal null here binds to the params array as a whole, so the array-level null
            // check further down sees it and skips the pre-scripts.
            ExecuteNonQuery(connectionString, queryString, null);
        }

        public static void ExecuteNonQuery(string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(WebBudget.UserID.Current.SvodConnectionString, queryString, preScripts);
        }

        /// <summary>
        /// The pre-scripts run after FlagsScripts and before the query, all on one connection.
        /// Anything they set up for the session, such as SET options or temporary tables, is
        /// therefore still in place when the query runs.
        /// </summary>
        public static void ExecuteNonQuery(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                SQLCommon.ExecuteNonQuery(sqlConnection, preScripts);
                SQLCommon.ExecuteNonQuery(sqlConnection, queryString);
            }
        }

        /// <summary>
        /// A null array returns at once. Otherwise each collection runs in array order, and each
        /// string in a collection runs as its own batch.
        /// </summary>
        public static void ExecuteNonQuery(SqlConnection sqlConnection, params StringCollection[] preScripts)
        {
            if (preScripts == null)
            {
                return;
            }

            foreach (StringCollection item in preScripts)
            {
                foreach (string aQueryString in item)
                {
                    ExecuteNonQuery(sqlConnection, aQueryString);
                }
            }
        }

        /// <summary>
        /// Text that Utils.IsStringEmpty rejects is skipped without touching the server, so empty
        /// entries in pre-script collections are harmless.
        /// </summary>
        public static void ExecuteNonQuery(SqlConnection sqlConnection, string queryString)
        {
            if (WebBudget.Utils.IsStringEmpty(queryString))
            {
                return;
            }

            try
            {
                SqlHelper.ExecuteNonQuery(sqlConnection, System.Data.CommandType.Text, queryString, WebBudget.UserID.CmdTimeout);

            }
            catch (SqlException ex)
            {
                // On failure the steps are: the user-error check, logging with query text,
                // procedure and error number, the HelpLink annotation, and then rethrowing the
                // same exception object.
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The command is bound to the given connection and given UserID.CmdTimeout, overwriting
        /// any values set on it before. The connection is opened if needed and is not closed here.
        /// The same command is returned so the caller can read output or return-value parameters
        /// from it.
        /// </summary>
        public static SqlCommand ExecuteSQLCommand(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            try
            {
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = WebBudget.UserID.CmdTimeout;
                if (sqlConnection.State != ConnectionState.Open)
                {
                    sqlConnection.Open();
                }
                sqlCommand.ExecuteNonQuery();

                return sqlCommand;
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", sqlCommand.CommandText, ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        public static SqlCommand ExecuteSQLCommand(SqlCommand sqlCommand)
        {
            return ExecuteSQLCommand(WebBudget.UserID.Current.SvodConnectionString, sqlCommand);
        }

        /// <summary>
        /// The connection is disposed on return, so the returned command is only useful for reading
        /// its parameters.
        /// </summary>
        public static SqlCommand ExecuteSQLCommand(string connectionString, SqlCommand sqlCommand)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteSQLCommand(sqlConnection, sqlCommand);
            }
        }

        public static DataTable ExecuteDataTable(string queryString)
        {
            return ExecuteDataTable(WebBudget.UserID.Current.SvodConnectionString, queryString);
        }

        public static DataTable ExecuteDataTable(string connectionString, string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteDataTable(sqlConnection, queryString);
            }
        }

        /// <summary>
        /// Only the first result set is returned; any further result sets produced by the query are
        /// dropped.
        /// </summary>
        public static DataTable ExecuteDataTable(SqlConnection sqlConnection, string queryString)
        {
            DataSet ds = SqlHelper.ExecuteDataset(sqlConnection, System.Data.CommandType.Text, queryString, WebBudget.UserID.CmdTimeout);

            if (ds != null)
            {
                int cntDataSet = ds.Tables.Count;
            }
            else
            {
                return null;
            }

            return ds.Tables[0];
        }

        public static DataSet ExecuteDataSet(string queryString)
        {
            return ExecuteDataSet(WebBudget.UserID.Current.SvodConnectionString, queryString);
        }

        public static DataSet ExecuteDataSet(string connectionString, string queryString)
        {
            return ExecuteDataSet(connectionString, queryString, null);
        }

        public static DataSet ExecuteDataSet(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSet(WebBudget.UserID.Current.SvodConnectionString, queryString, preScripts);
        }

        /// <summary>
        /// The DataSet is filled completely before the connection is disposed, so it stays usable
        /// after this method returns.
        /// </summary>
        public static DataSet ExecuteDataSet(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteDataSet(sqlConnection, queryString, preScripts);
            }
        }

        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString)
        {
            return ExecuteDataSet(sqlConnection, queryString, null);

        }

        /// <summary>
        /// The pre-scripts run outside the try block, so their failures are logged and annotated by
        /// ExecuteNonQuery rather than here.
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(sqlConnection, preScripts);

            try
            {
                return SqlHelper.ExecuteDataset(sqlConnection, System.Data.CommandType.Text, queryString, WebBudget.UserID.CmdTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Always uses the current user's connection string. Pre-scripts run first, and then the
        /// overload below rebinds the command to this same connection.
        /// </summary>
        public static DataSet ExecuteDataSet(SqlCommand sqlCommand, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(WebBudget.UserID.Current.SvodConnectionString))
            {
                ExecuteNonQuery(sqlConnection, preScripts);

                return ExecuteDataSet(sqlConnection, sqlCommand);
            }
        }

        /// <summary>
        /// Overwrites the command's Connection and CommandTimeout. SqlDataAdapter.Fill opens a
        /// closed connection and closes it again, so the connection is left in the state it had on
        /// entry. The log entry for this path omits the command text.
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            try
            {
                DataSet ds = new DataSet();
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = WebBudget.UserID.CmdTimeout;
                SqlDataAdapter sda = new SqlDataAdapter(sqlCommand);
                sda.Fill(ds);
                return ds;
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка ExecuteDataSet(SqlConnection, out SqlCommand) [{0} :: {1}]", ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The returned reader stays tied to the open connection. It must be consumed before that
        /// connection is disposed, which is why ExecuteXmlDocument loads it fully inside its using
        /// block.
        /// </summary>
        private static System.Xml.XmlReader ExecuteXmlReader(SqlConnection sqlConnection, string queryString)
        {
            try
            {
                return SqlHelper.ExecuteXmlReader(sqlConnection, System.Data.CommandType.Text, queryString, WebBudget.UserID.CmdTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Expects a query that returns XML, for example one using FOR XML. XmlDocument.Load needs
        /// a single root element in that output, and it reads everything before the reader and the
        /// connection are disposed.
        /// </summary>
        public static XmlDocument ExecuteXmlDocument(string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(WebBudget.UserID.Current.SvodConnectionString))
            {
                XmlDocument doc = new XmlDocument();

                using (XmlReader reader = ExecuteXmlReader(sqlConnection, queryString))
                {
                    doc.Load(reader);
                }

                return doc;
            }
        }

        public static string ExecuteScalar(string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(WebBudget.UserID.Current.SvodConnectionString))
            {
                return ExecuteScalar(sqlConnection, queryString);
            }
        }

        public static string ExecuteScalar(string connectionString, string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteScalar(sqlConnection, queryString);
            }
        }

        /// <summary>
        /// The first column of the first row is returned as trimmed text. A SQL NULL becomes an
        /// empty string, because DBNull formats that way, and a result with no rows becomes null.
        /// </summary>
        public static string ExecuteScalar(SqlConnection sqlConnection, string queryString)
        {
            try
            {
                object result = SqlHelper.ExecuteScalar(sqlConnection, System.Data.CommandType.Text, queryString, WebBudget.UserID.CmdTimeout);
                return (result != null) ? result.ToString().Trim() : null;
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Parameters are attached to a new command on each call. A SqlParameter can belong to only
        /// one command's collection, so callers build fresh ones inline. The result is trimmed by
        /// the same rule as ExecuteScalar.
        /// </summary>
        private static string ExecuteScalarWithParameters(string queryString, params SqlParameter[] parameters)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(WebBudget.UserID.Current.SvodConnectionString))
            {
                try
                {
                    SqlCommand command = new SqlCommand(queryString, sqlConnection);
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = WebBudget.UserID.CmdTimeout;
                    command.Parameters.AddRange(parameters);

                    if (sqlConnection.State != ConnectionState.Open)
                    {
                        sqlConnection.Open();
                    }

                    object result = command.ExecuteScalar();
                    return (result != null) ? result.ToString().Trim() : null;
                }
                catch (SqlException ex)
                {
                    CheckSQLUserError(ex);
                    Logger.Error(string.Format(@"Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
                    CorrectSqlExceptionHelpLink(ex);
                    throw ex;
                }
            }
        }

        #region С использованием IDataReader

        public static DataSetInfo ExecuteDataSetByDataReader(string queryString)
        {
            return ExecuteDataSetByDataReader(WebBudget.UserID.Current.SvodConnectionString, queryString);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(WebBudget.UserID.Current.SvodConnectionString, queryString, useTableIdx);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, false);
        }

        /// <summary>
        /// useTableIdx defaults to false in the shorter overloads above.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, useTableIdx, null);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSetByDataReader(WebBudget.UserID.Current.SvodConnectionString, queryString, false, preScripts);
        }

        /// <summary>
        /// The reader is read to the end and closed inside the using block, before the connection
        /// is disposed.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                ExecuteNonQuery(sqlConnection, preScripts);

                return ExecuteDataSetByDataReader(sqlConnection, queryString, useTableIdx);
            }
        }

        /// <summary>
        /// Neither opens the connection nor passes on an index flag, so the connection must already
        /// be open and result-set suffixes are never added. The command keeps the ADO.NET default
        /// timeout because CommandTimeout is not set.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString)
        {
            SqlCommand command;
            SqlDataReader dr;

            try
            {
                command = new SqlCommand(queryString, sqlConnection);
                command.CommandType = CommandType.Text;
                dr = command.ExecuteReader();

            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }

            // Closing the reader in finally, even when building the tables throws, frees the
            // connection for later commands, because an open reader blocks other commands on it.
            try
            {
                return ExecuteDataSetByDataReader(dr, false);
            }
            finally
            {
                dr.Close();
            }
        }

        /// <summary>
        /// Same as the overload above, except that it opens a closed connection and passes
        /// useTableIdx through.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString, bool useTableIdx)
        {
            SqlCommand command;
            SqlDataReader dr;

            try
            {
                command = new SqlCommand(queryString, sqlConnection);
                command.CommandType = CommandType.Text;
                if (sqlConnection.State != ConnectionState.Open)
                {
                    sqlConnection.Open();
                }
                dr = command.ExecuteReader();

            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }

            try
            {
                return ExecuteDataSetByDataReader(dr, useTableIdx);
            }
            finally
            {
                dr.Close();
            }
        }

        /// <summary>
        /// Walks every result set in order. For each one it builds a DataTable typed from the
        /// reader's schema, records a type description per column in FieldTypes, copies all rows,
        /// and adds the table to result.Data. The do-while handles the first result set before
        /// asking NextResult for more.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlDataReader sqlDataReader, bool useIdxTable)
        {
            try
            {
                DataSetInfo result = new DataSetInfo();
                int tableIdx = 0;

                do
                {
                    DataTable dt = new DataTable();
                    DataTable schemaTable = sqlDataReader.GetSchemaTable();

                    for (int i = 0; i < sqlDataReader.FieldCount; i++)
                    {
                        // Lowercasing makes "Sum" and "SUM" the same key in the DataTable check
                        // and in FieldTypes.
                        string columnName = string.Format("{0}", schemaTable.Rows[i]["ColumnName"]).ToLower();
                        SqlDbType fieldType = (SqlDbType)schemaTable.Rows[i]["ProviderType"];
                        Type keysFieldType = (Type)schemaTable.Rows[i]["DataType"];
                        int fieldSize = (int)schemaTable.Rows[i]["ColumnSize"];

                        // A name already used in this table is added as an empty name, which
                        // DataTable replaces with a default such as "Column1". For "select a, a"
                        // the table gets "a" and "Column1", and FieldTypes holds only the entry
                        // for "a".
                        dt.Columns.Add(dt.Columns.Contains(columnName) ? string.Empty : columnName, keysFieldType);
                        // With useIdxTable the key gets the result-set index appended: column
                        // "sum" of the second result set is keyed "sum1". Without it, a column
                        // repeated in later result sets keeps only the type recorded from the
                        // first one. The DataTable column itself keeps the plain name either way,
                        // unless that name is already taken in the same table.
                        columnName = useIdxTable ? columnName + tableIdx : columnName;

                        // The first occurrence of a key wins; later columns with the same key do
                        // not change its recorded type or size.
                        if (!result.FieldTypes.Contains(columnName))
                        {

                            switch (fieldType)
                            {
                                // For example, a decimal(18,2) column is stored as
                                // "Decimal(18,2)". The continue here applies to the enclosing for
                                // loop, so it moves to the next column and skips the generic Add
                                // below.
                                case SqlDbType.Decimal:
                                    object pr = schemaTable.Rows[i]["NumericPrecision"];
                                    object sc = schemaTable.Rows[i]["NumericScale"];
                                    result.FieldTypes.Add(columnName, String.Format("{0}({1},{2})", fieldType, pr, sc));
                                    continue;
                                // Char and varchar columns are stored as, for example,
                                // "VarChar(50)", and their ColumnSize goes into FieldSizes.
                                // NVarChar and NChar are not listed, so they take the generic
                                // branch and get no size entry.
                                case SqlDbType.VarChar:
                                case SqlDbType.Char:
                                    result.FieldTypes.Add(columnName, String.Format("{0}({1})", fieldType, fieldSize));

                                    if (result.FieldSizes.Contains(columnName))
                                        continue;

                                    result.FieldSizes.Add(columnName, fieldSize);
                                    continue;
                            }

                            // Other types are stored as the SqlDbType value itself rather than a
                            // string, so FieldTypes values are a mix of strings and SqlDbType, and
                            // readers of the table must handle both.
                            result.FieldTypes.Add(columnName, fieldType);
                        }
                    }

                    // Each row is copied whole through GetValues, so database NULLs stay as DBNull
                    // and rows keep the order the server returned them in.
                    while (sqlDataReader.Read())
                    {
                        object[] values = new object[sqlDataReader.FieldCount];
                        sqlDataReader.GetValues(values);
                        dt.Rows.Add(values);
                    }

                    // With useIdxTable the tables are named "0", "1" and so on, and the index
                    // advances only here, in step with the column-key suffixes. Without it the
                    // table keeps the name it already has.
                    dt.TableName = useIdxTable ? tableIdx++.ToString() : dt.TableName;
                    result.Data.Tables.Add(dt);

                } while (sqlDataReader.NextResult());

                return result;
            }
            catch (SqlException ex)
            {
                CheckSQLUserError(ex);
                Logger.Error(string.Format(@"SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        #endregion
    }

    /// <summary>
    /// Data holds the materialized tables. FieldTypes maps each lowercased column key, suffixed
    /// with the result-set index when requested, to a type string or a SqlDbType. FieldSizes maps
    /// char and varchar keys to their ColumnSize.
    /// </summary>
    public class DataSetInfo
    {
        public DataSet Data;
        public Hashtable FieldTypes;
        public Hashtable FieldSizes;

        /// <summary>
        /// All three containers start empty and non-null, so the reader loop can add to them
        /// without checks.
        /// </summary>
        public DataSetInfo()
        {
            Data = new DataSet();
            FieldTypes = new Hashtable();
            FieldSizes = new Hashtable();
        }
    }

}
