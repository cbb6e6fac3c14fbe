/*
 * Carry a budget classification code split into twelve components, and the arguments for picking
 * such a code from a dictionary. GetBkFromDataRow builds a KBKObject from whichever component
 * columns a row has. DictionaryKBKIdentifier starts with an empty filter and an empty KBKObject,
 * so callers can fill their fields directly.
 */
using System;
using System.Data;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.OutcomeFilters;

namespace Allabex.Meta.DomainObjects.OutcomeIdentifiers
{
    /// <summary>
    /// Код бюджетной классификации по составляющим.
    /// </summary>
    [Serializable]
    public class KBKObject
    {
        public string Dep { get; set; }
        public string Div { get; set; }
        public string Tgt { get; set; }
        public string Exp { get; set; }
        public string AddBk { get; set; }
        public string Item { get; set; }
        public string Lcl { get; set; }
        public string Src { get; set; }
        public string Svc { get; set; }
        public string Prg { get; set; }
        public string Prp { get; set; }
        public string Inc { get; set; }

        /// <summary>
        /// КБК по колонкам строки с именами составляющих (dep, div, tgt, exp, addbk, item, lcl,
        /// src, svc, prg, prp, inc); отсутствующая колонка - пустая составляющая.
        /// </summary>
        public static KBKObject GetBkFromDataRow(DataRow row)
        {
            // A component is null when its column is absent or holds DBNull. Otherwise the value
            // is converted to a string and trimmed, so a dep cell of " 075 " becomes "075".
            Func<string, string> value = name => row.Table.Columns.Contains(name) && row[name] != DBNull.Value ? Convert.ToString(row[name]).Trim() : null;
            return new KBKObject
            {
                Dep = value("dep"), Div = value("div"), Tgt = value("tgt"), Exp = value("exp"),
                AddBk = value("addbk"), Item = value("item"), Lcl = value("lcl"), Src = value("src"),
                Svc = value("svc"), Prg = value("prg"), Prp = value("prp"), Inc = value("inc")
            };
        }
    }

    /// <summary>
    /// Выбор КБК из справочника по счетам, корреспонденции и составляющим.
    /// </summary>
    [Serializable]
    public class DictionaryKBKIdentifier : IOutcomeIdentifier
    {
        public DictionaryKBKIdentifier()
        {
            // Both nested objects are created up front, so FilterData and KBK are non-null after
            // construction. The integer fields start at 0 and Date at DateTime.MinValue.
            FilterData = new DocumentFilterData();
            KBK = new KBKObject();
        }

        public DateTime Date { get; set; }
        public DocumentFilterData FilterData { get; set; }
        public string CodeField { get; set; }
        public string CodeFieldName { get; set; }
        public int Corr1 { get; set; }
        public int Corr2 { get; set; }
        public string Bcorr { get; set; }
        public string BkType { get; set; }
        public int Account1 { get; set; }
        public int Account2 { get; set; }
        public KBKObject KBK { get; set; }
    }
}
