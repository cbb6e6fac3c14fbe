/*
 * Builds the SQL INSERT statements that hand parameters to document generation. Call parameters,
 * chosen fields of a cached document and the object code go to dbo.sys_values under prid, and
 * numeric links go to dbo.SYS_LINK under rId. Values are written into the SQL as literals with
 * single quotes doubled. If prid and links are both empty, the result is an empty collection
 * rather than null.
 */
using System;
using System.Collections.Specialized;

namespace WebBudget
{
    public partial class Utils
    {
        /// <summary>
        /// Скрипты передачи параметров плагину формирования документа: параметры вызова
        /// (имена paramNames, значения paramValues) и реквизиты документа rn из кеша (docParamNames)
        /// пишутся в dbo.sys_values под prid, код объекта - как PARENTDOCCODE; записи links - в
        /// dbo.SYS_LINK под rId. Null, если число имён и значений различается.
        /// </summary>
        public static StringCollection getSqlStringsForGenDoc(string docParamNames, string paramNames, string paramValues, string objCode, string rn, string prid, string links, string rId)
        {
            StringCollection result = new StringCollection();
            if (!IsStringEmpty(prid))
            {
                string[] names = IsStringEmpty(paramNames) ? new string[0] : paramNames.Split(',');
                // An empty string gives zero entries rather than one empty entry, so empty names
                // with empty values still match (0 == 0).
                string[] values = IsStringEmpty(paramValues) ? new string[0] : SplitSV(paramValues);
                if (names.Length != values.Length)
                {
                    return null;
                }
                for (int i = 0; i < names.Length; i++)
                {
                    result.Add(SysValueInsert(prid, names[i], values[i]));
                }
                // The cache key is "document" plus rn, e.g. rn "15" gives "document15". A missing
                // entry, or one that is not a Document, skips the document fields.
                Document document = IsStringEmpty(rn) ? null : WBCache.Get("document" + rn) as Document;
                if (document != null && !IsStringEmpty(docParamNames))
                {
                    foreach (string name in docParamNames.Split(','))
                    {
                        if (IsStringEmpty(name)) continue;
                        object value = document.Data.GetValue(name.Trim(), "1");
                        result.Add(SysValueInsert(prid, name.Trim(), value == null ? null : value.ToString()));
                    }
                }
                result.Add(SysValueInsert(prid, "PARENTDOCCODE", objCode));
            }
            if (!IsStringEmpty(rId) && !IsStringEmpty(links))
            {
                foreach (string link in links.Split(','))
                {
                    int linkId;
                    // Entries that do not parse as int are skipped, so "3,x,5" yields two inserts.
                    if (int.TryParse(link, out linkId))
                    {
                        result.Add(string.Format("INSERT dbo.SYS_LINK (link, rid) VALUES ({0},'{1}')", linkId, rId.Replace("'", "''")));
                    }
                }
            }
            return result;
        }

        private static string SysValueInsert(string rid, string code, string value)
        {
            // The code is trimmed. A null value becomes an unquoted NULL, and any other value is
            // quoted, e.g. it's becomes 'it''s'.
            return string.Format("INSERT dbo.sys_values (rid, code, [varchar]) VALUES ('{0}', '{1}', {2})",
                rid.Replace("'", "''"), code.Trim().Replace("'", "''"), value == null ? "NULL" : "'" + value.Replace("'", "''") + "'");
        }
    }
}
