/*
 * Stores objects in the ASP.NET cache under keys scoped to the caller's session, and records the
 * session each user name last registered from. The static constructor reads the sliding-expiration
 * minutes for each cache priority once from application settings, and the Insert overloads look
 * them up by priority. Init and both Insert overloads need a current HttpContext with a session.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Web.Caching;
using System.Web;

namespace WebBudget
{
	public static class CacheWrapper
	{
        private static readonly Hashtable cachingTime;
        public static Hashtable users;
        
        static CacheWrapper()
        {
            users = new Hashtable();
            cachingTime = new Hashtable();
            // A missing setting converts to 0, which equals Cache.NoSlidingExpiration, so entries
            // of that priority get no sliding timeout.
            cachingTime[CacheItemPriority.Low] = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_LOW"]);
            cachingTime[CacheItemPriority.BelowNormal] = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_BELOW_NORMAL"]);
            cachingTime[CacheItemPriority.Normal] = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_NORMAL"]);
            cachingTime[CacheItemPriority.AboveNormal] = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_ABOVE_NORMAL"]);
            cachingTime[CacheItemPriority.High] = Convert.ToInt32(ConfigurationManager.AppSettings["CACHE_HIGH"]);
        }

        public static void Init(string name)
        {
            lock (users.SyncRoot)
            {
                // Removing first stops Add from throwing on a duplicate name, so the latest
                // session for a name replaces the earlier one.
                if (users.Contains(name))
                {
                    users.Remove(name);
                }
                users.Add(name, HttpContext.Current.Session.SessionID);
            }
        }

        public static int UsersNumber()
        {
            return users.Count;
        }

		public static void Insert( string key, object obj)
		{
            // For example, CACHE_NORMAL set to 20 gives a 20-minute window that restarts each time
            // the entry is read.
            TimeSpan slidingTimeout = new TimeSpan(0, Convert.ToInt32(cachingTime[CacheItemPriority.Normal]), 0);
            // Prefixing the session ID keeps equal keys from different sessions in separate
            // entries.
            HttpContext.Current.Cache.Insert(HttpContext.Current.Session.SessionID + key, obj, null,
                                    Cache.NoAbsoluteExpiration, slidingTimeout, CacheItemPriority.Normal,
                                    OnRemoveCallback);
		}

        public static void Insert(string key, object obj, CacheItemPriority сacheItemPriority)
        {
            // NotRemovable has no timeout in cachingTime, so it is stored without sliding
            // expiration.
            if (сacheItemPriority != CacheItemPriority.NotRemovable)
            {
                TimeSpan slidingTimeout = new TimeSpan(0, Convert.ToInt32(cachingTime[сacheItemPriority]), 0);
                HttpContext.Current.Cache.Insert(HttpContext.Current.Session.SessionID + key, obj, null,
                                        Cache.NoAbsoluteExpiration, slidingTimeout, сacheItemPriority,
                                        OnRemoveCallback);
            }
            else
            {
                HttpContext.Current.Cache.Insert(HttpContext.Current.Session.SessionID + key, obj, null,
                                        Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, сacheItemPriority,
                                        OnRemoveCallback);
            }
        }

        /// <summary>
        /// The cache calls this with the session-prefixed key when an inserted entry is removed or
        /// expires.
        /// </summary>
        private static void OnRemoveCallback(string key, object value, CacheItemRemovedReason reason)
        {
        }
    }
}
