/*
 * Gives a grid its column settings as XML. If settings are saved under the model's SettsID they
 * are returned as is. Otherwise a "id:width;" string is built from the column model in order and
 * converted with GridSettings.XMLSettings.
 */
#region USING DIRECTIVES
using System.Linq;
using ExtJSPattern;
using Allabex.Core.DomainObjects;

#endregion

namespace WebBudget
{
    public partial class WGrid : ControlTemplate
    {
        /// <summary>
        /// Возвращает текущие настройки грида
        /// </summary>
        public static string GetGridSetting(ExtGridModel gridModel, TableSchema tSchema)
        {
            string  strSettings = ExtGridModel.GetColumnsSettings(gridModel.SettsID);
            // Saved settings take priority and are returned without change.
            if (!Utils.IsStringEmpty(strSettings)) return strSettings;

            // Concatenating 0 keeps Max from failing on an empty column model.
            int max_order = gridModel.ExtColumnModel.Select(extColumn => extColumn.order).Concat(new[] { 0 }).Max();
            strSettings = string.Empty;
            // Columns are appended by order from 0 upward, so negative orders are left out.
            // Columns b (order 0) and a (order 1) give "b:w;a:w;", which becomes o=1 for b and o=2
            // for a.
            for (int i = 0; i <= max_order; i++)
            strSettings =
                (
                    from extColumn in gridModel.ExtColumnModel
                    where extColumn.order == i
                    select extColumn).Aggregate(strSettings,
                                              (current, extColumn) =>
                                              current +
                                              string.Format("{0}:{1};", extColumn.id,
                                                            ExtColumnModel.ColumnWidth(extColumn.id, tSchema)));

            // With no columns the string stays empty and XMLSettings returns "ERROR".
            return GridSettings.XMLSettings(strSettings);
        }
    }
}
