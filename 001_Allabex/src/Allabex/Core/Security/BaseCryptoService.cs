using System;

namespace Allabex.Core.Security
{
    public static class BaseCryptoService
    {
        /// <summary>
        /// Предупреждение об окончании срока действия сертификата: текст, если до окончания
        /// осталось не больше numDaysWarn дней (или срок истёк), иначе пустая строка.
        /// showWarning получает признак выдачи предупреждения.
        /// </summary>
        public static string GetWarningMessageBeforeCertEnd(string caption, DateTime validUntil, int numDaysWarn, ref bool showWarning)
        {
            int days = (int)Math.Floor((validUntil - DateTime.Now).TotalDays);
            showWarning = showWarning && days <= numDaysWarn;
            if (!showWarning)
                return string.Empty;
            return days < 0
                ? string.Format("{0} истёк {1:dd.MM.yyyy}.", caption, validUntil)
                : string.Format("{0} истекает {1:dd.MM.yyyy} (осталось дней: {2}).", caption, validUntil, days);
        }
    }
}
