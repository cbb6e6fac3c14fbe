// Stand-in for Infragistics UltraWebChart and the Infragistics.UltraChart namespaces (no registry
// serves them): no chart is drawn. UltraChart renders a plain representation of its data, a
// <table> under its title: the bound table's columns and rows, or one row per series added
// with its points. The appearance settings that the pages make are kept and not drawn. Only
// the members that WebBudget's files call; the empty namespaces are named by using directives.
namespace Infragistics.UltraChart.Shared.Styles
{
    public enum ChartType { ColumnChart, BarChart, AreaChart, LineChart, PieChart, PieChart3D }
    public enum LineDrawStyle { Solid, Dash, Dot }
    public enum ChartTypeData { RowData, ColumnData }
    public enum LegendLocation { Left, Right, Top, Bottom }
    public enum PieLabelFormat { None, Percent }
    public enum TooltipStyle { None, DataValue, Custom }
    public enum AxisItemLabelFormat { None, Custom, CustomDouble }
    public enum AxisSeriesLabelFormat { None, Custom }
    public enum TextOrientation { Horizontal, VerticalRightFacing }
    public enum NullHandling { Zero, DontPlot, InterpolateSimple }
}

namespace Infragistics.UltraChart.Resources
{
    using System.Collections;

    // Gives a label's text from the context the chart passes (DATA_ROW, SERIES_LABEL, ...).
    public interface IRenderLabel
    {
        string ToString(Hashtable context);
    }
}

namespace Infragistics.UltraChart.Resources.Appearance
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using Infragistics.UltraChart.Shared.Styles;

    public class PaintElement
    {
        public PaintElement() { }
        public PaintElement(Color fill) { Fill = fill; }
        public Color Fill { get; set; }
        public byte FillOpacity { get; set; }
    }

    public class ColorAppearance
    {
        public Color[] CustomPalette { get; set; }
    }

    public class LegendAppearance
    {
        public byte AlphaLevel { get; set; }
        public Color BorderColor { get; set; }
        public LineDrawStyle BorderStyle { get; set; }
        public int BorderThickness { get; set; }
        public ChartTypeData DataAssociation { get; set; }
        public LegendLocation Location { get; set; }
        public bool Visible { get; set; }
    }

    public class ChartTextAppearance
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public Color FontColor { get; set; }
        public bool Visible { get; set; }
        public Font ChartTextFont { get; set; }
        public int PositionFromRadius { get; set; }
        public StringAlignment HorizontalAlign { get; set; }
        public StringAlignment VerticalAlign { get; set; }
        public string ItemFormatString { get; set; }
    }

    public class Override
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public PaintElement PE { get; set; }
    }

    public class NumericDataPoint
    {
        public NumericDataPoint(double value, string label, bool empty)
        {
            Value = value;
            Label = label;
            Empty = empty;
        }

        public double Value { get; set; }
        public string Label { get; set; }
        public bool Empty { get; set; }
    }

    public class NumericSeries
    {
        public string Label { get; set; }
        public List<NumericDataPoint> Points { get; } = new List<NumericDataPoint>();
    }
}

namespace Infragistics.UltraChart.Core { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Core.Data { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Core.Layers { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Data { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Data.Series { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Data.Visitors { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Routines { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Shared { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Shared.Events { internal static class NamespaceMarker { } }

namespace Infragistics.WebUI.UltraWebChart
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Infragistics.UltraChart.Resources.Appearance;
    using Infragistics.UltraChart.Shared.Styles;

    public class ChartTitle
    {
        public string Text { get; set; }
        public StringAlignment HorizontalAlign { get; set; }
        public Font Font { get; set; }
    }

    public class TooltipAppearance
    {
        public TooltipStyle Format { get; set; }
        public string FormatString { get; set; }
    }

    /// <summary>
    /// No chart image is written in this stub, so FilePath and ImageURL are only kept, whereas
    /// Infragistics' chart saves its rendered image under the file path and points the page at it
    /// through the URL.
    /// </summary>
    public class DeploymentScenario
    {
        public string ImageURL { get; set; }
        public string FilePath { get; set; }
    }

    public class Transform3D
    {
        public float XRotation { get; set; }
        public float Scale { get; set; }
    }

    public class SeriesLabels
    {
        public AxisSeriesLabelFormat Format { get; set; }
    }

    public class AxisLabels
    {
        public AxisItemLabelFormat ItemFormat { get; set; }
        public string ItemFormatString { get; set; }
        public Font Font { get; set; }
        public TextOrientation Orientation { get; set; }
        public bool Visible { get; set; } = true;
        public SeriesLabels SeriesLabels { get; } = new SeriesLabels();
    }

    public class GridLines
    {
        public Color Color { get; set; }
    }

    public class AxisItem
    {
        public AxisLabels Labels { get; } = new AxisLabels();
        public GridLines MajorGridLines { get; } = new GridLines();
        public int Extent { get; set; }
        public double RangeMax { get; set; }
        public double TickmarkInterval { get; set; }
    }

    public class AxisAppearance
    {
        public AxisItem X { get; } = new AxisItem();
        public AxisItem Y { get; } = new AxisItem();
        public AxisItem Y2 { get; } = new AxisItem();
        public PaintElement PE { get; } = new PaintElement();
    }

