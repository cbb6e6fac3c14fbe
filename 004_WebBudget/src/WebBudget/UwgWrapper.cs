using System;
using System.Collections;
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
        /// Применяет к колонкам таблицы видимость, заданные ширину и заголовки и порядок из настроек
        /// (имена колонок сравниваются в нижнем регистре; заголовок без своего в настройках и
        /// ширина без заданной остаются прежними). Возвращает заголовок страницы: заголовок таблицы
        /// из настроек, а без него - "Страница" и номер страницы.
        /// </summary>
        public static string SetGridSettings(UltraWebGrid grid, string settings, GridSettings.MODE mode, int page)
        {
            GridSettings gs = new GridSettings(settings, mode);
            foreach (UltraGridColumn col in grid.Columns)
            {
                string name = col.Key.ToLower();
                col.Hidden = !gs.columnVisible(name);
                if (gs.columnHasWidth(name))
                    col.Width = Unit.Pixel(gs.columnWidth(name));
                if (!Utils.IsStringEmpty(gs.columnTitle(name)) && !Utils.IsStringsEqual(gs.columnTitle(name), name))
                    col.HeaderText = gs.columnTitle(name);
            }
            for (int i = 0; i < gs.ColumnNamesOrder.Count; i++)
                foreach (UltraGridColumn col in grid.Columns)
                    if (Utils.IsStringsEqual(col.Key.ToLower(), gs.ColumnNamesOrder[i]))
                    {
                        col.Move(i);
                        break;
                    }
            return Utils.IsStringEmpty(gs.gridTitle) ? "Страница" + page : gs.gridTitle;
        }

        /// <summary>
        /// Применяет к колонкам таблицы настройки, если они есть (без настроек таблица остаётся как есть).
        /// </summary>
        public static void SetGridSettings(UltraWebGrid grid, string settings, GridSettings.MODE mode)
        {
            if (!Utils.IsStringEmpty(settings))
                SetGridSettings(grid, settings, mode, 1);
        }

        /// <summary>
        /// Применяет к таблице настройки пользователя из свойства propertyName объекта objectCode
        /// (без сохранённых настроек таблица остаётся как есть).
        /// </summary>
        public static void SetGridSettings(UltraWebGrid grid, string objectCode, string propertyName)
        {
            SetGridSettings(grid, SqlCommon.GetUserObjectPropertyValue(objectCode, propertyName), GridSettings.MODE.XML);
        }

        /// <summary>
        /// Сохраняет ширину и видимость колонок таблицы в свойстве propertyName объекта objectCode
        /// (настройки пользователя); таблица без колонок ничего не сохраняет.
        /// </summary>
        public static void SaveGridSettings(UltraWebGrid grid, UserID user, string objectCode, string propertyName)
        {
            if (grid.Columns.Count == 0) return;
            ArrayList names = new ArrayList(), widths = new ArrayList(), visibles = new ArrayList();
            foreach (UltraGridColumn col in grid.Columns)
            {
                names.Add(col.Key.ToLower());
                widths.Add((int)col.Width.Value);
                visibles.Add(col.Hidden ? "0" : "1");
            }
            string val = GridSettings.XMLSettings(names, widths, visibles, "");
            if (Utils.IsStringsEqual(val, "ERROR"))
                throw new Exception("Ошибка формирования XML-строки настройки таблицы");
            SqlCommon.SetObjectPropertyValue(objectCode, propertyName, val);
            Logger.Info(string.Format("Настройки таблицы [{0}] пользователя [{1}] сохранены [{2}]", objectCode, user.Name, val));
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
