/*
 * Exposes an ASP.NET Cache as IMemoryCache, passing reads, writes and removals straight through.
 */
using System.Web.Caching;
using Allabex.Core.Collections.Models;

namespace Allabex.Core.Web
{
    /// <summary>
    /// Кэш приложения поверх кэша ASP.NET.
    /// </summary>
    public class HttpCacheFacade : IMemoryCache
    {
        private readonly Cache m_cache;

        public HttpCacheFacade(Cache cache)
        {
            m_cache = cache;
        }

        public object this[string key]
        {
            get { return m_cache[key]; }
            set
            {
                // Assigning null removes the entry, because the ASP.NET cache rejects null values.
                if (value == null) m_cache.Remove(key);
                else m_cache[key] = value;
            }
        }

        public object Remove(string key)
        {
            return m_cache.Remove(key);
        }
    }
}
