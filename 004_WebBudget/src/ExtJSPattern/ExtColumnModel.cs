/*
 * Builds the column list for an Ext JS grid from a DataTable, then applies saved per-user grid
 * settings to it. The constructor creates one ExtColumn per table column, with lowercase names and
 * default properties. SetColumnsSettings parses a settings string into GridSettings and uses it to
 * reorder, resize and show or hide columns. When no column order is saved, widths come from the
 * table schema instead. Lookups always match the lowercased dataIndex, and MoveExtColumn reorders
 * the shared itemsColumnModel list in place, so every method acts on and depends on the list's
 * current order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Allabex.Core.DomainObjects;

namespace ExtJSPattern
{
    [Serializable]
    public class ExtColumnModel
    {
        #region Variable

        /// <summary>
        /// Columns in display order; every lookup and move below matches on the lowercased
        /// dataIndex.
        /// </summary>
        public List<ExtColumn> itemsColumnModel;
        /// <param name="dataTable"> для формирования колонок грида </param>
        public ExtColumnModel(DataTable dataTable)
        {
            // A null table is rejected with a generic exception instead of producing an empty
            // model.
            if(dataTable == null)
            {
                throw (new Exception("Не определена таблица"));
            }
            itemsColumnModel = new List<ExtColumn>();

            foreach(DataColumn column in dataTable.Columns)
            {
                // Lowercasing here lets ByName and MoveExtColumn match names regardless of case,
                // since they also lowercase the name they are given.
                string columnName = column.ColumnName.ToLower();
                // The same lowercase name is used as data index, header and id. type holds the
                // lowercased .NET type name, for example system.string. width starts at 100 until
                // settings or the schema change it.
                itemsColumnModel.Add(new ExtColumn
                {
                    dataIndex = columnName,
                    header = columnName,
                    id = columnName,
                    width = 100,
                    hidden = false,
                    hideable = true,
                    editable = false,
                    sortable = false,
                    locked = false,
                    menuDisabled = true,
                    type = column.DataType.ToString().ToLower(),
                    align = "left"
                });
            }
        }
        #endregion
        #region Externalmethod
        public WebBudget.GridSettings SetColumnsSettings(string stringSettings)
        {
            // With no schema, AdjustOnEmptyGridSettings returns early, so columns keep their
            // current widths when no order is saved.
            return SetColumnsSettings(stringSettings, null);
        }
        public WebBudget.GridSettings SetColumnsSettings(string stringSettings, TableSchema tSchema)
        {
            return SetColumnsSettings(stringSettings, WebBudget.GridSettings.MODE.XML, tSchema);
        }
        public WebBudget.GridSettings SetColumnsSettings(string stringSettings, WebBudget.GridSettings.MODE mode, TableSchema tSchema)
        {
            // The settings object is built from the raw string in the given mode and returned to
            // the caller after it has been applied.
            WebBudget.GridSettings gridSettings = new WebBudget.GridSettings(stringSettings, mode);
            SetColumnsSettings(gridSettings, tSchema);
            return gridSettings;
        }
        #endregion
        #region Internalmethod
        private  void SetColumnsSettings(WebBudget.GridSettings gridSettings, TableSchema tSchema)
        {
            try
            {
                //сначала выбираем все что относится к типу графических колонок
                foreach (var column in itemsColumnModel)
                {
                    // Checkbox and image renderers get a fixed width of 30 before any saved
                    // settings are read.
                    column.width = (string)column.crenderer == "extColumn_checkbox" ? 30 : column.width;
                    column.width = (string)column.crenderer == "extColumn_checkboximage" ? 30 : column.width;
                    column.width = (string)column.crenderer == "extColumn_image" ? 30 : column.width;
                }

                // With no saved order, the only move is the checked column to the front, and
                // widths may come from the schema.
                if ( gridSettings == null || gridSettings.ColumnNamesOrder == null || gridSettings.ColumnNamesOrder.Count == 0)
                {
                    /* Неустойчивость расчета смещения колонок при использовании ColumnNamesOrder */
                    this.MoveExtColumn("checked", 0);
                    AdjustOnEmptyGridSettings(gridSettings, tSchema);
                    return;
                }
                #region Перемещение графических колонок
                //Фиксированный порядок первых колонок
                int inColumnLocked = 0;
                // allHidden stays true only while every column found from the saved order ends up
                // hidden.
                bool allHidden = true;
                // Collects the saved columns that were visible before saved visibility is applied,
                // so they can be shown again if every column would end up hidden.
                List<string> allVisibleColumns = new List<string>();
                for (int i = 0; i < gridSettings.ColumnNamesOrder.Count; i++)
                {
                    string colName = gridSettings.ColumnNamesOrder[i].ToString().ToLower();
                    int prevWidth = gridSettings.columnWidth(colName);

                    // Each column found goes into the next front slot, so saved columns lead in
                    // saved order. Unknown names use no slot, and columns absent from the settings
                    // stay behind the saved ones. Example: order c,x,a moves c to 0 and a to 1.
                    ExtColumn col = this.MoveExtColumn(colName, inColumnLocked);
                    if (col != null)
                    {
                        if (!col.hidden) allVisibleColumns.Add(colName);
                        // The saved width replaces the current one, then renderer columns are
                        // forced back to 30.
                        col.width                       = prevWidth;
                        col.width = (string)col.crenderer == "extColumn_checkbox" ? 30 : col.width;
                        col.width = (string)col.crenderer == "extColumn_checkboximage" ? 30 : col.width;
                        col.width = (string)col.crenderer == "extColumn_image" ? 30 : col.width;
 
                        // Columns made non-hideable by SetHiddenColumns(string) keep their hidden
                        // state whatever the saved visibility says.
                        if (col.hideable)//Панэль навигации для шаблона САР ID=1973491
                        {
                            col.hidden = !gridSettings.columnVisible(colName);
                        }

                        inColumnLocked++;
                        allHidden =allHidden && col.hidden;
                    }
                }
                // If the saved settings hide every listed column, the ones visible beforehand are
                // shown again.
                if (allHidden){                    
                    foreach (var visCol in allVisibleColumns)
                    {
                        ByName(visCol).hidden = false;
                    }
                }
                // Moved last so that checked sits at index 0, ahead of every column placed from
                // the saved order.
                this.MoveExtColumn("checked", 0);
                #endregion
            }
            catch (Exception exc)
            {
                // The error is logged and then rethrown, so callers still see the failure.
                WebBudget.Logger.Error(string.Format("Ошибка установок настроек колонок [{0}]", exc.Message));
                throw;
            }
        }

        private void AdjustOnEmptyGridSettings(WebBudget.GridSettings gridSettings, TableSchema tSchema)
        {
            if( tSchema == null ) return;
            if( gridSettings == null ) return;
            // Widths come from the schema only when a schema exists and no column order was saved.
            if( gridSettings.ColumnNamesOrder != null && gridSettings.ColumnNamesOrder.Count != 0 ) return;

            //открытие настроек браузера при закрытом сеансе #1985346
            foreach (var extColumn in this.itemsColumnModel)//#12.1.0.1597 InvalidOperationException
            {
                // Checkbox and image columns keep their fixed width; every other column gets a
                // width from the schema entry matching its id.
                if ((string)extColumn.crenderer != "extColumn_checkbox" && (string)extColumn.crenderer != "extColumn_checkboximage" && (string)extColumn.crenderer != "extColumn_image")
                {
                    extColumn.width = ColumnWidth((string)extColumn.id, tSchema);
                }
            }
        }

        static public int ColumnWidth( string columnName, TableSchema tSchema )
        {
            // A column with no name, no schema or no schema entry gets the default width of 100.
            if( WebBudget.Utils.IsStringEmpty(columnName) ) return 100;
            if( tSchema == null ) return 100;
            if( tSchema[columnName] == null) return 100;

            ColumnSchema cSchema = tSchema[columnName];
            if( cSchema.DataTypeName == "varchar" || cSchema.DataType == typeof(string))
            {
                // String columns get four units per character, clamped to 100..300. Size 20 gives
                // 80 and returns 100; size 50 returns 200; size 100 gives 400 and returns 300.
                int width = cSchema.ColumnSize*4;
                if( width <= 300)
                {
                    return width < 100 ? 100 : width;
                }
                return 300;
            }

            // Non-string columns always get 80.
            return 80;
        }

    public ExtColumn MoveExtColumn(string columnName, int idx)
    {
        // Returns null and leaves the list unchanged when no column matches.
        ExtColumn column = itemsColumnModel.Find(p => p.dataIndex == columnName.ToLower());
        if(column == null)
        {
            return null;
        }
        // The column is removed before the insert, so idx counts positions in the list without it
        // and may be at most the original count minus one.
        itemsColumnModel.RemoveAt(itemsColumnModel.IndexOf(column));
        itemsColumnModel.Insert(idx, column);
        return column;
    }

    public void SetHiddenColumns(string columnsNames)
    {
        // Names are lowercased, stripped of spaces and split on commas; empty pieces from stray
        // commas are skipped.
        string[] columns = columnsNames.ToLower().Replace(" ","").Split(',');
        foreach(string col in columns)
        {
            if(!WebBudget.Utils.IsStringEmpty(col))
            {
                ExtColumn column = ByName(col);
                if(column != null)
                {
                    column.hidden = true;
                    // Clearing hideable stops SetColumnsSettings from showing these columns again
                    // from saved visibility.
                    column.hideable = false;
                }
            }
        }
    }

    public void SetHiddenColumns( StringDictionary columnsNames )
    {
        if( columnsNames == null ) return;

        // Only the dictionary values are used as column names. Unlike the string overload,
        // hideable stays set, so saved visibility can show these columns again later.
        foreach(string name in columnsNames.Values)
        {
            if(!WebBudget.Utils.IsStringEmpty(name))
            {
                ExtColumn column = ByName(name);
                if(column != null)
                {
                    column.hidden = true;
                }
            }
        }
    }

    public ExtColumn ByName(string columnName)
    {
        // An empty name returns null without searching.
        if(!WebBudget.Utils.IsStringEmpty(columnName))
        {
            return itemsColumnModel.Find(p => p.dataIndex == columnName.ToLower());
        }
        return null;
    }
        #endregion
    }
}
