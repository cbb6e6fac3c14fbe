/*
 * Stores settings for each session in application state: connection string, complex ID, database,
 * login form and a connection flag. Each key is the session-cookie value plus a short suffix.
 * IsLegalUser first uses the page path and IsApplyAlgoritmCheck to decide whether a check is
 * needed. If it is, it runs xp_logindbconnect on the server and redirects to a message page on
 * failure. RemoveConnect disconnects on the server and clears the connection flag.
 * SaveCheckParameters and RestoreCheckParameters write application state to a file under Temp and
 * load it back.
 */
using System;
using System.Data;
using System.Web;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using System.IO;
using System.Globalization;

namespace WebBudget
{
	public class RegistrationManager
	{
		public static string SessionID
		{
			get
			{
				// The value comes from the session cookie and prefixes every per-session key
				// below, so a request without that cookie fails here.
				string sessionID = HttpContext.Current.Request.Cookies["ASP.NET_SessionId"].Value;
				if (Utils.IsStringEmpty(sessionID))
				{
					throw new Exception("Не определен идентификатор сессии");
				}
				return sessionID;
			}
		}

		public static string ConnectionString
		{
			get
			{
				// Application state is shared by all sessions, so the prefix keeps their values
				// apart; session "abc" stores its connection string under "abc_cs".
				object cs = HttpContext.Current.Application[String.Format("{0}_cs", SessionID)];
				if (Utils.IsStringEmpty(cs))
				{
					throw new Exception("Не определена строка соединения с сервером БД");
				}
				return cs.ToString();
			}
			set
			{
				HttpContext.Current.Application[String.Format("{0}_cs", SessionID)] = value;
			}
		}
		
		public static string ComplexID
		{
			get
			{
				object complexID = HttpContext.Current.Application[String.Format("{0}_cid", SessionID)];
				if (Utils.IsStringEmpty(complexID))
				{
					throw new Exception("Не определен идентификатор комплекса");
				}
				return complexID.ToString();
			}
			set
			{
				HttpContext.Current.Application[String.Format("{0}_cid", SessionID)] = value;
			}
		}
		
		public static string DataBase
		{
			get
			{
				object dataBase = HttpContext.Current.Application[String.Format("{0}_db", SessionID)];
				if (Utils.IsStringEmpty(dataBase))
				{
					throw new Exception("Не определена БД");
				}
				return dataBase.ToString();
			}
			set
			{
				HttpContext.Current.Application[String.Format("{0}_db", SessionID)] = value;
			}
		}
		
		public static string FormLoginName
		{
			get
			{
				object formLoginName = HttpContext.Current.Application[String.Format("{0}_lg", SessionID)];
				if (Utils.IsStringEmpty(formLoginName))
				{
					throw new Exception("Не определена форма, через которую зашли в комплекс");
				}
				return formLoginName.ToString();
			}
			set
			{
				HttpContext.Current.Application[String.Format("{0}_lg", SessionID)] = value;
			}
		}
		
		public static string ExistsConnection
		{
			get
			{
				// The getter returns only "0" or "1". Any non-empty stored value reads as "1", and
				// an empty one is stored as "0" and returned as "0".
				object existsConnection = HttpContext.Current.Application[String.Format("{0}_ec", SessionID)];
				if (Utils.IsStringEmpty(existsConnection))
				{
					HttpContext.Current.Application[String.Format("{0}_ec", SessionID)] = "0";
					return "0";
				}
				return "1";
			}
			set
			{
				HttpContext.Current.Application[String.Format("{0}_ec", SessionID)] = value;
			}
		}
		
