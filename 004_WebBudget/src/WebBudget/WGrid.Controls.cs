/*
 * Binds the DataTable in Source to an UltraWebGrid that Draw creates if none is set, then shows
 * only the columns whose key equals the FieldData of a GridColumns entry, with that entry's Title
 * as the header. Bind runs after Draw and on every Source set, so data set before drawing is bound
 * once the grid exists.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;

namespace WebBudget
{
    /// <summary>
    /// Таблица формы (CLASS_NAME = grid_class): колонки - элементы с тем же FIELD_ALIAS.
    /// </summary>
    public partial class WGrid
    {
        private DataTable m_source;

        public WGrid(DataRow dataRow) : base(dataRow)
        {
            ControlNameFieldData = ObjCode;
        }

        /// <summary>Колонки таблицы (WGridColumn)</summary>
        public ArrayList GridColumns { get; set; }

        /// <summary>Данные таблицы; заданные после отрисовки сразу связываются с гридом</summary>
        public DataTable Source
        {
            get { return m_source; }
            set
            {
                m_source = value;
                Bind();
            }
        }

        public override void Draw(Control container)
        {
            if (ThisControl == null)
                ThisControl = new UltraWebGrid();
            base.Draw(container);
            Bind();
        }

        private void Bind()
        {
            UltraWebGrid grid = ThisControl as UltraWebGrid;
            // Before Draw there is no grid, and without data there is nothing to bind, so either
            // case returns without touching the grid.
            if (grid == null || m_source == null)
                return;
            grid.DataSource = m_source;
            grid.DataBind();
            if (GridColumns == null || GridColumns.Count == 0)
                return;
            foreach (UltraGridColumn column in grid.Columns)
            {
                // Each column starts hidden and is shown only if some GridColumns entry matches
                // its key; when several match, the last one's Title wins. Entries that are not
                // ControlTemplate make the cast throw.
                column.Hidden = true;
                foreach (ControlTemplate ct in GridColumns)
                    if (Utils.IsStringsEqual(ct.FieldData, column.Key))
                    {
                        column.Hidden = false;
                        column.HeaderText = ct.Title;
                    }
            }
        }
    }
}
