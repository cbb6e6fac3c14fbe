/*
 * Holds constants shared across the application: a schema cache key prefix, access-right flags,
 * the settings cookie name, the insert batch size, short keys, settings file paths, and product
 * and vendor strings.
 */
using System;
using Allabex.Meta.DomainObjects;
using System.Security.Cryptography;

namespace WebBudget
{
    public class WBConst
    {
        public const string CACHE_SCHEMA_ID_PREFIX = "schema"; //кеширование схем присоединением "схема"
        /// <summary>
        /// Each ACCESS member is a separate bit, so rights combine and are tested with bitwise
        /// operators. For example, READ | CHANGE is 0x0005, and NONE (0) means no rights.
        /// </summary>
        [Flags]
        public enum ACCESS
        {
            NONE = 0x0000,
            READ = 0x0001,
            ADD = 0x0002,
            CHANGE = 0x0004,
            DELETE = 0x0008,
            PRINT = 0x0010,
            NASTR = 0x0020,
        }

        /// <summary>
        /// This is a static field rather than a const, so it can be reassigned at runtime.
        /// </summary>
        public static string COOKIE_NAME = "userSettings";

        public const int COUNT_SQL_INSERT_UNIONS = 300; //сколько sql запросов mysql будет объединять отдельый insert 

        public const string UID = "uid";
        public const string USD = "usd";
        public const string RN = "rn";

        /// <summary>
        /// These relative paths start with "..", so file APIs resolve them one level above the
        /// current working directory.
        /// </summary>
        public const string LICENCE_FILE_NAME = "..\\Settings/license.dat";
        public const string PUBLIC_KEY_FILE_NAME = "..\\Settings/publicxml.key";
        public const string PRIVATE_KEY_FILE_NAME = @"..\Settings\privatexml.key";

        public const string WB_VERSION = "13.1.1.6515";
        public const string BKS_VERSION = "13";
        public const string SP_VERSION = ".02";
        public const string HF_VERSION = ".00";
        public const string AUTHOR = "ООО \"Разработчик\", ИСО 9001-2001 № 0000000";
        public const string AUTHOR_HTTP = "www.vendor.example";
        public const string AUTHOR_FTP = "http://www.vendor.example";
        public const string AUTHOR_EMAIL = "support@vendor.example";
        public const string AUTHOR_TELEPHONE = "(0000) 00-00-00 (многоканальный)";
    }
}
