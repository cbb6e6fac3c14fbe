using System.IO;
using System.Web.UI;

namespace WebBudget
{
    /// <summary>
    /// Писатель HTML страницы печати настроек (UserSettingsPrintForm): теги и атрибуты пишутся как
    /// есть, страница сама выводит заголовок документа.
    /// </summary>
    public class UserSettingsHtmlTextWriter : HtmlTextWriter
    {
        public UserSettingsHtmlTextWriter(TextWriter writer) : base(writer)
        {
        }
    }
}
