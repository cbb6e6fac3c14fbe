// Stand-in for Infragistics.WebUI.UltraWebGrid (no registry serves it): the part of UltraWebGrid
// that the first-commit file 003_InfragisticsWebUIUltraWebGrid/src/UltraWebGrid.cs does not hold.
// The grid binds DataTable/DataView/DataSet/IEnumerable sources, raises InitializeDataSource,
// InitializeLayout and InitializeRow, renders a plain <table> of its visible columns and of the
// rows that pass its filters, keeps its columns and rows in view state, and restores the filters
// posted with the form (field named as the grid's UniqueID; child bands "<UniqueID>_flt<band>",
// expanded row path "<UniqueID>_exp") through RehydrateCurrentFilters.
namespace Infragistics.WebUI.UltraWebGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Imitates the data-bound web grid, with one band of columns tied to a tree of rows and to
    /// cells stored by column index, so column order, header order and cell order are kept in step
    /// whenever columns are added, removed or moved. Binding reads property descriptors from the
    /// source to match or create columns, then builds one row per item. Rendering skips rows that
    /// fail the filters of their band or their rows collection, and writes band 0's filters into a
    /// hidden field. The next postback reads that field back and applies the filters again once
    /// columns exist. Column definitions and plain cell values survive round trips through view
    /// state.
    /// </summary>
    public delegate void InitializeDataSourceEventHandler(object sender, UltraGridEventArgs e);
    public delegate void InitializeLayoutEventHandler(object sender, LayoutEventArgs e);
    public delegate void InitializeRowEventHandler(object sender, RowEventArgs e);

    public class UltraGridEventArgs : EventArgs { }

    public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);

    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(UltraGridColumn column) { Column = column; }
        public UltraGridColumn Column { get; }
    }

    public class LayoutEventArgs : EventArgs
    {
        public LayoutEventArgs(UltraGridLayout layout) { Layout = layout; }
        public UltraGridLayout Layout { get; }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; }
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public partial class UltraWebGrid
    {
        private int[] rowToExpand = new int[0];
        private readonly Dictionary<int, string> postedFilters = new Dictionary<int, string>();
        private bool bound;

        public UltraWebGrid(string id) : this() { ID = id; }

        public UltraWebGrid()
        {
            DisplayLayout = new UltraGridLayout(this);
            Rows = new RowsCollection(this, null);
        }

        public event InitializeDataSourceEventHandler InitializeDataSource;
        public event InitializeLayoutEventHandler InitializeLayout;
        public event InitializeRowEventHandler InitializeRow;

        // Raised from a postback whose argument is "ColumnMove:<column key>:<new index>".
        public event ColumnEventHandler ColumnMove;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public UltraGridLayout DisplayLayout { get; }
        public BandsCollection Bands => DisplayLayout.Bands;
        public ColumnsCollection Columns => Bands[0].Columns;
        public RowsCollection Rows { get; }
        public BrowserLevel Browser { get; set; }

        public void ResetBands()
        {
            Bands.Reset();
        }

        public void ResetColumns() => Columns.Clear();
        public void ResetRows() => Rows.Clear();

        public void Clear()
        {
            ResetBands();
            ResetRows();
        }

        // A preset holds styling only, which the plain rendering does not use.
        public void LoadPreset(string fileName, bool loadAll) { }

        private static bool IsNullOrEmpty(string s) => string.IsNullOrEmpty(s);

        // Finds a column of any band by its key.
        private UltraGridColumn ResolveColumnLevel(string key)
        {
            foreach (UltraGridBand band in Bands)
            {
                UltraGridColumn column = band.Columns.FromKey(key);
                if (column != null)
                    return column;
            }
            return null;
        }

        // Raises InitializeDataSource, makes the columns from the source, raises InitializeLayout,
        // makes the rows (InitializeRow for each) and applies the filters posted with the form.
        public override void DataBind()
        {
            InitializeDataSource?.Invoke(this, new UltraGridEventArgs());
            base.OnDataBinding(EventArgs.Empty);
            Rows.Clear();
            UltraGridBand band = Bands[0];
            object source = DataSource;
            if (source is DataSet ds)
                source = !string.IsNullOrEmpty(DataMember) && ds.Tables.Contains(DataMember) ? ds.Tables[DataMember]
                    : ds.Tables.Count > 0 ? ds.Tables[0] : null;
            if (source is IListSource ls)
                source = ls.GetList();
            var items = new List<object>();
            if (source is IEnumerable en)
                foreach (object o in en)
                    items.Add(o);
            PropertyDescriptorCollection props = null;
            if (source is ITypedList tl)
                props = tl.GetItemProperties(null);
            else if (items.Count > 0 && !(items[0] is string) && !items[0].GetType().IsPrimitive)
                props = TypeDescriptor.GetProperties(items[0]);

            var map = new Dictionary<UltraGridColumn, PropertyDescriptor>();
            if (props != null)
            {
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (PropertyDescriptor pd in props)
                {
                    names.Add(pd.Name);
                    UltraGridColumn column = band.Columns.FromKey(pd.Name) ?? band.Columns.FromBaseName(pd.Name);
                    if (column == null)
                    {
                        column = new UltraGridColumn(pd.Name, pd.Name) { AutoGenerated = true };
                        band.Columns.Add(column);
                    }
                    Type t = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
                    if (string.IsNullOrEmpty(column.DataType))
                        column.DataType = t.FullName;
                    map[column] = pd;
                }
                for (int i = band.Columns.Count - 1; i >= 0; i--)
                    if (band.Columns[i].AutoGenerated && !names.Contains(band.Columns[i].Key))
                        band.Columns.RemoveAt(i);
            }
            else if (items.Count > 0 && band.Columns.Count == 0)
                band.Columns.Add(new UltraGridColumn("Item", "Item") { AutoGenerated = true });

            InitializeLayout?.Invoke(this, new LayoutEventArgs(DisplayLayout));

            foreach (object item in items)
            {
                var row = new UltraGridRow();
                Rows.Add(row);
                foreach (UltraGridColumn column in band.Columns)
                {
                    object value = null;
                    if (map.TryGetValue(column, out PropertyDescriptor pd))
                        value = pd.GetValue(item);
                    else if (props == null && column.Index == 0)
                        value = item;
                    row.Cells[column.Index].Value = value is DBNull ? null : value;
                }
                row.DataKey = item;
                InitializeRow?.Invoke(this, new RowEventArgs(row));
            }
            bound = true;
            ApplyPostedFilters();
        }

        private void ApplyPostedFilters()
        {
            // Without columns yet the filters wait for the columns that DataBind makes.
            if (Bands[0].Columns.Count == 0)
                return;
            foreach (UltraGridBand band in Bands)
                band.ColumnFilters.Clear();
            Rows.ColumnFilters.Clear();
            foreach (KeyValuePair<int, string> posted in postedFilters)
                if (posted.Key < Bands.Count)
                    RehydrateCurrentFilters(posted.Value, Bands[posted.Key]);
        }

        protected override void CreateControlHierarchy(bool useDataSource) { }
        protected override void PrepareControlHierarchy() { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // A grid that is handed its data only through InitializeDataSource asks for it here.
            if (!bound && Rows.Count == 0 && InitializeDataSource != null)
                DataBind();
        }

        // The posted filters for band 0 come in the field named as the grid's UniqueID.
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return LoadPostData(postDataKey, postCollection);
        }

        protected virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            postedFilters.Clear();
            postedFilters[0] = postCollection[UniqueID];
            for (int i = 1; i < Bands.Count; i++)
                if (postCollection[UniqueID + "_flt" + i] != null)
                    postedFilters[i] = postCollection[UniqueID + "_flt" + i];
            string expand = postCollection[UniqueID + "_exp"];
            var path = new List<int>();
            if (!string.IsNullOrEmpty(expand))
                foreach (string part in expand.Split(','))
                    if (int.TryParse(part, out int n))
                        path.Add(n);
            rowToExpand = path.ToArray();
            ApplyPostedFilters();
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            string[] parts = (eventArgument ?? string.Empty).Split(':');
            if (parts.Length == 3 && parts[0] == "ColumnMove" && Columns.FromKey(parts[1]) is UltraGridColumn column
                && int.TryParse(parts[2], out int index))
            {
                column.Move(index);
                ColumnMove?.Invoke(this, new ColumnEventArgs(column));
            }
        }
        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument) { }
        string ICallbackEventHandler.GetCallbackResult() => string.Empty;

        protected override object SaveViewState()
        {
            var columns = new ArrayList();
            foreach (UltraGridColumn c in Columns)
                columns.Add(new object[] { c.Key, c.BaseColumnName, c.HeaderText, c.DataType, c.Hidden, c.AutoGenerated, c.Format });
            var rows = new ArrayList();
            foreach (UltraGridRow r in Rows)
            {
                var values = new object[r.Cells.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    // View state keeps plain values; anything else is kept as its text.
                    object v = r.Cells[i].Value;
                    values[i] = v == null || v is IConvertible || v is Guid ? v : Convert.ToString(v, CultureInfo.CurrentCulture);
                }
                rows.Add(values);
            }
            return new object[] { base.SaveViewState(), columns, rows };
        }

        internal object SaveRows() => SaveViewState();
        internal void LoadRows(object state) => LoadViewState(state);

        protected override void LoadViewState(object savedState)
        {
            var state = savedState as object[];
            if (state == null || state.Length != 3)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(state[0]);
            Columns.Clear();
            foreach (object[] c in (ArrayList)state[1])
                Columns.Add(new UltraGridColumn((string)c[0], (string)c[2])
                { BaseColumnName = (string)c[1], DataType = (string)c[3], Hidden = (bool)c[4], AutoGenerated = (bool)c[5], Format = (string)c[6] });
            Rows.Clear();
            foreach (object[] values in (ArrayList)state[2])
            {
                var row = new UltraGridRow();
                Rows.Add(row);
                for (int i = 0; i < values.Length && i < row.Cells.Count; i++)
                    row.Cells[i].Value = values[i];
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Visible)
                return;
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            RenderHeaders(writer);
            int shown = 0;
            foreach (UltraGridRow row in Rows)
            {
                if (row.Hidden || !row.PassesFilters(Bands[0]))
                    continue;
                shown++;
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                // Rows added by hand to a grid without columns show the cells their caller filled.
                if (Columns.Count == 0)
                    foreach (UltraGridCell cell in row.Cells) { writer.RenderBeginTag(HtmlTextWriterTag.Td); writer.Write(Convert.ToString(cell.Value, CultureInfo.CurrentCulture)); writer.RenderEndTag(); }
                foreach (UltraGridColumn c in Columns)
                    if (!c.Hidden)
                    {
                        UltraGridCell cell = row.Cells[c.Index];
                        var style = new UltraGridStyle();
                        style.CopyFrom(cell.Style);
                        style.MergeWith(c.CellStyle);
                        if (!style.IsEmpty)
                            style.AddAttributesToRender(writer);
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (!string.IsNullOrEmpty(cell.TargetURL))
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Href, cell.TargetURL);
                            writer.RenderBeginTag(HtmlTextWriterTag.A);
                        }
                        // Cell text is markup: callers put <img> and <b> into it.
                        writer.Write(cell.Text);
                        if (!string.IsNullOrEmpty(cell.TargetURL))
                            writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                writer.RenderEndTag();
            }
            if (shown == 0 && !string.IsNullOrEmpty(DisplayLayout.NoDataMessage))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(HttpUtility.HtmlEncode(DisplayLayout.NoDataMessage));
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Bands[0].CurrentFilters());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public partial class UltraWebGrid
    {
        // One header row, or as many as the header layout's origins and spans ask for.
        private void RenderHeaders(HtmlTextWriter writer)
        {
            var headers = new List<ColumnHeader>();
            foreach (ColumnHeader h in Bands[0].HeaderLayout)
                if (h.Column == null || !h.Column.Hidden)
                    headers.Add(h);
            int rowCount = 1;
            foreach (ColumnHeader h in headers)
                rowCount = Math.Max(rowCount, h.RowLayoutColumnInfo.OriginY + h.RowLayoutColumnInfo.SpanY);
            for (int y = 0; y < rowCount; y++)
            {
                var line = headers.FindAll(h => rowCount == 1 || h.RowLayoutColumnInfo.OriginY == y);
                if (rowCount > 1)
                    line.Sort((a, b) => a.RowLayoutColumnInfo.OriginX != b.RowLayoutColumnInfo.OriginX
                        ? a.RowLayoutColumnInfo.OriginX.CompareTo(b.RowLayoutColumnInfo.OriginX)
                        : headers.IndexOf(a).CompareTo(headers.IndexOf(b)));
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (ColumnHeader h in line)
                {
                    if (rowCount > 1 && h.RowLayoutColumnInfo.SpanX > 1)
                        writer.AddAttribute(HtmlTextWriterAttribute.Colspan, h.RowLayoutColumnInfo.SpanX.ToString(CultureInfo.InvariantCulture));
                    if (rowCount > 1 && h.RowLayoutColumnInfo.SpanY > 1)
                        writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, h.RowLayoutColumnInfo.SpanY.ToString(CultureInfo.InvariantCulture));
                    if (h.Column != null && !h.Column.Width.IsEmpty)
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Width, h.Column.Width.ToString(CultureInfo.InvariantCulture));
                    if (!h.Style.IsEmpty)
                        h.Style.AddAttributesToRender(writer);
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.Write(HttpUtility.HtmlEncode(h.Caption));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }
    }

    public class UltraGridLayout
    {
        internal UltraGridLayout(UltraWebGrid grid)
        {
            Grid = grid;
            Bands = new BandsCollection(grid);
        }

        internal UltraWebGrid Grid { get; }
        public BandsCollection Bands { get; }
        public string NoDataMessage { get; set; }
        public AllowAddNew AllowAddNewDefault { get; set; }
        public AllowSizing AllowColSizingDefault { get; set; }
        public AllowColumnMoving AllowColumnMovingDefault { get; set; }
        public AllowDelete AllowDeleteDefault { get; set; }
        public AllowSorting AllowSortingDefault { get; set; }
        public AllowUpdate AllowUpdateDefault { get; set; }
        public CellClickAction CellClickActionDefault { get; set; }
        public HeaderClickAction HeaderClickActionDefault { get; set; }
        public SelectType SelectTypeColDefault { get; set; }
        public SelectType SelectTypeRowDefault { get; set; }
        public RowSelectors RowSelectorsDefault { get; set; }
        public TableLayout TableLayout { get; set; }
        public LoadOnDemand LoadOnDemand { get; set; }
        public ScrollBar ScrollBar { get; set; }
        public ScrollBarView ScrollBarView { get; set; }
        public StationaryMargins StationaryMargins { get; set; }
        public Unit ColWidthDefault { get; set; }
        public Unit RowHeightDefault { get; set; }
        public int RowsRange { get; set; }
        public string JavaScriptFileName { get; set; }
        public string JavaScriptFileNameCommon { get; set; }
        public PagerSettings Pager { get; } = new PagerSettings();
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();
        public ImageSettings Images { get; } = new ImageSettings();
        public ImageSettings ImageUrls { get; } = new ImageSettings();
        public GroupByBox GroupByBox { get; } = new GroupByBox();
        public UltraGridStyle FrameStyle { get; } = new UltraGridStyle();
        public UltraGridStyle HeaderStyleDefault { get; } = new UltraGridStyle();
        public UltraGridStyle RowStyleDefault { get; } = new UltraGridStyle();
        public UltraGridStyle RowAlternateStyleDefault { get; } = new UltraGridStyle();
        public UltraGridStyle SelectedRowStyleDefault { get; } = new UltraGridStyle();
        public UltraGridStyle RowSelectorStyleDefault { get; } = new UltraGridStyle();
    }

    public class BandsCollection : ICollection
    {
        private readonly List<UltraGridBand> list = new List<UltraGridBand>();

        internal BandsCollection(UltraWebGrid grid)
        {
            Grid = grid;
            list.Add(new UltraGridBand { Grid = grid, Index = 0 });
        }

        internal UltraWebGrid Grid { get; }
        public int Count => list.Count;
        public UltraGridBand this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        object ICollection.SyncRoot => list;
        bool ICollection.IsSynchronized => false;

        // A band declared in the markup takes the place of the empty first band.
        public void Add(UltraGridBand band)
        {
            if (list.Count == 1 && list[0].Columns.Count == 0)
                list.Clear();
            band.Grid = Grid;
            band.Index = list.Count;
            list.Add(band);
        }

        internal void Reset()
        {
            list.RemoveRange(1, list.Count - 1);
            list[0].Columns.Clear();
            list[0].HeaderLayout.Clear();
        }
    }

    public class HeadersCollection : IEnumerable
    {
        private readonly List<ColumnHeader> list = new List<ColumnHeader>();

        public int Count => list.Count;
        public ColumnHeader this[int index] => list[index];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
        public void Add(ColumnHeader header) => list.Add(header);
        internal void Remove(ColumnHeader header) => list.Remove(header);
        internal void Insert(int index, ColumnHeader header) => list.Insert(Math.Min(index, list.Count), header);
        internal void Clear() => list.Clear();
    }

    public enum RowFilterMode { Default, AllRowsInBand, SiblingRowsOnly }

    public class UltraGridBand
    {
        public UltraGridBand()
        {
            Columns = new ColumnsCollection(this);
            ColumnFilters = new ColumnFiltersCollection();
        }

        internal UltraWebGrid Grid { get; set; }
        public int Index { get; internal set; }
        public ColumnsCollection Columns { get; }
        public ColumnFiltersCollection ColumnFilters { get; }
        public HeadersCollection HeaderLayout { get; } = new HeadersCollection();
        public RowFilterMode RowFilterMode { get; set; }
        public RowFilterMode RowFilterModeResolved => RowFilterMode == RowFilterMode.Default ? RowFilterMode.AllRowsInBand : RowFilterMode;

        // The band's filters in the form that RehydrateCurrentFilters reads.
        internal string CurrentFilters()
        {
            var sb = new StringBuilder();
            var sets = new List<ColumnFiltersCollection> { ColumnFilters };
            if (Index == 0 && Grid != null)
                sets.Add(Grid.Rows.ColumnFilters);
            foreach (ColumnFiltersCollection set in sets)
                foreach (ColumnFilter f in set)
                    foreach (FilterCondition fc in f.FilterConditions)
                        sb.Append(f.Column.Key).Append('\u0005').Append((int)fc.ComparisonOperator).Append('\u0005')
                          .Append(Convert.ToString(fc.CompareValue, CultureInfo.InvariantCulture)).Append('\u0003');
            return sb.ToString();
        }
    }

    public class ColumnsCollection : ICollection
    {
        private readonly List<UltraGridColumn> list = new List<UltraGridColumn>();

        internal ColumnsCollection(UltraGridBand band) { Band = band; }

        public UltraGridBand Band { get; }
        public int Count => list.Count;
        public UltraGridColumn this[int index] => list[index];

        public int IndexOf(string key)
        {
            UltraGridColumn c = FromKey(key);
            return c == null ? -1 : c.Index;
        }

        public int Add(string key) => Add(key, key);
        public int Add(string key, string headerText) => Add(new UltraGridColumn(key, headerText));

        internal void Move(UltraGridColumn column, int index)
        {
            int from = column.Index;
            list.Remove(column);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), column);
            Reindex();
            // The header and the cells of the band's rows move with their column.
            Band.HeaderLayout.Remove(column.Header);
            Band.HeaderLayout.Insert(column.Index, column.Header);
            if (Band.Grid != null)
                MoveCells(Band.Grid.Rows, from, column.Index);
        }

        private void MoveCells(RowsCollection rows, int from, int to)
        {
            foreach (UltraGridRow row in rows)
            {
                if (row.Band == Band)
                    row.Cells.Move(from, to);
                MoveCells(row.Rows, from, to);
            }
        }
        public UltraGridColumn this[string key] => FromKey(key);
        // Over a copy: a column may be moved while the columns are walked (col.Move in a foreach).
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        object ICollection.SyncRoot => list;
        bool ICollection.IsSynchronized => false;

        public UltraGridColumn FromKey(string key)
        {
            foreach (UltraGridColumn c in list)
                if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase))
                    return c;
            return null;
        }

        internal UltraGridColumn FromBaseName(string name)
        {
            foreach (UltraGridColumn c in list)
                if (string.Equals(c.BaseColumnName, name, StringComparison.OrdinalIgnoreCase))
                    return c;
            return null;
        }

        public int Add(UltraGridColumn column)
        {
            column.Band = Band;
            list.Add(column);
            Band.HeaderLayout.Add(column.Header);
            Reindex();
            return list.Count - 1;
        }

        public void Clear()
        {
            foreach (UltraGridColumn c in list)
                Band.HeaderLayout.Remove(c.Header);
            list.Clear();
        }

        public void RemoveAt(int index)
        {
            Band.HeaderLayout.Remove(list[index].Header);
            list.RemoveAt(index);
            Reindex();
        }

        private void Reindex()
        {
            for (int i = 0; i < list.Count; i++)
                list[i].Index = i;
        }
    }

    public class ColumnHeader
    {
        public ColumnHeader() { }
        public ColumnHeader(bool isGroupHeader) { }

        internal UltraGridColumn Column { get; set; }
        public string Caption { get; set; }
        public UltraGridStyle Style { get; } = new UltraGridStyle();
        public RowLayoutColumnInfo RowLayoutColumnInfo { get; } = new RowLayoutColumnInfo();
    }

    public class UltraGridColumn
    {
        public UltraGridColumn() : this(null, null) { }

        public UltraGridColumn(string key, string headerText)
        {
            Key = key;
            BaseColumnName = key;
            Header = new ColumnHeader { Caption = headerText, Column = this };
        }

        public void Move(int index) => Band.Columns.Move(this, index);
        public bool IsEditable() => AllowUpdate == AllowUpdate.Yes
            || (AllowUpdate == AllowUpdate.NotSet && Band?.Grid?.DisplayLayout.AllowUpdateDefault == AllowUpdate.Yes);

        public AllowUpdate AllowUpdate { get; set; }
        public bool AllowRowFiltering { get; set; } = true;
        public ColumnType Type { get; set; }
        public string NullText { get; set; }
        public string EditorControlID { get; set; }
        public SummaryInfo FooterTotal { get; set; }
        public ValueList ValueList { get; } = new ValueList();
        public UltraGridStyle CellStyle { get; } = new UltraGridStyle();
        public UltraGridStyle FooterStyle { get; } = new UltraGridStyle();

        internal bool AutoGenerated { get; set; }
        public UltraGridBand Band { get; internal set; }
        public int Index { get; internal set; }
        public string Key { get; set; }
        public string BaseColumnName { get; set; }
        public ColumnHeader Header { get; }
        public string HeaderText { get => Header.Caption; set => Header.Caption = value; }
        public bool Hidden { get; set; }
        public string DataType { get; set; }
        public string Format { get; set; }
        public Unit Width { get; set; }
    }

    public class RowsCollection : IEnumerable
    {
        private readonly List<UltraGridRow> list = new List<UltraGridRow>();

        internal RowsCollection(UltraWebGrid grid, UltraGridRow parent)
        {
            Grid = grid;
            ParentRow = parent;
            ColumnFilters = new ColumnFiltersCollection();
        }

        internal UltraWebGrid Grid { get; }
        internal UltraGridRow ParentRow { get; }
        public ColumnFiltersCollection ColumnFilters { get; private set; }
        public int Count => list.Count;

        // Out of range gives null, so a walk down first child rows stops where they end.
        public UltraGridRow this[int index] => index >= 0 && index < list.Count ? list[index] : null;
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public UltraGridRow Add() => this[Add(new UltraGridRow())];
        public UltraGridRow Add(string key) => this[Add(new UltraGridRow { Key = key })];

        public int Add(UltraGridRow row)
        {
            row.Attach(this);
            list.Add(row);
            row.Index = list.Count - 1;
            return row.Index;
        }

        public void Clear() => list.Clear();

        internal void setColumnFilters(ColumnFiltersCollection filters) => ColumnFilters = filters;
    }

    public class UltraGridRow
    {
        public UltraGridRow()
        {
            Cells = new CellsCollection(this);
        }

        internal RowsCollection Owner { get; private set; }
        public int Index { get; internal set; }
        public bool Hidden { get; set; }
        public object DataKey { get; set; }
        public string Key { get; set; }
        public CellsCollection Cells { get; }
        public RowsCollection Rows { get; private set; }

        internal UltraGridBand Band => Owner?.ParentRow == null ? Owner?.Grid?.Bands[0]
            : Owner.Grid.Bands.Count > Owner.ParentRow.Band.Index + 1 ? Owner.Grid.Bands[Owner.ParentRow.Band.Index + 1] : null;

        internal void Attach(RowsCollection owner)
        {
            Owner = owner;
            Rows = new RowsCollection(owner.Grid, this);
            UltraGridBand band = Band;
            if (band != null)
                foreach (UltraGridColumn c in band.Columns)
                    Cells.Ensure(c.Index);
        }

        // The row passes when each filter of its band and of its rows collection matches it.
        internal bool PassesFilters(UltraGridBand band)
        {
            foreach (ColumnFiltersCollection set in new[] { band.ColumnFilters, Owner.ColumnFilters })
                foreach (ColumnFilter f in set)
                    if (!f.Matches(Cells[f.Column.Index].Value))
                        return false;
            return true;
        }
    }

    public class CellsCollection : IEnumerable
    {
        private readonly List<UltraGridCell> list = new List<UltraGridCell>();

        internal CellsCollection(UltraGridRow row) { Row = row; }

        internal UltraGridRow Row { get; }
        public int Count => list.Count;
        public UltraGridCell this[int index] => Ensure(index);
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        internal UltraGridCell Ensure(int index)
        {
            while (list.Count <= index)
                list.Add(new UltraGridCell(Row, list.Count));
            return list[index];
        }

        internal void Move(int from, int to)
        {
            Ensure(Math.Max(from, to));
            UltraGridCell cell = list[from];
            list.RemoveAt(from);
            list.Insert(to, cell);
            for (int i = 0; i < list.Count; i++)
                list[i].Index = i;
        }

        public UltraGridCell FromKey(string key)
        {
            UltraGridColumn column = Row.Band?.Columns.FromKey(key);
            return column == null ? null : Ensure(column.Index);
        }
    }

    public class UltraGridCell
    {
        private UltraGridStyle style;

        internal UltraGridCell(UltraGridRow row, int index)
        {
            Row = row;
            Index = index;
        }

        public UltraGridRow Row { get; }
        internal int Index { get; set; }
        public UltraGridColumn Column => Row.Band?.Columns[Index];
        public object Value { get; set; }
        public UltraGridStyle Style => style ?? (style = new UltraGridStyle());
        public string TargetURL { get; set; }

        // The value as the column's format shows it.
        public string Text
        {
            get
            {
                if (Value == null && Column?.NullText != null)
                    return Column.NullText;
                string format = Column?.Format;
                if (!string.IsNullOrEmpty(format) && Value is IFormattable f)
                    return f.ToString(format, CultureInfo.CurrentCulture);
                return Convert.ToString(Value, CultureInfo.CurrentCulture);
            }
            set { Value = value; }
        }

        public string GetText() => Text;
    }

    public enum FilterComparisionOperator
    {
        All = 0, Equals = 1, NotEquals = 2, LessThan = 3, LessThanOrEqualTo = 4, GreaterThan = 5,
        GreaterThanOrEqualTo = 6, Like = 7, NotLike = 8, StartsWith = 9, EndsWith = 10, Contains = 11,
        DoesNotContain = 12, Empty = 13, NotEmpty = 14,
    }

    public class FilterCondition
    {
        public FilterCondition(FilterComparisionOperator op, object compareValue)
        {
            ComparisonOperator = op;
            CompareValue = compareValue;
        }

        public FilterComparisionOperator ComparisonOperator { get; set; }
        public object CompareValue { get; set; }

        internal bool Matches(object value)
        {
            bool empty = value == null || value is DBNull || (value is string s && s.Length == 0);
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            string pattern = Convert.ToString(CompareValue, CultureInfo.InvariantCulture) ?? string.Empty;
            switch (ComparisonOperator)
            {
                case FilterComparisionOperator.All: return true;
                case FilterComparisionOperator.Empty: return empty;
                case FilterComparisionOperator.NotEmpty: return !empty;
                case FilterComparisionOperator.StartsWith: return text.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase);
                case FilterComparisionOperator.EndsWith: return text.EndsWith(pattern, StringComparison.CurrentCultureIgnoreCase);
                case FilterComparisionOperator.Contains: return text.IndexOf(pattern, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FilterComparisionOperator.DoesNotContain: return text.IndexOf(pattern, StringComparison.CurrentCultureIgnoreCase) < 0;
                case FilterComparisionOperator.Like: return Like(text, pattern);
                case FilterComparisionOperator.NotLike: return !Like(text, pattern);
            }
            int c = Compare(value, text);
            switch (ComparisonOperator)
            {
                case FilterComparisionOperator.Equals: return c == 0;
                case FilterComparisionOperator.NotEquals: return c != 0;
                case FilterComparisionOperator.LessThan: return c < 0;
                case FilterComparisionOperator.LessThanOrEqualTo: return c <= 0;
                case FilterComparisionOperator.GreaterThan: return c > 0;
                default: return c >= 0;
            }
        }

        // Compares as the compare value's type where the cell's value has it, else as text.
        private int Compare(object value, string text)
        {
            if (value != null && !(value is DBNull) && CompareValue != null && !(CompareValue is string)
                && value is IComparable cmp)
            {
                try
                {
                    return cmp.CompareTo(Convert.ChangeType(CompareValue, value.GetType(), CultureInfo.InvariantCulture));
                }
                catch (Exception) { }
            }
            return string.Compare(text, Convert.ToString(CompareValue, CultureInfo.InvariantCulture) ?? string.Empty,
                StringComparison.CurrentCultureIgnoreCase);
        }

        // '*' stands for any run of characters, '?' for one.
        private static bool Like(string text, string pattern)
        {
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, regex,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }
    }

    public class FilterConditionsCollection : IEnumerable
    {
        private readonly List<FilterCondition> list = new List<FilterCondition>();

        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public FilterCondition Add(FilterComparisionOperator op, object compareValue)
        {
            var fc = new FilterCondition(op, compareValue);
            list.Add(fc);
            return fc;
        }
    }

    public class ColumnFilter
    {
        public ColumnFilter(UltraGridColumn column)
        {
            Column = column;
            FilterConditions = new FilterConditionsCollection();
        }

        public UltraGridColumn Column { get; }
        public FilterConditionsCollection FilterConditions { get; }

        // Every condition must hold.
        internal bool Matches(object value)
        {
            foreach (FilterCondition fc in FilterConditions)
                if (!fc.Matches(value))
                    return false;
            return true;
        }
    }

    public class ColumnFiltersCollection : IEnumerable
    {
        private readonly List<ColumnFilter> list = new List<ColumnFilter>();

        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public ColumnFilter GetFilterByColumn(UltraGridColumn column) => list.Find(f => f.Column == column);

        public ColumnFilter Add(UltraGridColumn column)
        {
            var f = new ColumnFilter(column);
            list.Add(f);
            return f;
        }

        public void Clear() => list.Clear();
    }
}
