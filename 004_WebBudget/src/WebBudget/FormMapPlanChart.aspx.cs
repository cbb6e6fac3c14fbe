/*
 * Renders a chart of a cached map plan as a PNG image. Page_Load picks the DOHOD or RASHOD view of
 * the Maps object cached under "Map", makes sure the chart image folder exists under the user's
 * temp folder, and binds the plan's graph data. InializeGraph then styles each Raion row and
 * installs MyLabelRenderer for the Y-axis labels. When no Maps object is cached, the chart is left
 * unconfigured.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebChart;
using Infragistics.UltraChart.Resources;
using Infragistics.UltraChart.Resources.Appearance;

namespace WebBudget
{
    public partial class FormMapPlanChart : System.Web.UI.Page
    {
        protected UltraChart exGraph;
        /// <summary>
        /// Set in Page_Load before InializeGraph reads it.
        /// </summary>
        private MapsPlan mapplan;
        

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            string sTip = Request["tip"].ToString();

            Maps m = WBCache.Get("Map") as Maps;
            if (m != null)
            {
                // A tip of "0" after trimming selects the DOHOD plan; any other value selects
                // RASHOD.
                if (sTip.Trim() == "0")
                   mapplan = new MapsPlan(m, MapsPlan.TIP.DOHOD);
                else
                   mapplan = new MapsPlan(m, MapsPlan.TIP.RASHOD);

                // удостоверимся, что есть шара
                string sExcelDirectory = string.Format("{0}CACHES\\MAPCHART", UserID.TempFolder);
                // The physical folder is created on first use so the chart has somewhere to write
                // its images.
                if (!System.IO.Directory.Exists(sExcelDirectory))
                {
                    System.IO.Directory.CreateDirectory(sExcelDirectory);
                }

                // пути для графика
                string sWebExcelPath = string.Format( "{0}\\CACHES\\MAPCHART", UserID.TempFolderWithoutPath);

                // The image URL, file path and images path all point at the same web-relative
                // folder.
                exGraph.DeploymentScenario.ImageURL = sWebExcelPath+"/Chart_#SEQNUM(100).png";
                exGraph.DeploymentScenario.FilePath = sWebExcelPath;
                exGraph.ChartImagesPath = sWebExcelPath;
                // set the datasource 
                exGraph.DataSource = this.mapplan.GetSourceGraph;
                exGraph.JavaScriptFileName = "ks_scripts/ig_webchart.js";
                exGraph.DataBind();


                InializeGraph();

            }

        }

        private void InializeGraph()
        {
            
            exGraph.TitleTop.Text = mapplan.GetTitle;
            // Height grows 70 pixels per Raion plus 100; five Raions give 450.
            this.exGraph.Height = 70 * this.mapplan.GetCountRaions + 100; 
            ChartTextAppearance ct;
            Infragistics.UltraChart.Resources.Appearance.Override ov;

            // For each Raion row i, column 2 gets a right-aligned text reading the Raion name
            // followed by its GetProc value in brackets, and the column 0 bar is painted with that
            // Raion's own colour.
            for (int i = 0; i < this.mapplan.GetCountRaions; i++)
            {
                ct = new ChartTextAppearance();
                ct.Row = i;
                ct.Column = 2;
                ct.FontColor = System.Drawing.Color.Black;
                ct.Visible = true;
                ct.ChartTextFont = new System.Drawing.Font("Arial", 10);
                ct.PositionFromRadius = 0;
                ct.HorizontalAlign = System.Drawing.StringAlignment.Far;
                ct.VerticalAlign = System.Drawing.StringAlignment.Near;
                ct.ItemFormatString = string.Format("{0}  [{1}]", mapplan.GetNameRaion(i), mapplan.GetProc(i));

                this.exGraph.BarChart.ChartText.Add(ct);

                ov = new Infragistics.UltraChart.Resources.Appearance.Override();
                ov.Column = 0;
                ov.Row = i;
                ov.PE = new PaintElement(mapplan.GetColor(i));
                this.exGraph.Override.Add(ov);
            }

            // Columns 1 and 2 get fixed colours, bright green and pale beige, with Row set to -2.
            ov = new Infragistics.UltraChart.Resources.Appearance.Override();
            ov.Column = 1;
            ov.Row = -2;
            ov.PE = new PaintElement(System.Drawing.Color.FromArgb(0x00, 0xFF, 0x00));
            this.exGraph.Override.Add(ov);
            this.exGraph.InvalidateLayers();

            ov = new Infragistics.UltraChart.Resources.Appearance.Override();
            ov.Column = 2;
            ov.Row = -2;
            ov.PE = new PaintElement(System.Drawing.Color.FromArgb(0xFF, 0xEF, 0xDF));
            this.exGraph.Override.Add(ov);

            this.exGraph.InvalidateLayers();

            // The <LABEL> token is resolved through LabelHash to MyLabelRenderer.
            exGraph.Axis.Y.Labels.ItemFormatString = "<LABEL>";
            Hashtable table = new Hashtable();
            table.Add("LABEL", new MyLabelRenderer());
            this.exGraph.LabelHash = table;

        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        private void InitializeComponent()
        {    
        }
        #endregion

    }

    /// <summary>
    /// Builds Y-axis label text from the DATA_COLUMN context entry: column 1 gives "Запланировано",
    /// column 0 gives "Исполнено", and any other column gives an empty string.
    /// </summary>
    public class MyLabelRenderer : IRenderLabel
    {
        public string ToString(System.Collections.Hashtable context) 
        {
            if (context["DATA_COLUMN"].ToString()=="1")
            return "Запланировано";
            if (context["DATA_COLUMN"].ToString()=="0")
            return "Исполнено";

            return "";
        }
    }
}
