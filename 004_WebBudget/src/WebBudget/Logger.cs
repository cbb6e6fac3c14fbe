/*
 * Writes log4net messages prefixed with the current user name, remote address, session ID and the
 * calling file and method. One shared Logger is created on first use behind a double-checked lock.
 * It configures log4net from log.config, mapped through the current request, so the first log call
 * must happen inside a request. Each static level method checks that its level is enabled before
 * formatting anything, then passes the message through ExtractInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using log4net;
using log4net.Config;

namespace WebBudget
{
	public class Logger
	{
		private ILog log;

		/// <summary>
		/// volatile makes the fully constructed instance visible to other threads after the
		/// unlocked null check.
		/// </summary>
		private static volatile Logger m_current = null;
		private static object syncRoot = new object();

		private Logger()
		{
			XmlConfigurator.Configure(new FileInfo(HttpContext.Current.Server.MapPath("log.config")));
			log = LogManager.GetLogger("WebBudget.Logging");
		}

		public static Logger Current
		{
			get
			{
				if (m_current == null)
				{
					lock (syncRoot)
					{
						if (m_current == null)
						{
							m_current = new Logger();
						}
					}
				}
				return m_current;
			}
		}

		public static void Debug(string message)
		{
			if (Current.log.IsDebugEnabled)
			{
				Current.log.Debug(ExtractInfo(message));
			}
		}

		public static void Info(string message)
		{
			if (Current.log.IsInfoEnabled)
			{
				Current.log.Info(ExtractInfo(message));
			}
		}

		public static void Warn(string message)
		{
			if (Current.log.IsWarnEnabled)
			{
				Current.log.Warn(ExtractInfo(message));
			}
		}

		public static void Error(string message, Exception e)
		{
			if (Current.log.IsErrorEnabled)
			{
				Current.log.Error(ExtractInfo(message), e);
			}
		}

		public static void Error(string message)
		{
			if (Current.log.IsErrorEnabled)
			{
				Current.log.Error(ExtractInfo(message));
			}
		}

		public static void Fatal(string message)
		{
			if (Current.log.IsFatalEnabled)
			{
				Current.log.Fatal(ExtractInfo(message));
			}
		}

		private static string ExtractInfo(string message)
		{
			// Frame 2 skips ExtractInfo and the level method, so the reported method is the code
			// that called Debug, Info, Warn, Error or Fatal. Without debug symbols the file name
			// is null and prints as empty.
			StackFrame frame = new StackFrame(2, true);
			string methodName = frame.GetMethod().ToString();
			string fileName = Path.GetFileName(frame.GetFileName());
			string sessionId = "null";
			// Outside a session state context the session slot prints the literal null.
			if (HttpContext.Current.Session != null && HttpContext.Current.Session.SessionID != null)
			{
				sessionId = HttpContext.Current.Session.SessionID;
			}
			string remoteAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
			if (UserID.Current != null)
			{
				return string.Format("[{0}@{1}] [SessionID:{2}] [{3} - {4}] {5}", UserID.Current.Name, remoteAddress, sessionId, fileName, methodName, message);
			}
			// Without a current user the name slot is left empty before the @.
			return string.Format("[{0}@{1}] [SessionID:{2}] [{3} - {4}] {5}", "", remoteAddress, sessionId, fileName, methodName, message);
		}
	}
}
