// Stand-in for Infragistics WebDataInput (WebTextEdit, WebNumericEdit, WebDateTimeEdit),
// WebSchedule's WebDateChooser and WebCombo (no registry serves them): plain server controls
// that render an <input>/<select> holding their value and take the posted value back
// (IPostBackDataHandler). Only the members that WebBudget's files call.
namespace Infragistics.WebUI.WebDataInput
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public enum ButtonDisplay { None, OnLeft, OnRight, OnMouseEnter }
    public enum MinDecimalPlaces { NotSet, Zero, One, Two, Three }

    public class ButtonsAppearance
    {
        public ButtonDisplay CustomButtonDisplay { get; set; }
        public string CustomButtonImageUrl { get; set; }
        public Style ButtonStyle { get; } = new Style();
    }

    public class WebTextEdit : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Renders a plain text input with no spin, mask or custom button, unlike the library's
        /// WebTextEdit. ButtonsAppearance, HorizontalAlign and the script file names are kept but
        /// never used.
        /// </summary>
        public WebTextEdit() : base(HtmlTextWriterTag.Input) { }

        public ButtonsAppearance ButtonsAppearance { get; } = new ButtonsAppearance();
        public Infragistics.WebUI.Shared.EditClientSideEvents ClientSideEvents { get; } = new Infragistics.WebUI.Shared.EditClientSideEvents();
        public bool ReadOnly { get; set; }
        public HorizontalAlign HorizontalAlign { get; set; }
        public string ImageDirectory { get; set; }
        public string JavaScriptFileName { get; set; }
        public string JavaScriptFileNameCommon { get; set; }

        // A preset holds styling only, which the plain rendering does not use.
        public void LoadPreset(string fileName, bool loadAll) { }

        public virtual string Text
        {
            get => (string)ViewState["Text"] ?? string.Empty;
            set => ViewState["Text"] = value;
        }

        public virtual object Value
        {
            get => Text;
            set => Text = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (ReadOnly)
                writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || ReadOnly || posted == Text)
                return false;
            Text = posted;
            return true;
        }

        /// <summary>
        /// Empty body, so a posted change raises no server event here, whereas the library's edit
        /// controls raise a value-change event.
        /// </summary>
        public void RaisePostDataChangedEvent() { }
    }

    public class WebNumericEdit : WebTextEdit
    {
        /// <summary>
        /// MinDecimalPlaces is kept but not applied. Text shows the value as Convert.ToString gives
        /// it, not padded to the set number of decimals as the library's WebNumericEdit does.
        /// </summary>
        public MinDecimalPlaces MinDecimalPlaces { get; set; }

        public override object Value
        {
            get => decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d) ? (object)d : null;
            set => Text = Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class WebDateTimeEdit : WebTextEdit
    {
        public override object Value
        {
            get => DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d) ? (object)d : null;
            set => Text = value is DateTime d ? d.ToShortDateString() : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}

namespace Infragistics.WebUI.WebSchedule
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class Calendar
    {
        // A preset holds styling only, which the plain rendering does not use.
        public void LoadPreset(string fileName, bool loadAll) { }
    }

    public class CalendarLayout
    {
        public Calendar Calendar { get; } = new Calendar();
        public bool ShowYearDropDown { get; set; }
        public bool ShowMonthDropDown { get; set; }
        public bool ShowTitle { get; set; }
    }

    public class WebDateChooser : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Renders a plain text input with no drop-down calendar, unlike the library's
        /// WebDateChooser. CalendarLayout and the script file names are kept but not used.
        /// </summary>
        public WebDateChooser() : base(HtmlTextWriterTag.Input) { }

        public class WebDateChooserEventArgs : EventArgs
        {
            public WebDateChooserEventArgs(object value) { Value = value; }
            public object Value { get; }
        }

        public delegate void ValueChangedEventHandler(object sender, WebDateChooserEventArgs e);

        // Raised after a postback that changed the date.
        public event ValueChangedEventHandler ValueChanged;

        public CalendarLayout CalendarLayout { get; } = new CalendarLayout();
        public Infragistics.WebUI.Shared.EditClientSideEvents ClientSideEvents { get; } = new Infragistics.WebUI.Shared.EditClientSideEvents();
        public string JavaScriptFileName { get; set; }
        public string JavaScriptFileNameCommon { get; set; }
        public string CalendarJavaScriptFileName { get; set; }

        public bool ReadOnly { get; set; }
        public string NullDateLabel { get; set; }

        // The chosen date, or null.
        public object Value
        {
            get => ViewState["Value"];
            set
            {
                if (value == null || value is DBNull || (value is string s && s.Trim().Length == 0))
                    ViewState["Value"] = null;
                else
                    ViewState["Value"] = value is DateTime d ? d : Convert.ToDateTime(value, CultureInfo.CurrentCulture);
            }
        }

        public string Text
        {
            get => Value is DateTime d ? d.ToShortDateString() : string.Empty;
            set => Value = value;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Value == null ? NullDateLabel ?? string.Empty : Text);
            if (ReadOnly)
                writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || ReadOnly || posted == Text)
                return false;
            if (posted.Trim().Length == 0 || posted == NullDateLabel && Value == null)
                Value = null;
            else if (DateTime.TryParse(posted, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d))
                Value = d;
            else
                return false;
            return true;
        }

        public void RaisePostDataChangedEvent() => ValueChanged?.Invoke(this, new WebDateChooserEventArgs(Value));
    }
}

