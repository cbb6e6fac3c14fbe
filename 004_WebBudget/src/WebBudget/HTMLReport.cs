using System.Data;
using Allabex.Core.DomainObjects.DataHelpers;

namespace WebBudget
{
    /// <summary>
    /// HTML-протокол по таблицам набора данных (заголовок - колонка xmlheader первой строки).
    /// </summary>
    public class HTMLReport
    {
        public string HTMLCode;

        public static HTMLReport GetHtmlCode(DataSet data)
        {
            return new HTMLReport { HTMLCode = HtmlReportHelper.GetHtmlCode(null, data).HtmlCode };
        }
    }
}
