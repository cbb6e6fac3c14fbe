using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Компонента типа ВГруппбокс.
    /// </summary>
    [Serializable]
    public class WGroupBox : ControlTemplate
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dataRow">Строка данных из схемы приложения</param>
        public WGroupBox(DataRow dataRow) : base(dataRow) { }
    }
}
