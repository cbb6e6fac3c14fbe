/*
 * Static helpers run SQL Server text commands for the web budget application and wrap the results
 * as strings, objects, DataSets, XML or a DataSetInfo. Every connection is created through
 * NewSqlConnection, which first runs the session start batch (with an optional SETUSER) on it.
 * Optional pre-script collections run one statement at a time on the same connection, before the
 * main query. Each SqlException first goes through CheckSQLUserNullError, which may replace it
 * with a session-reset error; otherwise it is logged, its HelpLink gets per-error details, and it
 * is rethrown. getData and the data-reader path build more complex batches and typed column
 * metadata on top of these primitives.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Microsoft.ApplicationBlocks.Data;

namespace WebBudget
{
	public class SqlCommon
	{
    /// <summary>
    /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
    /// O'Neil becomes O''Neil. Null stays null, and string.Format then renders it as an empty
    /// literal ''.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    public static string GetScalar(string queryString)
    {
      return ExecuteScalar(UserID.ConnString, queryString);
    }
    /// <summary>
    /// The argument order is (query, connection string), the reverse of the ExecuteScalar overload
    /// it forwards to.
    /// </summary>
    public static string GetScalar(string queryString, string connString)
    {
      return ExecuteScalar(connString, queryString);
    }

    /// <summary>
    /// The temporary connection is disposed as soon as the single scalar lookup returns.
    /// </summary>
    public static string GetUserObjectPropertyValue(string aObject, string objectField)
    {
      using (SqlConnection sc = NewSqlConnection(UserID.ConnString)) {
        return GetUserObjectPropertyValue(aObject, objectField, sc);
      }
    }

    /// <summary>
    /// Passes 0 as the third get_val argument, where GetSystemObjectPropertyValue passes null; the
    /// two calls differ only in that argument.
    /// </summary>
    public static string GetUserObjectPropertyValue(string aObject, string objectField, SqlConnection sc)
    {
      return ExecuteScalar(sc, string.Format("select dbo.get_val('{0}','{1}', 0)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
    }

	  /// <summary>
	  /// Fills table "data" in ds from m_exec_query, or from m_exec_squery when squery is true.
	  /// When param1 and param2 are both non-empty, a fresh id prid is created; when links is
	  /// non-empty, a fresh id rId is created. If either id exists, the generated setup scripts run
	  /// first. The main batch then passes the ids and deletes their rows in the same batch after
	  /// the query.
	  /// </summary>
	  public static void getData(DataSet ds, string repNum, string param, bool squery, string group, string docParamNames, string param1, string param2, string objCode, string rn, string links) {
      SqlDataAdapter sda = new SqlDataAdapter();
      // With AcceptChangesDuringFill off, the filled rows keep the Added row state instead of
      // Unchanged.
      sda.AcceptChangesDuringFill = false;

      string ssql = UserID.ConnStartSQL + " ";
      string prid = "";
      string rId = "";
      if (!String.IsNullOrEmpty(links) ) {
        Guid guid = Guid.NewGuid();
        rId = guid.ToString();
      }
      StringCollection sc = null;
      if (!string.IsNullOrEmpty(param1) && !string.IsNullOrEmpty(param2)) {
        prid = Guid.NewGuid().ToString();
      }

      if ((!String.IsNullOrEmpty(prid) || !String.IsNullOrEmpty(rId)) ) {
        sc = Utils.getSqlStringsForGenDoc(docParamNames, param1, param2, objCode, rn, prid, links, rId);
        // A null result is read as a mismatch between the parameter-name list and the value list,
        // as the exception text says.
        if (sc == null) {
          throw new Exception("Некорректные параметры вызова плагина ExecSQ." + 
                              "Список параметров отличается по длине от списка значений.");
        }
        if (sc.Count > 0) {
          // The setup scripts run as pre-scripts on their own connection, which is disposed before
          // the main query opens another, so anything they write must outlast that connection.
          ExecuteNonQuery("select top 1 * from rem1", sc);
        }
      }

      if (squery) {
        // Only a null group drops the group argument. For example, repNum "5", param "1" and group
        // null give "exec m_exec_squery 5,1", while group "2" gives "exec m_exec_squery 5,1,'',2".
        ssql += (group != null) ? string.Format("exec m_exec_squery {0},{1},'',{2}", repNum, param, group) : string.Format("exec m_exec_squery {0},{1}", repNum, param);
      }
      else {
        ssql += (group != null) ? string.Format("exec m_exec_query {0},{1},'',{2}", repNum, param, group) : string.Format("exec m_exec_query {0},{1}", repNum, param);
      }
      if (prid != "") {
        if (rId != "") {
          // The text continues the exec argument list with named @PRID/@RID arguments. The
          // SYS_*_DELETE calls that follow remove the temporary rows for both ids after the query
          // has run in the same batch.
          ssql += string.Format(", @PRID='{0}', @RID='{1}' exec dbo.SYS_VALUES_DELETE @RID='{0}' exec dbo.SYS_LINK_DELETE @RID='{1}'", prid, rId);
        } else {
          ssql += string.Format(", @PRID='{0}' exec dbo.SYS_VALUES_DELETE @RID='{0}'", prid);
        }
      } else if (rId != "") {
        ssql += string.Format(", @RID='{0}' exec dbo.SYS_LINK_DELETE @RID='{0}'", rId);
      }


      using (SqlConnection con = NewSqlConnection()) {
        SqlCommand cmd = new SqlCommand(ssql); cmd.Connection = con; cmd.CommandTimeout = UserID.CmdTimeout; cmd.CommandType = CommandType.Text;
        sda.SelectCommand = cmd;
        // NewSqlConnection has already run commands on this connection, so it is opened only if it
        // is not already open.
        if (con.State != ConnectionState.Open) {
          con.Open();
        }
        sda.Fill(ds, "data");
        con.Close();
      }
    }
    public static string GetObjectId(string aObject)
    {
      // The result comes back as a string, or null when the query yields no row.
      return GetScalar(string.Format("select dbo.obj_id('{0}')", EscapeSqlLiteral(aObject)));
    }

    public static string GetUserObjectPropertyValueRec(string aObject, string objectField)
    {
      // ExecuteScalar keeps only the first column of the first row from this table function.
      return ExecuteScalar(UserID.ConnString, string.Format("select * from dbo.get_val_rec_user('{0}','{1}', 0)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
    }

    public static string GetSystemObjectPropertyValue(string aObject, string objectField)
    {
      return ExecuteScalar(UserID.ConnString, string.Format("select dbo.get_val('{0}','{1}', null)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
    }

    public static void SetObjectPropertyValue(string aObject, string objectField, string fieldValue)
    {
      // fieldValue is escaped inline, so it must not be null; Replace would throw before any SQL
      // runs.
      ExecuteNonQuery(string.Format("exec set_val '{0}', '{1}', 0, '{2}'", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField), fieldValue.Replace("'", "''")));
    }
    public static void SetObjectPropertyValue(string nProcedure, string aObject, string objectField, string fieldValue)
    {
      // nProcedure is inserted as the procedure name exactly as given. The three values are passed
      // as named arguments.
      ExecuteNonQuery(string.Format("exec {0} @ObjCode='{1}', @PropCode='{2}', @Value='{3}'", nProcedure, EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField), fieldValue.Replace("'", "''")));
    }

    public static void SQLCheckRegistration(SqlConnection sqlConnection)
    {
    }

    /// <summary>
    /// Ignores ex and checks only whether the current user name is empty. In that case it throws a
    /// new exception that replaces the SqlException, so the caller's logging and HelpLink steps
    /// never run.
    /// </summary>
    public static void CheckSQLUserNullError(SqlException ex)
    {
      if (Utils.IsStringEmpty(UserID.Current.Name))
      {
        throw new Exception("#msg#Внимание! Произошел сброс сессии. Подключитесь к Бюджет-WEB заново.");
      }
    }

    /// <summary>
    /// Appends one segment per SqlError, such as [PROC: p][LN: 12][SL: 16][MS: text]&lt;br&gt;. SL
    /// is the error's severity class. The segments are added to any existing HelpLink text.
    /// </summary>
    private static void CorrectSqlExceptionHelpLink(SqlException ex)
    {
      foreach (SqlError sqlError in ex.Errors)
      {
        ex.HelpLink += string.Format("[PROC: {0}][LN: {1}][SL: {2}][MS: {3}]<br>", sqlError.Procedure, sqlError.LineNumber,
          sqlError.Class, sqlError.Message);
      }
    }

    public static SqlConnection NewSqlConnection()
    {
      return NewSqlConnection(UserID.ConnString);
    }
    
    /// <summary>
    /// Runs the session start SQL on the new connection before returning it, prefixed by SETUSER
    /// with the escaped impersonation name when UseSetUser is set. The caller owns the connection
    /// and must dispose it. Any SqlException from this setup goes through the usual handling in
    /// ExecuteNonQuery.
    /// </summary>
    public static SqlConnection NewSqlConnection(string connectionString)
      {
        SqlConnection sqlConnection = new SqlConnection(connectionString);
        SQLCheckRegistration(sqlConnection);

        string sql = UserID.Current.UseSetUser
                       ? string.Format("SETUSER '{0}' {1}", EscapeSqlLiteral(UserID.Current.NameSetUser), UserID.ConnStartSQL)
                       : UserID.ConnStartSQL;

        // If ConnStartSQL is empty and SETUSER is not used, ExecuteNonQuery skips the empty text,
        // so no command is sent.
        ExecuteNonQuery(sqlConnection, sql);

        return sqlConnection;
      }

    public static void ExecuteNonQuery(string queryString)
    {
      ExecuteNonQuery(UserID.ConnString, queryString);
    }

    public static void ExecuteNonQuery(string connectionString, string queryString)
    {
      ExecuteNonQuery(connectionString, queryString, null);
    }

    public static void ExecuteNonQuery(string queryString, params StringCollection[] preScripts)
    {
      ExecuteNonQuery(UserID.ConnString, queryString, preScripts);
    }
    public static void ExecuteNonQuery(string connectionString, string queryString, params StringCollection[] preScripts)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
      {
        ExecuteNonQuery(sqlConnection, queryString, preScripts);
      }
    }

    public static void ExecuteNonQuery(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
    {
      // Pre-scripts run before the main statement and on the same connection, so any session state
      // they set is visible to it.
      ExecuteNonQuery(sqlConnection, preScripts);
      ExecuteNonQuery(sqlConnection, queryString);
    }
    /// <summary>
    /// Runs each string of each collection as its own command, in array order and then collection
    /// order. A null array or a null collection is skipped, and empty strings are skipped by the
    /// single-statement overload.
    /// </summary>
    public static void ExecuteNonQuery(SqlConnection sqlConnection, params StringCollection[] preScripts)
    {
      if (preScripts == null)
        return;

      foreach (StringCollection scs in preScripts)
      {
        if (scs != null)
        {
          foreach (string preScript in scs)
          {
            ExecuteNonQuery(sqlConnection, preScript);
          }
        }
      }
    }
    public static void ExecuteNonQuery(SqlConnection sqlConnection, string queryString)
    {
      // Null or empty text is skipped, as judged by Utils.IsStringEmpty.
      if (Utils.IsStringEmpty(queryString))
        return;
      try
      {
        SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, queryString, UserID.CmdTimeout);
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Binds the caller's command to this connection and the configured timeout, then returns the
    /// same instance, so output parameter values the server sets can be read from it.
    /// </summary>
    public static SqlCommand ExecuteSQLCommand(SqlConnection sqlConnection, SqlCommand sqlCommand)
    {
      try
      {
        sqlCommand.Connection = sqlConnection;
        sqlCommand.CommandTimeout = UserID.CmdTimeout;
        sqlCommand.ExecuteNonQuery();

        return sqlCommand;
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", sqlCommand.CommandText,
                     ex.Procedure, ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    public static SqlCommand ExecuteSQLCommand(SqlCommand sqlCommand)
    {
      return ExecuteSQLCommand(UserID.ConnString, sqlCommand);
    }
    /// <summary>
    /// The returned command outlives the disposed connection.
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
      return ExecuteDataTable(UserID.ConnString, queryString);
    }

    public static DataTable ExecuteDataTable(string connectionString, string queryString)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
      {
        // An empty pre-script array runs nothing, the same as null.
        return ExecuteDataTable(sqlConnection, queryString, new StringCollection[0]);
      }
    }

    /// <summary>
    /// Returns the first result set, or null when the DataSet is null or holds no tables.
    /// </summary>
    public static DataTable ExecuteDataTable(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
    {
      DataSet ds = ExecuteDataSet(sqlConnection, queryString, preScripts);
      if (ds == null || ds.Tables.Count == 0)
        return null;
      return ds.Tables[0];
    }

    public static DataSet ExecuteDataSet(string queryString)
    {
      return ExecuteDataSet(UserID.ConnString, queryString);
    }

    public static DataSet ExecuteDataSet(string connectionString, string queryString)
    {
      return ExecuteDataSet(connectionString, queryString, null);
    }

    public static DataSet ExecuteDataSet(string queryString, params StringCollection[] preScripts)
    {
      return ExecuteDataSet(UserID.ConnString, queryString, preScripts);
    }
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


    public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
    {
      ExecuteNonQuery(sqlConnection, preScripts);
      try
      {
        return SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, queryString, UserID.CmdTimeout);
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Always uses UserID.ConnString. The pre-scripts run on the same connection just before the
    /// command is filled.
    /// </summary>
    public static DataSet ExecuteDataSet(SqlCommand sqlCommand, params StringCollection[] preScripts)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(UserID.ConnString))
      {
        ExecuteNonQuery(sqlConnection, preScripts);
        return ExecuteDataSet(sqlConnection, sqlCommand);
      }
    }

    /// <summary>
    /// Fill creates one table per result set in a new DataSet. The error is logged without the
    /// command text.
    /// </summary>
    public static DataSet ExecuteDataSet(SqlConnection sqlConnection, SqlCommand sqlCommand)
    {
      try
      {
        DataSet dataSet = new DataSet();
        sqlCommand.Connection = sqlConnection;
        sqlCommand.CommandTimeout = UserID.CmdTimeout;
        SqlDataAdapter dataAdapter = new SqlDataAdapter(sqlCommand);
        dataAdapter.Fill(dataSet);

        return dataSet;
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка ExecuteDataSet(SqlConnection, out SqlCommand) [{0} :: {1}]", ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    public static DataSetInfo ExecuteDataSetByDataReader(string queryString)
    {
      return ExecuteDataSetByDataReader(UserID.ConnString, queryString);
    }
    public static DataSetInfo ExecuteDataSetByDataReader(string queryString, bool useTableIdx)
    {
      return ExecuteDataSetByDataReader(UserID.ConnString, queryString, useTableIdx);
    }
    public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString)
    {
      return ExecuteDataSetByDataReader(connectionString, queryString, false);
    }

    public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx)
    {
      return ExecuteDataSetByDataReader(connectionString, queryString, useTableIdx, null);
    }

    public static DataSetInfo ExecuteDataSetByDataReader(string queryString, params StringCollection[] preScripts)
    {
      return ExecuteDataSetByDataReader(UserID.ConnString, queryString, false, preScripts);
    }
    public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx, params StringCollection[] preScripts)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
      {
        ExecuteNonQuery(sqlConnection, preScripts);
        return ExecuteDataSetByDataReader(sqlConnection, queryString, useTableIdx);
      }
    }

    /// <summary>
    /// Always uses the non-indexed naming, the same as passing useTableIdx false. The reader is
    /// disposed only after the DataSetInfo has been fully built from it.
    /// </summary>
    public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString)
    {
      SqlDataReader sqlDataReader;
      try
      {
        SqlCommand cmd = new SqlCommand(queryString, sqlConnection);
        cmd.CommandType = CommandType.Text;
        cmd.CommandTimeout = UserID.CmdTimeout;
        sqlDataReader = cmd.ExecuteReader();
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }

      using (sqlDataReader)
      {
        return ExecuteDataSetByDataReader(sqlDataReader, false);
      }
    }

    /// <summary>
    /// Only the ExecuteReader call is inside this try; errors while reading are handled by the
    /// reader overload.
    /// </summary>
    public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString, bool useTableIdx)
    {
      SqlDataReader sqlDataReader;
      try
      {
        SqlCommand cmd = new SqlCommand(queryString, sqlConnection);
        cmd.CommandType = CommandType.Text;
        cmd.CommandTimeout = UserID.CmdTimeout;
        sqlDataReader = cmd.ExecuteReader();
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }

      using (sqlDataReader)
      {
        return ExecuteDataSetByDataReader(sqlDataReader, useTableIdx);
      }
    }

    /// <summary>
    /// Reads every result set into its own DataTable in Data. Each column's SQL type text, CLR type
    /// and size go into FieldsSQLInfo, keyed by the lowercased column name plus a result-set
    /// number. Only SqlException is caught; other exceptions propagate unchanged.
    /// </summary>
    public static DataSetInfo ExecuteDataSetByDataReader(SqlDataReader sqlDataReader, bool useIdxTable)
    {
      try
      {
        DataSetInfo dataSetInfo = new DataSetInfo();
        int tableIdx = 0;
        do
        {
          DataTable dataTable = new DataTable();
          DataTable sqlSchemaTable = sqlDataReader.GetSchemaTable();

          for (int i = 0; i < sqlDataReader.FieldCount; i++)
          {
            string fieldName = string.Format("{0}", sqlSchemaTable.Rows[i]["ColumnName"]).ToLower();
            SqlDbType providerType = (SqlDbType)sqlSchemaTable.Rows[i]["ProviderType"];
            Type providerValueType = (Type)sqlSchemaTable.Rows[i]["DataType"];
            int columnSize = (int)sqlSchemaTable.Rows[i]["ColumnSize"];

            // A column name repeated in the same result set is added with an empty name, so
            // DataTable gives it a default name instead of throwing on the duplicate.
            dataTable.Columns.Add(dataTable.Columns.Contains(fieldName) ? string.Empty : fieldName, providerValueType);

            // The key suffix is 0-based with useIdxTable and 1-based without it. For example,
            // column "amount" in the first result set gets the key "amount0" or "amount1".
            fieldName = useIdxTable ? fieldName + tableIdx : fieldName + (tableIdx + 1);
            // Only the first occurrence of a key is recorded, so a repeated column name keeps the
            // metadata of its first column.
            if (!dataSetInfo.FieldsSQLInfo.Contains(fieldName))
            {
              switch (providerType)
              {
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                  // A declared size equal to int.MaxValue, as reported for max-length columns, is
                  // written as 8192. For example, a 50-character column becomes "VarChar(50)", and
                  // a varchar(max) column becomes "VarChar(8192)".
                  dataSetInfo.FieldsSQLInfo.@add(fieldName,
                                                string.Format("{0}({1})", providerType,
                                                            columnSize.Equals(int.MaxValue) ? "8192" : columnSize.ToString()),
                                                            providerValueType.ToString(), columnSize);
                  break;
                
                case SqlDbType.Decimal:
                  // The text comes out as precision and scale, such as "Decimal(18,2)", with size
                  // 0.
                  dataSetInfo.FieldsSQLInfo.@add(fieldName, string.Format("{0}({1},{2})", providerType, sqlSchemaTable.Rows[i]["NumericPrecision"],
                                        sqlSchemaTable.Rows[i]["NumericScale"]), providerValueType.ToString(), 0);
                  break;

                case SqlDbType.DateTime:
                default:
                  // Any other type, NVarChar included, is recorded with just its enum name and
                  // size 0.
                  dataSetInfo.FieldsSQLInfo.@add(fieldName, providerType.ToString(), providerValueType.ToString(), 0);
                  break;
              }
            }
          }
          while (sqlDataReader.Read())
          {
            object[] rowValues = new object[sqlDataReader.FieldCount];
            // Values, DBNull included, are copied in column order and added to the table by
            // position.
            sqlDataReader.GetValues(rowValues);
            dataTable.Rows.Add(rowValues);
          }
          tableIdx++;
          // With useIdxTable, tables are named "1", "2" and so on, one higher than the 0-based key
          // suffix; otherwise the name is left unchanged.
          dataTable.TableName = useIdxTable ? tableIdx.ToString() : dataTable.TableName;
          dataSetInfo.Data.Tables.Add(dataTable);
        }
        while (sqlDataReader.NextResult());

        return dataSetInfo;
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                   ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    private static XmlReader ExecuteXmlReader(SqlConnection sqlConnection, string queryString)
    {
      try
      {
        // The returned reader still reads from sqlConnection, so the connection must stay open
        // until the reader is consumed.
        return SqlHelper.ExecuteXmlReader(sqlConnection, CommandType.Text, queryString, UserID.CmdTimeout);
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    public static XmlDocument ExecuteXmlDocument(string queryString)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(UserID.ConnString))
      {
        XmlDocument xmlDocument = new XmlDocument();

        // The document is loaded completely before the reader and then the connection are
        // disposed.
        using (XmlReader xmlReader = ExecuteXmlReader(sqlConnection, queryString))
        {
          xmlDocument.Load(xmlReader);
        }

        return xmlDocument;
      }
    }

    public static string ExecuteScalar(string queryString)
    {
      return ExecuteScalar(UserID.ConnString, queryString);
    }
    public static string ExecuteScalar(string connectionString, string queryString)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
      {
        return ExecuteScalar(sqlConnection, queryString);
      }
    }

    public static string ExecuteScalar(SqlConnection sqlConnection, string queryString)
    {
      try
      {
        object result = SqlHelper.ExecuteScalar(sqlConnection, CommandType.Text, queryString, UserID.CmdTimeout);
        // A query with no row returns null, while a SQL NULL value comes back as DBNull, whose
        // ToString gives an empty string.
        return result != null ? result.ToString() : null;
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

    public static object ExecuteScalarObject(string queryString)
    {
      return ExecuteScalarObject(UserID.ConnString, queryString);
    }

    public static object ExecuteScalarObject(string connectionString, string queryString)
    {
      using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
      {
        return ExecuteScalarObject(sqlConnection, queryString);
      }
    }

    /// <summary>
    /// Returns the raw value, so a missing row (null) and a SQL NULL (DBNull) stay distinct.
    /// </summary>
    public static object ExecuteScalarObject(SqlConnection sqlConnection, string queryString)
    {
      try
      {
        return SqlHelper.ExecuteScalar(sqlConnection, CommandType.Text, queryString, UserID.CmdTimeout);
      }
      catch (SqlException ex)
      {
        CheckSQLUserNullError(ex);
        Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), ex);
        CorrectSqlExceptionHelpLink(ex);
        throw ex;
      }
    }

	}

  /// <summary>
  /// Holds the data from ExecuteDataSetByDataReader together with per-field SQL type descriptors
  /// keyed by the suffixed field names.
  /// </summary>
  [Serializable]
  public class DataSetInfo
  {
    /// <summary>
    /// Receives one DataTable per result set, in the order they were read.
    /// </summary>
    public DataSet Data;
    /// <summary>
    /// Keys follow the lowercased-name-plus-number scheme, such as "amount1".
    /// </summary>
    public FieldsSQLInfo FieldsSQLInfo;

    public DataSetInfo()
    {
      Data = new DataSet();
      FieldsSQLInfo = new FieldsSQLInfo();
    }

    /// <summary>Типы полей (имя поля - тип)</summary>
    public System.Collections.Hashtable FieldTypes
    {
      get
      {
        // A new Hashtable is built on every read, and a later entry with the same name would
        // overwrite an earlier one, so callers in loops should keep the result.
        var types = new System.Collections.Hashtable();
        foreach (FieldSQLInfo info in FieldsSQLInfo.listFieldsInfo)
          types[info.Name] = info.Type;
        return types;
      }
    }

    /// <summary>Размеры полей (имя поля - размер)</summary>
    public System.Collections.Hashtable FieldSizes
    {
      get
      {
        // Built afresh on every access from the same list as FieldTypes.
        var sizes = new System.Collections.Hashtable();
        foreach (FieldSQLInfo info in FieldsSQLInfo.listFieldsInfo)
          sizes[info.Name] = info.Size;
        return sizes;
      }
    }
  }

}
