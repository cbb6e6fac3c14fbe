/*
 * Supplies the web version of the application context, answering user, session, connection and
 * path questions from the current HTTP request and from per-user objects. User name and session ID
 * are forwarded to WebApplication.Current, while connection settings and project class come from
 * UserID.Current. Session values go through one lazily created wrapper. The wrapper stores each
 * entry in WebApplication.SessionStorage under a key made of the current thread's session ID and
 * the entry name, so entries of different sessions stay apart even though the wrapper is shared.
 */
namespace WebBudget
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Web;
    using System.Web.SessionState;
    using Allabex.Core;
    using Allabex.Core.Collections;
    using Allabex.Core.Collections.Models;
    using Allabex.Core.Data;
    using Allabex.Core.Logging;
    using Allabex.Core.Storage;
    using Allabex.Core.Storage.Base;
    using Allabex.Core.Web;
    using Properties = Allabex.Core.Properties.Resources;
    
    public class WebApplicationContext : ApplicationContext
    {
        public override string UserName { get { return WebApplication.Current.UserName; } set { WebApplication.Current.UserName = value; } }

        public override bool IsAnonymousUser
        {
            get
            {
                var current = HttpContext.Current;
                // Outside a request, with no HttpContext, this reports false. Inside a request, a
                // missing user, a missing identity or an unauthenticated identity all count as
                // anonymous.
                return current != null && (current.User == null || current.User.Identity == null || !current.User.Identity.IsAuthenticated);
            }
        }

        public override string SessionID { get { return WebApplication.Current.UserSessionID; } set { WebApplication.Current.UserSessionID = value; } }

        public override ConnectionSettings ConnectionSettings
        {
            get { return UserID.Current.ConnectionSettings; }
            set { UserID.Current.ConnectionSettings = value; }
        }

        public override ProjectClass ProjectClass
        {
            get { return UserID.Current.ProjectClass; }
        }
        
        public override bool ProjectClassBuilt
        {
            // This reads ProjectClass at each call, so it reflects the current user's state at
            // that moment.
            get { return ProjectClass != null; }
        }

        public override ICollectionStore UserSession
        {
            get
            {
                var instance = this.m_sessionWrapper;
                if (instance != null) return instance;

                // CompareExchange installs the new wrapper only if none is set yet. If two threads
                // race, both return the single stored instance and the other one is discarded.
                Interlocked.CompareExchange(ref this.m_sessionWrapper, new HttpSessionWrapper(), null);
                return this.m_sessionWrapper;
            }
        }

        public override IMemoryCache Cache
        {
            get
            {
                var context = HttpContext.Current;
                // A new facade around the request's cache is created on every access.
                if (context != null) return new HttpCacheFacade(context.Cache);

                var message = Properties.HttpContextCantBeNull;
                Loggers.Main.Error(message);
                // Without a request there is no cache, so the error is logged and then thrown.
                throw new InvalidOperationException(message);
            }
        }

        public override Assembly EntryAssembly { get { return WebApplication.Current.WebAssembly; } }

        public override string StartupPath
        {
            get
            {
                var context = HttpContext.Current;
                // Inside a request this is the site's bin folder on disk; otherwise the base
                // implementation decides.
                return context == null ? base.StartupPath : context.Server.MapPath("~/bin");
            }
        }

        public override ApplicationType ApplicationType { get { return ApplicationType.Web; } }

        private HttpSessionWrapper m_sessionWrapper;

        private class HttpSessionWrapper : ICollectionStore
        {
            public object this[string name]
            {
                get
                {
                    // The session ID is read on every access, so the same wrapper serves whichever
                    // session the current thread belongs to.
                    var sessionKey = new StringStorageKey(ThreadCurrent.SessionID, name);
                    return WebApplication.SessionStorage.Get(sessionKey);
                }
                set
                {
                    var sessionKey = new StringStorageKey(ThreadCurrent.SessionID, name);
                    WebApplication.SessionStorage.Put(sessionKey, value);
                }
            }

            public bool Remove(string name)
            {
                var sessionKey = new StringStorageKey(ThreadCurrent.SessionID, name);
                WebApplication.SessionStorage.Remove(sessionKey);
                // Returns true whether or not the key was present.
                return true;
            }

            public bool Contains(string name)
            {
                var sessionKey = new StringStorageKey(ThreadCurrent.SessionID, name);
                return WebApplication.SessionStorage.ContainsKey(sessionKey);
            }
        }
    }
}
