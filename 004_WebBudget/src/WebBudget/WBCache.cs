/*
 * Stores and reads objects by key in one of two per-user stores: INPROC uses the ASP.NET session
 * of the current request, and INPROC_FILES uses ApplicationContext's user session. Overloads
 * without a mode use INPROC, and the int overloads compare against the enum's values. A value can
 * only be read back with the same mode it was set with. An unknown mode makes Set do nothing and
 * Get return null.
 */
using Allabex.Core;
using System;
using System.Web;
using Allabex;

namespace WebBudget
{
    public class WBCache
    {

        /// <summary>
        /// Despite the Flags attribute, the switches match exact values only; INPROC is 0, so it is
        /// also the default MODE.
        /// </summary>
        [Flags]
        public enum MODE
        {
            INPROC = 0,
            INPROC_FILES = 1,
        }
        
        public static void Set(object obj, string cacheKey)
        {
            Set(obj, cacheKey, MODE.INPROC);
        }
        public static void Set(object obj, string cacheKey, MODE mode)
        {
            switch (mode)
            {
                case MODE.INPROC:
                    // HttpContext.Current must be set, so this works only while a web request is
                    // being handled.
                    HttpContext.Current.Session[cacheKey] = obj;
                    break;
                case MODE.INPROC_FILES:
                    ApplicationContext.Current.UserSession[cacheKey] = obj;
                    break;
            }
        }

		public static void Set(object obj, string cacheKey, int mode) {
			switch(mode) {
				case (int)MODE.INPROC:
					HttpContext.Current.Session[cacheKey] = obj;
					break;
				case (int)MODE.INPROC_FILES:
					ApplicationContext.Current.UserSession[cacheKey] = obj;
					break;
			}
		}

        public static object Get(string cacheKey)
        {
            return Get(cacheKey, MODE.INPROC);
        }
        public static object Get(string cacheKey, int mode)
        {
            switch (mode)
            {
                case (int)MODE.INPROC:
                    return HttpContext.Current.Session[cacheKey];
                case (int)MODE.INPROC_FILES:
                    return Allabex.Core.ApplicationContext.Current.UserSession[cacheKey];
            }
            return null;
        }
        public static object Get(string cacheKey, MODE mode)
        {
            switch (mode)
            {
				case MODE.INPROC:
					return HttpContext.Current.Session[cacheKey];
				case MODE.INPROC_FILES:
					return ApplicationContext.Current.UserSession[cacheKey];
            }
            return null;
        }
    }
}
