// Stand-in for the settings enumerations and setting holders of Infragistics.WebUI.UltraWebGrid
// (no registry serves them): only the values and members that WebBudget's files name. The
// stand-in grid keeps what is set; it renders only column widths, styles and header layout.
namespace Infragistics.WebUI.UltraWebGrid
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Web.UI.WebControls;
    using Infragistics.WebUI.Shared;

    public enum BrowserLevel { Auto, UpLevel, DownLevel, Xml }
    public enum AllowSizing { NotSet, Fixed, Free }
    public enum AllowColumnMoving { NotSet, None, OnClient, OnServer }
    public enum AllowUpdate { NotSet, No, Yes }
    public enum AllowDelete { NotSet, No, Yes }
    public enum AllowAddNew { NotSet, No, Yes }
    public enum AllowSorting { NotSet, No, Yes, OnClient }
    public enum SelectType { NotSet, None, Single, Extended }
    public enum CellClickAction { NotSet, CellSelect, RowSelect }
    public enum HeaderClickAction { NotSet }
    public enum TableLayout { Auto, Fixed }
    public enum LoadOnDemand { NotSet, Manual, Xml }
    public enum ScrollBar { Auto, Always, Automatic }
    public enum ScrollBarView { Both, Vertical }
    public enum PagerStyleMode { NextPrev, PrevNext, NextPrevFirstLast, CustomLabels }
    /// <summary>
    /// ColumnType has only three values here. The library's ColumnType also has other column types,
    /// such as drop-down list, button and hyperlink.
    /// </summary>
    public enum ColumnType { NotSet, CheckBox, Double }
    public enum RowSelectors { NotSet, No, Yes }
    public enum StationaryMargins { No, Footer, HeaderAndFooter }
    public enum SummaryInfo { None, Sum, Included }

    // A style that also carries the grid's own style settings.
    public class UltraGridStyle : TableItemStyle
    {
        public Cursors Cursor { get; set; }
        public string BackgroundImage { get; set; }
        public string CustomRules { get; set; }
        public Padding Padding { get; } = new Padding();

        /// <summary>
        /// FillStyleAttributes writes only the base style, BackgroundImage and CustomRules. Cursor
        /// and Padding are kept but never rendered, unlike the library's UltraGridStyle, which
        /// renders them.
        /// </summary>
        protected override void FillStyleAttributes(System.Web.UI.CssStyleCollection attributes, System.Web.UI.IUrlResolutionService urlResolver)
        {
            base.FillStyleAttributes(attributes, urlResolver);
            if (!string.IsNullOrEmpty(BackgroundImage))
                attributes.Add(System.Web.UI.HtmlTextWriterStyle.BackgroundImage, "url(" + BackgroundImage + ")");
            if (!string.IsNullOrEmpty(CustomRules))
                foreach (string rule in CustomRules.Split(';'))
                {
                    int colon = rule.IndexOf(':');
                    if (colon > 0)
                        attributes.Add(rule.Substring(0, colon).Trim(), rule.Substring(colon + 1).Trim());
                }
        }

        public override bool IsEmpty => base.IsEmpty && string.IsNullOrEmpty(BackgroundImage) && string.IsNullOrEmpty(CustomRules);
    }

    public class Padding
    {
        public Unit Left { get; set; }
        public Unit Right { get; set; }
        public Unit Top { get; set; }
        public Unit Bottom { get; set; }
    }

    public class PagerSettings
    {
        public bool AllowPaging { get; set; }
        public int PageSize { get; set; }
        public int QuickPages { get; set; }
        public PagerStyleMode StyleMode { get; set; }
    }

    public class ClientSideEvents
    {
        public string AfterCellUpdateHandler { get; set; }
        public string AfterRowActivateHandler { get; set; }
        public string AfterSelectChange { get; set; }
        public string AfterSortColumnHandler { get; set; }
        public string AfterXmlHttpResponseProcessed { get; set; }
        public string BeforeDropDown { get; set; }
        public string BeforeXmlHttpRequest { get; set; }
        public string CellChangeHandler { get; set; }
        public string CellClickHandler { get; set; }
        public string DblClickHandler { get; set; }
        public string InitializeLayoutHandler { get; set; }
        public string KeyDownHandler { get; set; }
        public string XmlHTTPResponseHandler { get; set; }
    }

    public class ImageSettings
    {
        public string ImageDirectory { get; set; }
    }

    public class GroupByBox
    {
        public bool Hidden { get; set; }
    }

    public class RowLayoutColumnInfo
    {
        public int OriginX { get; set; }
        public int OriginY { get; set; }
        public int SpanX { get; set; } = 1;
        public int SpanY { get; set; } = 1;
    }

    public class ValueListItemsCollection : IEnumerable
    {
        private readonly List<KeyValuePair<object, string>> list = new List<KeyValuePair<object, string>>();
        public void Add(object dataValue, string displayText) => list.Add(new KeyValuePair<object, string>(dataValue, displayText));
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class ValueList
    {
        public ValueListItemsCollection ValueListItems { get; } = new ValueListItemsCollection();
    }
}

namespace Infragistics.WebUI.Shared
{
    public enum Cursors { Default, Hand, Pointer }
}
