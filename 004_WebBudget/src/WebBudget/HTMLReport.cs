using System.Data;
using Allabex.Core.DomainObjects.DataHelpers;

namespace WebBudget
{
    /// <summary>
    /// HTML-протокол по таблицам, которые вернул сервер (для вывода пользователю).
    /// </summary>
    public class HTMLReport
    {
        /// <summary>
        /// Код HTML протокола
        /// </summary>
        public string HTMLCode { get; private set; }

        public static HTMLReport GetHtmlCode(DataSet data)
        {
            return new HTMLReport { HTMLCode = HtmlReportHelper.GetHtmlCode(null, data).HtmlCode };
        }
    }
}
