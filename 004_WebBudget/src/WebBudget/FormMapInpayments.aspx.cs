/*
 * Builds a chart of tax and non-tax revenue by economic sector for one territory from query-string
 * parameters. Page_Load writes the parameters to nastr.xml and fills a temporary table with the
 * semicolon-separated otrasl ids. It then runs get_stat and picks chart type, measure column and
 * caption from select. InializeGraph styles the chart: pie charts cache the data table for
 * pieToolTip, and bar charts label the axis through MyLabelRendererVert.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.WebUI.Misc;

namespace WebBudget
{
	public class FormMapInpayments : System.Web.UI.Page
	{
		/// <summary>
		/// Holds the get_stat result; it stays null when select isn't 1 to 4, which leads to the
		/// no-data message.
		/// </summary>
		DataSet ds, ds1;
        /// <summary>
        /// Unit suffix for tooltips, set in Page_Load before InializeGraph builds the tooltip
        /// format.
        /// </summary>
        string unitsToolTip;

        protected Infragistics.WebUI.UltraWebChart.UltraChart exGraph1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#region ''   Методы
		protected void Page_Load(object sender, System.EventArgs e)
		{
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // A missing parameter becomes an empty string, which ToSqlInt turns into NULL.
            string corr = Request.QueryString["corr"] ?? "";
            
            // Looks up the note for correspondent corr; the note is inserted into every chart
            // caption.
            string qr = string.Format("SELECT (select top 1  left(value, 254) from s_corr_app where link_up = sc.link and orders = sca.orders and object =  dbo.obj_id('REFERENCE_NOTE')) as NOTE " +
                                        "FROM S_CORR_APP SCA, S_CORR SC " +
                                        "WHERE SCA.OBJECT = dbo.obj_id('DICTIONARY_COLOR_IMNS') and SC.LINK = SCA.LINK_UP and SC.LINK = {0}", ToSqlInt(corr));
            string NOTE = SqlCommon.GetScalar(qr);

            string otrasl = Request.QueryString["otrasl"] ?? "";
            string select = Request.QueryString["select"] ?? "";
            string capacity = Request.QueryString["capacity"] ?? "";

            //Добавляем параметры в XML-файл, чтобы они доступны внутри пакета
            DataSet nastrDS = new DataSet();
            nastrDS.Tables.Add("params");
            nastrDS.Tables["params"].Columns.Add("name");
            nastrDS.Tables["params"].Columns.Add("value");
            
            // One array is reused for all three rows; Rows.Add copies the values into a new row,
            // so changing o afterwards leaves earlier rows unchanged.
            object[] o = new object[2];
            o[0] = "diagramType";
            o[1] = select;
            nastrDS.Tables["params"].Rows.Add(o);
            o[0] = "capacity";
            o[1] = capacity;
            nastrDS.Tables["params"].Rows.Add(o);
            o[0] = "otrasl";
            o[1] = otrasl;
            nastrDS.Tables["params"].Rows.Add(o);

            string localPath = string.Format("{0}\\{1}", PathProvider.Current.UserPhisical, "MAPCHART");
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            // Each request overwrites nastr.xml with the current diagramType, capacity and otrasl
            // values.
            nastrDS.WriteXml(localPath + "\\nastr.xml");

            char[] delimiterChars = { ';' };
            // Example: otrasl "3;;7" gives ids 3 and 7 because empty entries are dropped; a
            // non-numeric id is inserted as NULL.
            string[] pockazOtr = otrasl.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            string qry = "create table #temp(link int)\r\n";
            foreach(string pokazategl in pockazOtr)
            {
                qry += string.Format("insert into #temp(link) values({0})\r\n", ToSqlInt(pokazategl));
            }

            // The batch is finished in the switch below, which appends a last argument of 0 or 1
            // and drops #temp.
            qry += string.Format("exec get_stat '#temp',{1},'{0}',{2}", UserSqlDates.Instance.Current, ToSqlInt(corr), ToSqlInt(capacity));


            //Получаем распределение выбранного показателя по территории
            

            string caption = "";
            


            Infragistics.UltraChart.Shared.Styles.ChartType value = ChartType.PieChart;
            string measure = "sum_mes";

            string UnitsString = "(в рублях)";
            unitsToolTip = "руб.";
            // capacity 1 means thousands and 2 means millions of roubles; any other value keeps
            // roubles. Only captions and tooltips change here, and get_stat receives capacity too.
            if (capacity == "1")
            {
                UnitsString = "(в тысячах рублей)";
                unitsToolTip = "тыс. руб.";
            }

            if (capacity == "2")
            {
                UnitsString = "(в миллионах рублей)";
                unitsToolTip = "млн руб.";
            }

            //Получаем текущую дату
            string currDate = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
            //Узнаем год по выбранной дате
            string yesr = "01.01." + currDate.Substring(6, 4);

            // Cases 1 and 2 pass 0 and chart sum_mes (local budget), while 3 and 4 pass 1 and
            // chart sum_obl (regional budget); odd cases draw a 3D pie and even cases a bar chart.
            switch (select)
            {
                case "1":
                    ds = SqlCommon.ExecuteDataSet(qry+",0 \r\n drop table #temp");
                    value = ChartType.PieChart3D;
                    caption = string.Format("Налоговые и неналоговые поступления с территории в местный бюджет в разрезе по отраслям экономики\r\n по состоянию с {3} по {0}г., {1}{2}", currDate, NOTE, UnitsString, yesr);
                    measure = "sum_mes";
                    break;
                case "2":
                    ds = SqlCommon.ExecuteDataSet(qry+",0 \r\n drop table #temp");
                    value = ChartType.BarChart;
                    caption = string.Format("Налоговые и неналоговые поступления с территории в местный бюджет в разрезе по отраслям экономики\r\n по состоянию c {3} по {0}г., {1}{2}", currDate, NOTE, UnitsString, yesr);
                    measure = "sum_mes";
                    break;
                case "3":
                    ds = SqlCommon.ExecuteDataSet(qry+",1 \r\n drop table #temp");
                    value = ChartType.PieChart3D;
                    caption = string.Format("Налоговые и неналоговые поступления с территории в областной бюджет в разрезе по отраслям экономики\r\n по состоянию c {3} по {0}г., {1}{2}", currDate, NOTE, UnitsString, yesr);
                    measure = "sum_obl";
                    break;
                case "4":
                    ds = SqlCommon.ExecuteDataSet(qry + ",1 \r\n drop table #temp");
                    value = ChartType.BarChart;
                    caption = string.Format("Налоговые и неналоговые поступления с территории в областной бюджет в разрезе по отраслям экономики\r\n по состоянию c {3} по {0}г., {1}{2}", currDate, NOTE, UnitsString, yesr);
                    measure = "sum_obl";
                    break;
                        
            }

            // A chart is drawn only when the first result table has rows; otherwise a message is
            // written and the chart is hidden.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                //устанавливаем пути и кэши для картинок
                localPath = string.Format("{0}CACHES\\MAPCHART", UserID.TempFolder);

                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }

                // Chart images go to the user's temp folder, and #SEQNUM(100) in the URL numbers
                // the image files in sequence.
                string WebPath = string.Format("{0}\\CACHES\\MAPCHART", UserID.TempFolderWithoutPath);

                exGraph1.DeploymentScenario.ImageURL = WebPath + "/Chart_#SEQNUM(100).png";
                exGraph1.DeploymentScenario.FilePath = WebPath;
                exGraph1.ChartImagesPath = WebPath;


                exGraph1.DataSource = ds.Tables[0];
                exGraph1.JavaScriptFileName = "tortenix/ig_webchart.js";
                exGraph1.DataBind();
                // Styling runs after DataBind and uses the same table.
                InializeGraph(exGraph1, value, measure, caption, ds.Tables[0]);

            }
            else
            {
                Response.Write("Нет данных для построения диаграмм");
                exGraph1.Visible = false;
            }
		}

		/// <summary>
		/// Returns an invariant integer literal or NULL, so only digits or NULL reach the SQL text;
		/// e.g. "12" gives 12, and "" or "1a" gives NULL.
		/// </summary>
		private static string ToSqlInt(string value)
		{
			int number;
			return int.TryParse(value, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
		}

		/// <summary>
		/// Applies a fixed palette, centred title, height and per-row value labels, then sets the
		/// legend, tooltips and label renderer for either pie or bar charts.
		/// </summary>
		private void InializeGraph(Infragistics.WebUI.UltraWebChart.UltraChart exGraph, Infragistics.UltraChart.Shared.Styles.ChartType type, string columnName, string caption, DataTable dt)
		{
			//Изменяем цвета на свои
			ColorAppearance colorAppering = exGraph.ColorModel;
            colorAppering.CustomPalette = new Color[] { 	Color.Yellow, Color.Pink, Color.DarkViolet, 
														Color.Orange, Color.Green, Color.Gold, 
														Color.Blue, Color.Cyan, Color.Chocolate, 
														Color.Aquamarine, Color.Tomato, Color.Teal, 
														Color.DeepPink, Color.Firebrick, Color.Fuchsia,
                                                      Color.DarkMagenta, Color.GreenYellow, Color.Khaki, Color.Ivory, Color.MistyRose, Color.LightCoral, Color.Orchid, Color.Lime};

			exGraph.ChartType = type;
			exGraph.TitleTop.Text = caption;
			exGraph.TitleTop.HorizontalAlign = StringAlignment.Center;
			exGraph.TitleTop.Font = new Font("Arial", 10, FontStyle.Bold);

			double max = 0;
			foreach (DataRow tempRow in dt.Rows)
			{
				if (Convert.ToDouble(tempRow[columnName].ToString()) > max)
					max = Convert.ToDouble(tempRow[columnName].ToString());
			}

			// Pie charts get height 700 and all other types 800.
			if (exGraph.ChartType == ChartType.PieChart3D)
			{
				exGraph.Height = 700;
			}
			else
			{
				exGraph.Height = 800;
			}

			//формируем подписи
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				int column = dt.Columns[columnName].Ordinal;
				ChartTextAppearance textAppearance = new ChartTextAppearance();
				textAppearance.Row = i;
				textAppearance.Column = column;
				textAppearance.FontColor = Color.Black;
				textAppearance.Visible = true;
				textAppearance.ChartTextFont = new Font("Arial", 8);
				if (Convert.ToDouble(dt.Rows[i][columnName].ToString()) > max / 2)
					textAppearance.HorizontalAlign = StringAlignment.Near;
				else 
					textAppearance.HorizontalAlign = StringAlignment.Far;
				textAppearance.VerticalAlign = StringAlignment.Center;
				// Labels go into BarChart.ChartText for both chart types and show the raw cell
				// value.
				textAppearance.ItemFormatString = string.Format("{0}", dt.Rows[i][columnName]);
                exGraph.BarChart.ChartText.Add(textAppearance);
			}

			// Setting this to 0 keeps every row as its own slice instead of grouping small ones.
			exGraph.PieChart.OthersCategoryPercent = 0;

			if(exGraph.ChartType == ChartType.PieChart3D)
			{
				//Параметры круговой диаграммы
				exGraph.Legend = new LegendAppearance();
				exGraph.Legend.AlphaLevel = 0;
				exGraph.Legend.BorderColor = Color.Black;
				exGraph.Legend.BorderStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
				exGraph.Legend.BorderThickness = 1;
                exGraph.Legend.DataAssociation = ChartTypeData.RowData;
				exGraph.Legend.Location = LegendLocation.Top;
				exGraph.Legend.Visible = true;

				exGraph.Transform3D.XRotation = 63;
				exGraph.PieChart3D.BreakAllSlices = true;

                exGraph.PieChart3D.Labels.Format = PieLabelFormat.Percent;
				exGraph.PieChart3D.Labels.FormatString = "<PERCENT_VALUE:#0.00>%";

                exGraph.Tooltips.Format = TooltipStyle.Custom;
                exGraph.Tooltips.FormatString = string.Format("<LABEL>: <DATA_VALUE:0.##> {0} (<PERCENT_VALUE:#0.00>%)", unitsToolTip);

                // The table is cached so pieToolTip can turn the DATA_ROW index in the LABEL token
                // into a name.
                WBCache.Set(dt, "pieLabelForRender");
                Hashtable hashLabel = new Hashtable();
                hashLabel.Add("LABEL", new pieToolTip());

                exGraph.LabelHash = hashLabel;
			}
			else
			{
				//Параметры гистограммы
				exGraph.Axis.Y.Labels.ItemFormat = AxisItemLabelFormat.Custom;
				// The Y axis shows one label per item through MyLabelRendererVert, and X labels
				// are drawn vertically.
				exGraph.Axis.Y2.Labels.ItemFormat = AxisItemLabelFormat.None; 
				exGraph.Axis.Y.Labels.SeriesLabels.Format = AxisSeriesLabelFormat.None;
				exGraph.Axis.Y.Labels.ItemFormatString = "<LABEL>";
                exGraph.Axis.Y.Extent = 300; 
				exGraph.Axis.Y.Labels.Font = new Font("Arial", 10);
				exGraph.Axis.X.Labels.Orientation = TextOrientation.VerticalRightFacing;

                exGraph.Axis.X.MajorGridLines.Color = Color.Black;
			
				exGraph.Axis.PE.Fill = Color.FromArgb(210, 255, 210);
				exGraph.Axis.PE.FillOpacity = 255;

                exGraph.Tooltips.Format = TooltipStyle.Custom;
                exGraph.Tooltips.FormatString = string.Format("<LABEL>: <DATA_VALUE:0.##> {0}", unitsToolTip);

                Hashtable hashLabel = new Hashtable();
                hashLabel.Add("LABEL", new MyLabelRendererVert());
                exGraph.LabelHash = hashLabel;

			}
			
		}
		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

        
	}

	#region
    public class MyLabelRendererVert : Infragistics.UltraChart.Resources.IRenderLabel
    {
        public string ToString(Hashtable context)
        {
            // Returns the SERIES_LABEL entry from the chart context; a missing entry throws.
            return context["SERIES_LABEL"].ToString();
        }
    }

    public class pieToolTip : Infragistics.UltraChart.Resources.IRenderLabel
    {
        public string ToString(Hashtable Context)
        {
            try
            {
                // Reads the table cached by InializeGraph and returns the name column of row
                // DATA_ROW; any failure, such as no cached table or a row out of range, gives an
                // empty label.
                DataTable dt = WebBudget.WBCache.Get("pieLabelForRender") as DataTable;
                int datarow = Convert.ToInt32(Context["DATA_ROW"]);
                return dt.Rows[datarow]["name"].ToString();
            }
            catch (Exception e)
            {
                return "";
            }
        }
    }
    #endregion
}
