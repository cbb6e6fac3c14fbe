using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    public partial class Utils
    {
        /// <summary>
        /// Добавляет в коллекцию контролов скрытое поле с заданными идентификатором и значением
        /// </summary>
        public static void CreateHiddenField(string id, string value, ControlCollection controls)
        {
            HtmlInputHidden hidden = new HtmlInputHidden();
            hidden.ID = id;
            hidden.Value = value;
            controls.Add(hidden);
        }
    }
}
