using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;

namespace WebBudget
{
    /// <summary>
    /// Настройка колонок таблицы UltraWebGrid по строке настроек (<see cref="GridSettings"/>).
    /// </summary>
    public class UwgWrapper
    {
        /// <summary>
        /// Применяет к колонкам таблицы видимость, ширину и заголовки из настроек (имена колонок
        /// сравниваются в нижнем регистре). Возвращает заголовок страницы: заголовок таблицы из
        /// настроек, а без него - "Страница" и номер страницы.
        /// </summary>
        public static string SetGridSettings(UltraWebGrid grid, string settings, GridSettings.MODE mode, int page)
        {
            GridSettings gs = new GridSettings(settings, mode);
            foreach (UltraGridColumn col in grid.Columns)
            {
                string name = col.Key.ToLower();
                col.Hidden = !gs.columnVisible(name);
                col.Width = Unit.Pixel(gs.columnWidth(name));
                if (!Utils.IsStringEmpty(gs.columnTitle(name)))
                    col.HeaderText = gs.columnTitle(name);
            }
            return Utils.IsStringEmpty(gs.gridTitle) ? "Страница" + page : gs.gridTitle;
        }

        /// <summary>
        /// Скрывает колонки с данными именами (без учёта регистра).
        /// </summary>
        public static void HideGridColumns(UltraWebGrid grid, params string[] columnNames)
        {
            foreach (UltraGridColumn col in grid.Columns)
                foreach (string name in columnNames)
                    if (Utils.IsStringsEqual(col.Key.ToLower(), name.ToLower()))
                        col.Hidden = true;
        }
    }
}
