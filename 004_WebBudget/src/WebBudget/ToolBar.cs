using Allabex.Core.DomainObjects.Adapters;
using Infragistics.WebUI.UltraWebToolbar;

namespace WebBudget
{
    /// <summary>
    /// Панель инструментов страницы (UltraWebToolbar) по панели объекта.
    /// </summary>
    public class ToolBar
    {
        public enum MODE
        {
            /// <summary>Форма документа (верхняя панель)</summary>
            EDIT
        }

        /// <summary>
        /// Кнопки и разделители панели объекта objCode; ключ кнопки - id пункта панели
        /// </summary>
        public static void SetToolBar(UltraWebToolbar uwt, string objCode, MODE mode)
        {
            ExtToolBar extToolBar = new ExtToolBar(objCode, BaseToolbarAdapter.Visible.OnlyTop);
            foreach (ExtToolBar.ExtItemTB item in extToolBar.extItemsTB)
            {
                if (Utils.IsStringsEqual(item.xtype, "tbseparator"))
                    uwt.Items.AddSeparator();
                else
                    uwt.Items.Add(new TBarButton(item.text) { Key = item.id });
            }
        }
    }
}
