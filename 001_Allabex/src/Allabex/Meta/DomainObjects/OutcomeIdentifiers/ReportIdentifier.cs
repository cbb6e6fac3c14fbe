/*
 * Carry which report to load: object, report link, variant, user, working period, toolbar and
 * summary document. The parameterless constructor leaves every property at its default for callers
 * that fill them one by one.
 */
using System;
using Allabex.Core.Identifiers;
using Allabex.ReportProject;

namespace Allabex.Meta.DomainObjects.OutcomeIdentifiers
{
    /// <summary>
    /// Отчет для загрузки: объект, линк отчета, вариант, пользователь и период.
    /// </summary>
    [Serializable]
    public class ReportIdentifier : IOutcomeIdentifier
    {
        public ReportIdentifier()
        {
        }

        /// <summary>
        /// Sets only ObjCode, Link and VariantLink; UserID, BusinessPeriod and the remaining
        /// properties stay null.
        /// </summary>
        public ReportIdentifier(string objCode, string code, int? link, int? variantLink)
        {
            ObjCode = objCode;
            Link = link;
            VariantLink = variantLink;
        }

        public string ObjCode { get; set; }
        public int? Link { get; set; }
        public int? VariantLink { get; set; }
        public string UserID { get; set; }
        public BusinessPeriodOutcome BusinessPeriod { get; set; }
        public string BaseDocumentClass { get; set; }
        public string ToolbarCode { get; set; }
        public SummaryDocument SummaryDocument { get; set; }
    }
}
