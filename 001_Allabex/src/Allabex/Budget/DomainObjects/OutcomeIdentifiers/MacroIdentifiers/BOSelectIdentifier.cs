/*
 * Serializable filter for selecting budget obligations: object code and link are fixed at
 * construction, and the account, correspondence, date, number and KBK criteria are set afterwards.
 */
using System;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace Allabex.Budget.DomainObjects.OutcomeIdentifiers.MacroIdentifiers
{
    /// <summary>
    /// Выбор бюджетных обязательств для документа по счетам, корреспонденции и КБК.
    /// </summary>
    [Serializable]
    public class BOSelectIdentifier : IOutcomeIdentifier
    {
        /// <summary>
        /// ObjectCode and Link have private setters, so only this constructor sets them; all other
        /// properties start as null or false.
        /// </summary>
        public BOSelectIdentifier(string objectCode, string link)
        {
            ObjectCode = objectCode;
            Link = link;
        }

        public string ObjectCode { get; private set; }
        public string Link { get; private set; }
        public string Corr1 { get; set; }
        public string Corr2 { get; set; }
        public string Account1 { get; set; }
        public string Account2 { get; set; }
        public string Ccorr1 { get; set; }
        public string Ccorr2 { get; set; }
        public string Caccount1 { get; set; }
        public string Caccount2 { get; set; }
        /// <summary>
        /// CDate is a non-nullable DateTime, so an unset date is DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime CDate { get; set; }
        public string CNumBO { get; set; }
        public string Sumkind { get; set; }
        public bool IsPP { get; set; }
        public bool IsDraft { get; set; }
        public KBKObject KBK { get; set; }
    }
}