    public class ChartComponent
    {
        internal ChartComponent() { }
        public List<NumericSeries> Series { get; } = new List<NumericSeries>();
    }

    // The settings of one kind of chart; all kinds share the chart's series.
    public class ChartKindAppearance
    {
        internal ChartKindAppearance(ChartComponent component) { ChartComponent = component; }
        public ChartComponent ChartComponent { get; }
        public List<ChartTextAppearance> ChartText { get; } = new List<ChartTextAppearance>();
        public NullHandling NullHandling { get; set; }
        public double OthersCategoryPercent { get; set; }
        public bool BreakAllSlices { get; set; }
        public PieLabels Labels { get; } = new PieLabels();
    }

    public class PieLabels
    {
        public PieLabelFormat Format { get; set; }
        public string FormatString { get; set; }
    }

    public class ChartData
    {
        private readonly UltraChart chart;
        internal ChartData(UltraChart chart) { this.chart = chart; }
        public object DataSource { get => chart.DataSource; set => chart.DataSource = value; }
        public void DataBind() => chart.DataBind();
    }

    public class UltraChart : WebControl
    {
        private readonly ChartComponent component = new ChartComponent();
        private DataTable table;

        public UltraChart() : base(HtmlTextWriterTag.Div)
        {
            Data = new ChartData(this);
            LineChart = new ChartKindAppearance(component);
            ColumnChart = new ChartKindAppearance(component);
            BarChart = new ChartKindAppearance(component);
            PieChart = new ChartKindAppearance(component);
            PieChart3D = new ChartKindAppearance(component);
        }

        public object DataSource { get; set; }
        public ChartData Data { get; }
        public ChartType ChartType { get; set; }
        public Hashtable LabelHash { get; set; }
        public string JavaScriptFileName { get; set; }
        public string ChartImagesPath { get; set; }
        public ChartTitle TitleTop { get; } = new ChartTitle();
        public LegendAppearance Legend { get; set; } = new LegendAppearance();
        public TooltipAppearance Tooltips { get; } = new TooltipAppearance();
        public DeploymentScenario DeploymentScenario { get; } = new DeploymentScenario();
        public Transform3D Transform3D { get; } = new Transform3D();
        public AxisAppearance Axis { get; } = new AxisAppearance();
        public ColorAppearance ColorModel { get; } = new ColorAppearance();
        public List<Override> Override { get; } = new List<Override>();
        public ChartKindAppearance LineChart { get; }
        public ChartKindAppearance ColumnChart { get; }
        public ChartKindAppearance BarChart { get; }
        public ChartKindAppearance PieChart { get; }
        public ChartKindAppearance PieChart3D { get; }

        // Takes the rows of a DataTable, DataView or the first table of a DataSet.
        public override void DataBind()
        {
            base.OnDataBinding(EventArgs.Empty);
            object source = DataSource;
            if (source is DataSet ds)
                source = ds.Tables.Count > 0 ? ds.Tables[0] : null;
            table = source is DataView dv ? dv.ToTable() : source as DataTable;
        }

        public void ResetData()
        {
            table = null;
            component.Series.Clear();
        }

        /// <summary>
        /// This does nothing in this stub, unlike Infragistics' chart, where it marks the chart's
        /// layers to be drawn again; here the table is built from the bound rows and the series at
        /// each render anyway.
        /// </summary>
        public void InvalidateLayers() { }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(TitleTop.Text))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(TitleTop.Text);
                writer.RenderEndTag();
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            if (table != null)
            {
                Row(writer, HtmlTextWriterTag.Th, table.Columns.Cast());
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    var cells = new List<string>();
                    for (int c = 0; c < table.Columns.Count; c++)
                        cells.Add(Label(r, c) ?? Convert.ToString(table.Rows[r][c], CultureInfo.CurrentCulture));
                    Row(writer, HtmlTextWriterTag.Td, cells);
                }
            }
            foreach (NumericSeries s in component.Series)
            {
                var cells = new List<string> { s.Label };
                foreach (NumericDataPoint p in s.Points)
                    cells.Add(p.Label + ": " + (p.Empty ? string.Empty : p.Value.ToString(CultureInfo.CurrentCulture)));
                Row(writer, HtmlTextWriterTag.Td, cells);
            }
            writer.RenderEndTag();
        }

        // The text that a "LABEL" renderer of LabelHash gives for a row's first column, where it holds text.
        private string Label(int row, int column)
        {
            if (column != 0 || table.Columns[0].DataType != typeof(string) || LabelHash == null || !(LabelHash["LABEL"] is Infragistics.UltraChart.Resources.IRenderLabel renderer))
                return null;
            return renderer.ToString(new Hashtable { { "DATA_ROW", row }, { "DATA_COLUMN", column }, { "SERIES_LABEL", Convert.ToString(table.Rows[row][0], CultureInfo.CurrentCulture) } });
        }

        private static void Row(HtmlTextWriter writer, HtmlTextWriterTag tag, IEnumerable<string> cells)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (string cell in cells)
            {
                writer.RenderBeginTag(tag);
                writer.WriteEncodedText(cell ?? string.Empty);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    internal static class ColumnNames
    {
        internal static IEnumerable<string> Cast(this DataColumnCollection columns)
        {
            foreach (DataColumn c in columns)
                yield return c.ColumnName;
        }
    }
}