		public static bool IsApplyAlgoritmCheck
		{
			get
			{
				try
				{
                    // The cheap checks come first. Admin-login sessions skip the check, and a
                    // cached "true" or "false" skips the query.
                    if (!UserID.DoCheckLegalUser)
                    {
                        return false;
                    }

                    if (FormLoginName.IndexOf("formadminlogin") != -1)
					{
						return false;
					}
					// The cache key uses the database rather than the session, so one answer
					// serves every session on that database.
					object needCheckLegalUser = HttpContext.Current.Application[String.Format("{0}_NeedCheckLegalUser", DataBase)];
					if (Utils.IsStringsEqual(needCheckLegalUser, "true"))
					{
						return true;
					}
					else if (Utils.IsStringsEqual(needCheckLegalUser, "false"))
					{
						return false;
					}
					// syscomments is read to confirm that xp_checkkey01 is registered from the
					// expected DLL. Otherwise a row with RET_CODE -1 is selected, so the result
					// has the same shape either way.
					String sql = String.Format("" +
						"if (select top 1 rtrim(ltrim(lower([text]))) from master..[syscomments] where id=object_id('master..[xp_checkkey01]'))='xpks01.dll'" +
						"execute master..[xp_checkkey01]  '{0}' " +
						"else select [RET_CODE]=-1,[ID]=0,[TITLE]='Незарегистрированы компоненты серверного модуля ''xpks01.dll''.'",
						EscapeSql(DataBase));
					using (DataSet ds = SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, sql, 100000))
					{
						String ret = (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) ?
							"false" : "true";
						
						// The result is "true" only if a row came back and its RET_CODE is not -1.
						// For example, RET_CODE 0 gives "true", which is cached and returned.
						ret = (ret != "false" && !Utils.IsStringsEqual(ds.Tables[0].Rows[0]["RET_CODE"], "-1")) ? "true" : "false";
						HttpContext.Current.Application[String.Format("{0}_NeedCheckLegalUser", DataBase)] = ret;
						return Utils.IsStringsEqual(ret, "true");
					}
				}
				catch (Exception ex)
				{
					// Context is appended to HelpLink, and the same exception object is rethrown.
					ex.HelpLink += String.Format("{0}<br><br>Ошибка определения алгоритма проверки легальности входа пользователя в комплекс",
						ex.Message);
					throw ex;
				}
			}
		}
		
		/// <summary>
		/// Надо ли проверять легального пользователя, по адресу текущей страницы 
		/// </summary>
		public static bool DoCheckLegalUserByHeader
		{
			get
			{
				HttpRequest request = HttpContext.Current.Request;
				String path = request.Path.ToLower();
				// The message, admin-login, complex-choice and login pages are excluded in both
				// slash styles, as is any path without ".aspx". This way the redirect to
				// FormShowMessage.aspx does not start another check.
				if (path.IndexOf("/formshowmessage.aspx") != -1 ||
					path.IndexOf("/formadminlogin.aspx") != -1 ||
					path.IndexOf("/choicecomplex.aspx") != -1 ||
					path.IndexOf("/login.aspx") != -1 ||
					path.IndexOf("\\formshowmessage.aspx") != -1 ||
					path.IndexOf("\\formadminlogin.aspx") != -1 ||
					path.IndexOf("\\choicecomplex.aspx") != -1 ||
					path.IndexOf("\\login.aspx") != -1 || 
                    path.IndexOf(".aspx") == -1)
				{
					return false;
				}
				return true;
			}
		}

		public static bool IsLegalUser()
		{
			try
			{
				if (!DoCheckLegalUserByHeader)
				{
					return true;
				}
				if (!IsApplyAlgoritmCheck)
				{
					return true;
				}
				// ComplexID goes into the SQL unquoted, so it is parsed as Int64 and reformatted
				// invariantly. A non-numeric value throws and ends in the redirect.
				// ExistsConnection is always "0" or "1" here.
				String sql = String.Format("" +
					"if (select top 1 rtrim(ltrim(lower([text]))) from master..[syscomments] where id=object_id('master..[xp_logindbconnect]'))='xpks01.dll' " +
					"execute master..[xp_logindbconnect] @cDataBaseName='{0}',@cClient_ID='{1}',@nComplexID={2},@nExistsConnection={3} "+
					"else select [RET_CODE]=-1,[ID]=0,[TITLE]='Не зарегистрированы компоненты серверного модуля ''xpks01.dll''.'",
					EscapeSql(DataBase), EscapeSql(SessionID),
					Int64.Parse(ComplexID, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
					ExistsConnection);
				using (DataSet ds = SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, sql, 100000))
				{
					if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
					{
						throw new Exception("Сервер не вернул результат проверки легальности входа пользователя");
					}
					String RetCode = String.Format("{0}", ds.Tables[0].Rows[0]["RET_CODE"]);
					String messageText = String.Format("{0}", ds.Tables[0].Rows[0]["TITLE"]);
					// Only RET_CODE -1 counts as a refusal, and its TITLE becomes the text shown
					// on the message page.
					if (Utils.IsStringsEqual(RetCode, "-1"))
					{
						throw new Exception(messageText);
					}
				}
			}
			catch (Exception ex)
			{
				// "@" is removed, CR and CRLF become <br>, and a lone LF is dropped. The result is
				// then passed as the txt query value.
				String msg = String.Format("{0}<br><br>Ошибка проверки легальности входа пользователя в комплекс", ex.Message);
				msg = msg.Replace("@", "");
				msg = msg.Replace("\r\n", "<br>");
				msg = msg.Replace("\r", "<br>");
				msg = msg.Replace("\n", "");

				// Redirect(string) ends the response, so the final return true is reached only
				// when the check passed or was skipped.
				HttpContext.Current.Response.Redirect
					(String.Format("FormShowMessage.aspx?m=0&txt={0}", msg));
			}
			return true;
		}
		