namespace Infragistics.WebUI.WebCombo
{
    using System;
    using System.Collections.Specialized;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Infragistics.WebUI.UltraWebGrid;

    public class DropDownLayout
    {
        public RowSelectors RowSelectors { get; set; }
        public Unit ColWidthDefault { get; set; }
        public Unit DropdownWidth { get; set; }
        public Unit DropdownHeight { get; set; }
        public Infragistics.WebUI.UltraWebGrid.PagerSettings Pager { get; } = new Infragistics.WebUI.UltraWebGrid.PagerSettings();
        public UltraGridStyle FrameStyle { get; } = new UltraGridStyle();
        public UltraGridStyle HeaderStyle { get; } = new UltraGridStyle();
        public UltraGridStyle RowStyle { get; } = new UltraGridStyle();
    }

    // The rows are kept in an UltraWebGrid that is not rendered; the combo renders a <select>
    // of the rows' first cells (or DataValueField/DataTextField) and takes the posted choice.
    public class WebCombo : WebControl, IPostBackDataHandler
    {
        private readonly UltraWebGrid rows = new UltraWebGrid();

        /// <summary>
        /// Renders a single-column select, unlike the library's multi-column drop-down grid. Typing
        /// free text (Editable) and the DropDownLayout and drop-image settings have no effect here.
        /// </summary>
        public WebCombo() : base(HtmlTextWriterTag.Select) { }

        public object DataSource { get => rows.DataSource; set => rows.DataSource = value; }
        public string DataValueField { get; set; }
        public string DataTextField { get; set; }
        public ColumnsCollection Columns => rows.Columns;
        public RowsCollection Rows => rows.Rows;
        public UltraGridRow SelectedRow { get; set; }
        public bool Editable { get; set; }
        public Infragistics.WebUI.Shared.EditClientSideEvents ClientSideEvents { get; } = new Infragistics.WebUI.Shared.EditClientSideEvents();
        public string JavaScriptFileName { get; set; }
        public string JavaScriptFileNameCommon { get; set; }
        public string DropImage1 { get; set; }
        public string DropImage2 { get; set; }
        public string DropImageXP1 { get; set; }
        public string DropImageXP2 { get; set; }
        public DropDownLayout DropDownLayout { get; } = new DropDownLayout();

        public override void DataBind()
        {
            base.OnDataBinding(EventArgs.Empty);
            rows.DataBind();
        }

        private int Column(string field)
        {
            int i = string.IsNullOrEmpty(field) ? -1 : Columns.IndexOf(field);
            return i < 0 ? 0 : i;
        }

        private string ValueOf(UltraGridRow row) => row.Cells[Column(DataValueField)].Text;
        private string TextOf(UltraGridRow row) => row.Cells[Column(DataTextField)].Text;

        public string DisplayValue
        {
            get => SelectedRow == null ? (string)ViewState["DisplayValue"] : TextOf(SelectedRow);
            set
            {
                ViewState["DisplayValue"] = value;
                SelectedRow = FindByText(value)?.Row;
            }
        }

        public UltraGridCell FindByText(string text) => Find(text, Column(DataTextField));
        public UltraGridCell FindByValue(string value) => Find(value, Column(DataValueField));

        private UltraGridCell Find(string text, int column)
        {
            foreach (UltraGridRow row in Rows)
                if (row.Cells[column].Text == text)
                    return row.Cells[column];
            return null;
        }

        protected override object SaveViewState()
        {
            ViewState["Selected"] = SelectedRow?.Index;
            return new Pair(base.SaveViewState(), rows.SaveRows());
        }

        protected override void LoadViewState(object savedState)
        {
            var pair = savedState as Pair;
            base.LoadViewState(pair?.First);
            if (pair?.Second != null)
                rows.LoadRows(pair.Second);
            if (ViewState["Selected"] is int i)
                SelectedRow = Rows[i];
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (UltraGridRow row in Rows)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, ValueOf(row));
                if (row == SelectedRow)
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(TextOf(row));
                writer.RenderEndTag();
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null)
                return false;
            UltraGridRow before = SelectedRow;
            SelectedRow = FindByValue(posted)?.Row;
            return before != SelectedRow;
        }

        public void RaisePostDataChangedEvent() { }
    }
}
