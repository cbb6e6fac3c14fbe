using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Allabex.Core.Storage;

namespace Allabex.Core
{
    /// <summary>
    /// Базовый класс веб-приложения (Global.asax): при старте вызывает OnApplicationStart,
    /// хранит имя пользователя и идентификатор сессии текущего запроса.
    /// </summary>
    public abstract class WebApplication : HttpApplication
    {
        private const string USER_NAME_KEY = "Allabex.UserName";
        private const string SESSION_ID_KEY = "Allabex.UserSessionID";

        [ThreadStatic]
        private static string t_userName;
        [ThreadStatic]
        private static string t_sessionId;

        private static readonly MemoryStorage m_sessionStorage = new MemoryStorage();

        /// <summary>
        /// Экземпляр приложения, на котором выполнен старт.
        /// </summary>
        public static WebApplication Current { get; set; }

        /// <summary>
        /// Хранилище значений сессий пользователей (ключ: сессия + имя значения).
        /// </summary>
        public static IStorage SessionStorage
        {
            get { return m_sessionStorage; }
        }

        /// <summary>
        /// Сборка веб-приложения.
        /// </summary>
        public abstract Assembly WebAssembly { get; }

        /// <summary>
        /// Инициализация приложения; вызывается один раз при старте.
        /// </summary>
        public virtual void OnApplicationStart()
        {
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            OnApplicationStart();
        }

        public virtual void Application_Error(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Как в ASP.NET (Mono не делает ни того, ни другого): кодировка ответа названа в его
        /// заголовке, а запрос в адресе перенаправления закодирован кодировкой запросов сайта.
        /// </summary>
        protected void Application_EndRequest(object sender, EventArgs e)
        {
            _ = Response.Charset; // прочитанное имя кодировки Mono пишет в заголовок ответа
            string location = Response.RedirectLocation;
            int query = location == null ? -1 : location.IndexOf('?');
            if (query >= 0)
                Response.RedirectLocation = location.Substring(0, query) + Regex.Replace(location.Substring(query), "[^\\x00-\\x7F]+",
                    m => HttpUtility.UrlEncode(m.Value, Request.ContentEncoding));
        }

        /// <summary>
        /// По окончании сессии её значения удаляются из хранилища сессий.
        /// </summary>
        protected void Session_End(object sender, EventArgs e)
        {
            m_sessionStorage.RemoveScope(Session.SessionID);
        }

        /// <summary>
        /// Имя пользователя: в запросе хранится в сессии, вне запроса - в потоке.
        /// </summary>
        public string UserName
        {
            get
            {
                var session = CurrentSession;
                return session != null ? session[USER_NAME_KEY] as string : t_userName;
            }
            set
            {
                var session = CurrentSession;
                if (session != null) session[USER_NAME_KEY] = value;
                else t_userName = value;
            }
        }

        /// <summary>
        /// Идентификатор сессии: в запросе - заданный для запроса или идентификатор ASP.NET-сессии,
        /// вне запроса - заданный для потока.
        /// </summary>
        public string UserSessionID
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null) return t_sessionId;
                var id = context.Items[SESSION_ID_KEY] as string;
                if (id != null) return id;
                return context.Session != null ? context.Session.SessionID : null;
            }
            set
            {
                var context = HttpContext.Current;
                if (context != null) context.Items[SESSION_ID_KEY] = value;
                else t_sessionId = value;
            }
        }

        private static System.Web.SessionState.HttpSessionState CurrentSession
        {
            get
            {
                var context = HttpContext.Current;
                return context == null ? null : context.Session;
            }
        }
    }
}
