/*
 * Wraps user account, login, status and password stored procedures behind static methods. Most
 * methods build a SqlParameter array and run one procedure through SqlHelper, using the connection
 * string and timeout of UserID.Current. They report success as "ok" or as the procedure's output
 * text. A SqlException comes back as its message with single quotes removed instead of being
 * thrown. The signature check runs against the master database, and the instance method
 * GetUserEcpData fills the shared table field and rethrows errors. SetChangeUserPwd opens its own
 * connection, runs UserID.ConnStartSQL before the procedure and may sign in afterwards through
 * LoginManager.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebBudget;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Administration {
  /// <summary>
  /// Abstract base whose only instance state is table, which GetUserEcpData loads for derived
  /// classes to read; the other public members are static and need no instance.
  /// </summary>
  public abstract class UserAdministration {
    /// <summary>
    /// Procedure shared by both SetUserAccount overloads and by SetChangeUserPwd.
    /// </summary>
    private static string userRegisterProcedure = "GZW_USER_REGISTER";
    private string UserGetProcedure = "GZW_USER_GET";

    /// <summary>
    /// Holds the first result table of GZW_USER_GET after GetUserEcpData succeeds; it keeps its
    /// previous value when that call throws.
    /// </summary>
    protected DataTable table;

    protected UserAdministration() { }

    public static string SetUserAccount(string login, string pwd, string link) {
      SqlParameter loginParam = new SqlParameter("@cLoginName", login);
      SqlParameter pwdParam = new SqlParameter("@cPassword", pwd);
      SqlParameter clinkParam = new SqlParameter("@nLink", link);

      SqlParameter[] _ar = new SqlParameter[] { loginParam, pwdParam, clinkParam };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, userRegisterProcedure,
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        // Every error text returned by the static methods loses its single quotes, e.g. Invalid
        // column 'X' becomes Invalid column X.
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string SetUserAccount(string login, string pwd, string link, int mode) {
      SqlParameter loginParam = new SqlParameter("@cLoginName", login);
      SqlParameter pwdParam = new SqlParameter("@cPassword", pwd);
      SqlParameter clinkParam = new SqlParameter("@nLink", link);
      SqlParameter modeParam = new SqlParameter("@nMode", mode);
      SqlParameter[] _ar = new SqlParameter[] { loginParam, pwdParam, clinkParam, modeParam };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, userRegisterProcedure,
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string AddLogin(int link) {
      SqlParameter clinkParam = new SqlParameter("@cUserLink", link);
      SqlParameter modeParam = new SqlParameter("@nMode", 1);
      // Output parameter of up to 254 characters whose value after the call is the method's
      // result, so a DBNull output yields an empty string through ToString.
      SqlParameter retVal = new SqlParameter("@cRes", SqlDbType.VarChar, 254);
      retVal.Direction = ParameterDirection.Output;

      SqlParameter[] _ar = new SqlParameter[] { clinkParam, modeParam, retVal };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_LOGIN_ADD",
          UserID.Current.CommandTimeout, _ar);
        return retVal.Value.ToString();
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }
    public static string DeleteUserFromTable(int link) {
           SqlParameter clinkParam = new SqlParameter("@cUserLink", link);
           SqlParameter modeParam = new SqlParameter("@nMode", 2);
           SqlParameter retVal = new SqlParameter("@cRes", SqlDbType.VarChar, 254);
           retVal.Direction = ParameterDirection.Output;

           SqlParameter[] _ar = new SqlParameter[] { clinkParam, modeParam, retVal };

           try
           {
               SqlHelper.ExecuteNonQuery(
                 UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_LOGIN_ADD",
                 UserID.Current.CommandTimeout, _ar);
               return retVal.Value.ToString();
           }
           catch (SqlException sqlEx)
           {
               return sqlEx.Message.Replace("'", "");
           }
    }

    public static string DeleteLogin(int link) {
      SqlParameter clinkParam = new SqlParameter("@cUserLink", link);
      SqlParameter modeParam = new SqlParameter("@nMode", 3);
      SqlParameter retVal = new SqlParameter("@cRes", SqlDbType.VarChar, 254);
      retVal.Direction = ParameterDirection.Output;

      SqlParameter[] _ar = new SqlParameter[] { clinkParam, modeParam, retVal };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_LOGIN_ADD",
          UserID.Current.CommandTimeout, _ar);
        return retVal.Value.ToString();
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string SetUserProblem(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "1");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string SetOpUserProblem(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "1");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_OP_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    /// <summary>
    /// Runs GZW_USER_DELETE as command text on UserID.ConnString with UserID.CmdTimeout, passing
    /// UserID.ConnStartSQL as the last argument; because link is an int, the text can only contain
    /// digits and a minus sign.
    /// </summary>
    public static string DeleteUser(int link) {
      SqlParameter pLink = new SqlParameter("@nLink", link);

      // For link 15 the command text is "GZW_USER_DELETE @nLink=15".
      string s = "GZW_USER_DELETE" + string.Format(" @nLink={0}",link);
      try {
        SqlHelper.ExecuteScalar(
          UserID.ConnString, CommandType.Text, s, UserID.CmdTimeout,UserID.ConnStartSQL);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string StopOpUserRegister(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "3");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_OP_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string StopUserRegister(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "3");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string StartUserRegister(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "2");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    public static string StartOpUserRegister(int link) {
      SqlParameter pStatus = new SqlParameter("@cStatus", "2");
      SqlParameter pLink = new SqlParameter("@nLink", link);
      SqlParameter[] _ar = new SqlParameter[] { pStatus, pLink };

      try {
        SqlHelper.ExecuteNonQuery(
          UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_OP_USER_ADD",
          UserID.Current.CommandTimeout, _ar);
        return "ok";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    /// <summary>
    /// Runs xp_checkdigt in the master database and returns "ok" only when the scalar result
    /// contains the CheckSignature OK element. A null result or one without that element gives
    /// "failed", and a database error gives the stripped SqlException message.
    /// </summary>
    public static string IsSignCorrect(string signString, string signValue, string keyIP) {
      // Every occurrence of the current database name in the connection string is replaced by
      // master, so the command runs there.
      string connStr = UserID.ConnString.Replace(UserID.Current.DataBase, "master");
      object scalar;
      string sResult = null;

      // Null arguments are sent as empty strings, so the procedure never receives DBNull for them.
      SqlParameter[] _ar = new SqlParameter[] {
        new SqlParameter("@cSignString", signString ?? ""),
        new SqlParameter("@cSignValue", signValue ?? ""),
        new SqlParameter("@cKeyIP", keyIP ?? "")
      };

      try {
       scalar = SqlHelper.ExecuteScalar(
         connStr, CommandType.Text, "exec xp_checkdigt @cSignString, @cSignValue, @cKeyIP",
         UserID.Current.CommandTimeout, _ar); 
       
       sResult = (scalar != null) ? scalar.ToString() : null;

       if (sResult != null && sResult.Contains("<CheckSignature>OK</CheckSignature>"))
         return "ok";
       else return "failed";
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }
    
    protected void GetUserEcpData(int link) {
      //Определение ключа записи, которую необходимо прочитать для редактирования
      SqlParameter pMode = new SqlParameter("@nMode", 1);
      SqlParameter pLink = new SqlParameter("@nLink", SqlDbType.Int);
      SqlParameter[] _ar = new SqlParameter[] { pMode, pLink };
      pLink.Value = link;

      try {
        DataSet _ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString,
          CommandType.StoredProcedure, UserGetProcedure
          , UserID.Current.CommandTimeout, _ar);
        // Only the first result table is kept; a DataSet with no tables throws here and is handled
        // by the general catch.
        table = _ds.Tables[0];
      }
      catch (SqlException sqlEx) {
        sqlEx.HelpLink = sqlEx.HelpLink + string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]"
            , sqlEx.Procedure, sqlEx.Message, sqlEx.LineNumber);
        throw (sqlEx);
      }
      catch (Exception exception) {
        exception.HelpLink = exception.HelpLink + "Ошибка при загрузке формы ";
        throw (exception);
      }
    }

    /// <summary>
    /// Sends mode "0" and the new password to GZW_USER_ADD and returns the first cell of the first
    /// result row. A result without rows throws IndexOutOfRangeException, which this method does
    /// not catch.
    /// </summary>
    public static string ChangeUserPwd(string pwd) {
      SqlParameter pMode = new SqlParameter("@nMode", "0");
      SqlParameter pPassword = new SqlParameter("@cPassword", pwd);
      SqlParameter[] _ar = new SqlParameter[] { pMode, pPassword };

      try {
        DataSet _ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString,
          CommandType.StoredProcedure, "GZW_USER_ADD", UserID.CmdTimeout, _ar);
        return _ds.Tables[0].Rows[0][0].ToString();
      }
      catch (SqlException sqlEx) {
        return sqlEx.Message.Replace("'", "");
      }
    }

    // LoginManager.Login answers a QueryResult (an error message when Result is negative) or a string.
    private static string LoginText(object result) {
      Allabex.Webservice.Lib.QueryResult qr = result as Allabex.Webservice.Lib.QueryResult;
      // A QueryResult with Result zero or above yields an empty string, which SetChangeUserPwd
      // reads as a successful login.
      return qr == null ? result.ToString() : (qr.Result < 0 ? qr.Message : "");
    }

    public static string SetChangeUserPwd(string link, string pwdOld, string pwdNew,
                  string pwdHash, string sign, string signString, int mode) {
      string strLogin = "";
      string strLoginRes = "";
      string strBaseAddress = ProcurementUtil.GetBaseAddress();
      string strPwdHash = ProcurementUtil.GetMD5Hash(pwdHash);

      SqlParameter paramLink     = new SqlParameter("@nLink", link);
      SqlParameter paramMode     = new SqlParameter("@nMode", mode.ToString());
      SqlParameter paramPasswrod = new SqlParameter("@cPassword", strPwdHash);
      SqlParameter paramPasswrodOld = new SqlParameter("@cPasswordOld", pwdOld);
      SqlParameter paramPasswordHash = new SqlParameter("@cPasswordHash", pwdHash);
      SqlParameter paramSign = new SqlParameter("@sign", sign);
      SqlParameter paramSignString = new SqlParameter("@cSignString", signString);

      DataSet ds = new DataSet();
      
      SqlConnection conn = null;
      try {
        conn = new SqlConnection(UserID.Current.ConnectionString);
        conn.Open();
        // ConnStartSQL runs first on the same open connection, so whatever it sets up for the
        // session is in effect when the procedure runs.
        SqlCommand cmd = new SqlCommand(UserID.ConnStartSQL, conn);
        cmd.ExecuteNonQuery();
        
        cmd = new SqlCommand(userRegisterProcedure, conn);
        cmd.Parameters.Add(paramLink);
        cmd.Parameters.Add(paramMode);
        cmd.Parameters.Add(paramPasswrod);
        cmd.Parameters.Add(paramPasswrodOld);
        cmd.Parameters.Add(paramPasswordHash);
        if (mode == 3) {
          cmd.Parameters.Add(paramSign);
          cmd.Parameters.Add(paramSignString);
        }
        cmd.CommandType = CommandType.StoredProcedure;
          
        SqlDataAdapter adp = new SqlDataAdapter(cmd);
        // Fill leaves an already open connection open, so it is closed explicitly once the results
        // are read.
        adp.Fill(ds);
        conn.Close();
      
        //Set new password (if there are not any errors while user was registered)
        if (mode == 3) {
          // Takes the login name from the first row; a mode-3 result without rows or without a
          // login column throws and ends in the catch block.
          strLoginRes = ds.Tables[0].Rows[0]["login"].ToString();
          // Signs in as guest with an empty password first. Only when that returns no error text
          // is the user signed in with the new password; otherwise the guest error text is
          // returned.
          strLogin = LoginText(LoginManager.Login("guest", "", strBaseAddress));
          if (strLogin == "")
            strLogin = LoginText(LoginManager.Login(strLoginRes, pwdNew, strBaseAddress));
        }          
        // A non-empty login error wins, otherwise the res column of the first row is returned; in
        // any mode other than 3 strLogin stays empty, so res is always returned.
        return (strLogin != "") ? strLogin : ds.Tables[0].Rows[0]["res"].ToString();
      }
      catch (Exception sqlEx) {
        WebBudget.Logger.Error("Ошибка изменения пароля пользователя", sqlEx);
        return sqlEx.Message.Replace("'", "");
      }
      finally {
        if (conn != null)
          conn.Dispose();
      }
    }
  }
}