		public static void RemoveConnect()
		{
			try
			{
				if (!IsApplyAlgoritmCheck)
				{
					return;
				}
				// The server-side disconnect runs first, then the flag is cleared, so the next
				// IsLegalUser call sends @nExistsConnection=0.
				RemoveInSysConnectionsTable(UserID.Current);
				EraseCurrentParametersInApplication();
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as a new exception whose message has context added.
				String msg = String.Format("{0}<br><br>Ошибка удаления параметров легального пользователя", ex.Message);
				throw new Exception(msg);
			}
		}
		
		/// <summary>
		/// The database, login name, connection string and timeout are all taken from the given
		/// UserID, not from the session properties.
		/// </summary>
		public static void RemoveInSysConnectionsTable(UserID userID)
		{
			if (!IsApplyAlgoritmCheck)
			{
				return;
			}
			String sql = String.Format("" +
				"if (select top 1 rtrim(ltrim(lower([text]))) from master..[syscomments] where id=object_id('master..[xp_logindbdisconnect]'))='xpks01.dll' "+
				"execute master..[xp_logindbdisconnect] @cDataBaseName='{0}', @cLoginName='{1}', @nKillProcess=1 "+
				"else select [RET_CODE]=-1,[ID]=0,[TITLE]='Не зарегистрированы компоненты серверного модуля ''xpks.dll''.'",
				EscapeSql(userID.DataBase), EscapeSql(userID.Name));
			SqlHelper.ExecuteNonQuery(userID.ConnectionString, CommandType.Text, sql, userID.CommandTimeout);
		}
		
		private static void EraseCurrentParametersInApplication()
		{
			ExistsConnection = null;   //ставим в состояние: нет текущего соединения с комплексом
		}

		/// <summary>
		/// Single quotes are doubled so that a value stays inside the '...' literals of the built
		/// SQL. A null value returns null, which String.Format writes as empty text.
		/// </summary>
		private static string EscapeSql(object value)
		{
			return value == null ? null : value.ToString().Replace("'", "''");
		}

		public static void SaveCheckParameters(HttpApplicationState application)
		{
			try
			{
				if (application == null)
				{
					return;
				}
                if (!UserID.DoCheckLegalUser)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();
				for (int i = 0; i < application.Keys.Count; i++)
				{
					// Every application entry is written as key_sep1_value_sep2_; for example
					// "abc_cs" = "X" becomes "abc_cs_sep1_X_sep2_".
					sb.AppendFormat("{0}_sep1_{1}_sep2_", application.Keys[i], application[i]);
				}
				// When the application has no entries, nothing is written.
				if (Utils.IsStringEmpty(sb))
				{
					return;
				}
				string cpAppPath = String.Format("{0}/Temp/{1}/appCP", HttpRuntime.AppDomainAppPath, PathProvider.SubTempFolder);
				Utils.SaveTextToFile(cpAppPath, sb.ToString());
			}
			catch (Exception)
			{
                
			}
		}

		public static void RestoreCheckParameters(HttpApplicationState application)
		{
			try
			{
				if (application == null)
				{
					return;
				}
                if (!UserID.DoCheckLegalUser)
                {
                    return;
                }

				string cpAppPath = String.Format("{0}Temp/{1}/appCP", HttpRuntime.AppDomainAppPath, PathProvider.SubTempFolder);
				if (!File.Exists(cpAppPath))
				{
					return;
				}
				String sText = String.Empty;
				using (StreamReader sr = new StreamReader(cpAppPath))
				{
					sText = sr.ReadToEnd();
				}
				if (Utils.IsStringEmpty(sText))
				{
					return;
				}
				// The text is split on _sep2_ into entries, and each entry on _sep1_ into a key
				// and a value.
				string[] vars = sText.Split(new string[] {"_sep2_"}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string var in vars)
				{
					string[] kv = var.Split(new string[] {"_sep1_"}, StringSplitOptions.None);
					// The text between the key's first and second underscore is compared with
					// "ec". "abc_ec" gives "ec", so that key is set to null, and ExistsConnection
					// then reads "0" until a new connection is set. A key without an underscore
					// throws and is caught below.
					if (Utils.IsStringsEqual(kv[0].Split('_')[1], "ec"))
					{
						application[kv[0]] = null;
					}
					else
					{
						application[kv[0]] = kv[1];
					}
				}
			}
			catch (Exception)
			{
                
			}
		}
	}
}
