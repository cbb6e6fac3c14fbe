/*
 * Draws a date-by-date chart of one budget figure for a small screen, with links to switch chart
 * style and period. Page_Load reads the reference date, screen-size cookies, chart style (ct) and
 * period (per). It stops without drawing if the period or type is invalid; otherwise it sizes the
 * chart, calls BuildDiagram and adds the links. BuildDiagram lists the documents in the period,
 * fetches each one's details and binds a single-row table with one column per date plus a Label
 * column.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.UltraChart.Shared.Styles;

public partial class pda_Diagram : System.Web.UI.Page
    {
        /// <summary>
        /// Reference date that ends the charted period; now unless the date query value replaces
        /// it.
        /// </summary>
        DateTime curr;
        /// <summary>
        /// Period length in months (pM) or days (pD); after parsing only one of them is non-zero.
        /// </summary>
        int pM;
        int pD;
        /// <summary>
        /// Selected figure key; also the column read from each document's detail row.
        /// </summary>
        string type;
        Hashtable types;
        /// <summary>
        /// The keys are the only accepted type values; each caption becomes the page title and the
        /// chart's row label.
        /// </summary>
        public pda_Diagram()
        {
            // типы
            types = new Hashtable();

            types["s_f_in1"] = "Остаток на начало дня";
            types["s_f_out"] = "Остаток на конец дня";
            types["s_inctgt"] = "Сумма доходов за день (субсидии и субвенции)";
            types["s_incoth"] = "Сумма иных поступлений";
            types["s_exp"] = "Сумма выплат";
            types["s_incu"] = "Сумма неклассифицированных поступлений";
            types["s_ofr"] = "Сумма ОФР";
            types["s_in"] = "Остаток средств на начало дня";
            types["s_inc"] = "Зачислено на счет";
            types["s_a_exp"] = "Списано со счета";
            types["s_out"] = "Остаток средств на конец дня";
            types["g_f_in1"] = "Остаток на начало дня";
            types["g_m_in1"] = "Остаток на начало дня денеж. ср-в";
            types["g_inc1"] = "Поступления, всего.";
            types["g_s_inc1"] = "Поступления, субсидии и субвенции";
            types["g_exp1"] = "Выплаты, всего";
            types["g_s_exp1"] = "Выплаты, субсидии и субвенции";
            types["g_s_lim1"] = "Предельные объемы финансирования (субвенции)";
            types["g_o_lim1"] = "Предельные объемы финансирования (другое)";
            types["g_f_out1"] = "Остаток на конец дня";
            types["g_m_out1"] = "Остаток на конец дня денеж. ср-в";
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebBudget.UserID.Current.ControlPanelType == 0)
            {
                hlBack.NavigateUrl = "pda.ControlPanel.aspx";
            }
            else
            {
                hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
            }
            // точка отсчета дат
            curr = DateTime.Now;
            int width = 240;
            int height = 260;
            int ct = 0;
            // Any parse error is swallowed, leaving later values at their defaults: a malformed
            // date throws before the cookies and ct are read, giving 240x260 and a column chart.
            try
            {
                if (Request.QueryString["date"] != null)
                    curr = Convert.ToDateTime(Request.QueryString["date"]);
                if (Request.Browser.Cookies)
                {
                    if (Request.Cookies["ScrWidth"] != null)
                    {
                        width = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                        if (width < 200) width = 200;
                        if (width > 2000) width = 2000;
                    }
                    if (Request.Cookies["ScrHeight"] != null)
                    {
                        height = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                        if (height < 250) height = 250;
                        if (height > 2000) height = 2000;
                    }
                }
                // Convert.ToInt32 returns 0 for a missing ct, so only ct=1 selects the area chart.
                ct = Convert.ToInt32(Request.QueryString["ct"]);
            }
            catch (Exception)
            {
            }
            if (ct == 1)
                UltraChart1.ChartType = ChartType.AreaChart;
            else
                UltraChart1.ChartType = ChartType.ColumnChart;
            UltraChart1.Axis.Y.Labels.ItemFormat = Infragistics.UltraChart.Shared.Styles.AxisItemLabelFormat.CustomDouble;
            // Each comma before the decimal point divides by 1000, so 12,345,678 is shown as
            // 12.35.
            UltraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:#,##0,,.00>";
            
            pD = 7;
            pM = 0;
            try
            {
                // A D after the first character selects days, so "7D" gives 7 days and "3M" gives
                // 3 months. A missing per throws and keeps the 7-day default. "D" alone zeroes pD
                // and then fails to parse as months, so the check below rejects it.
                if (Request.QueryString["per"].LastIndexOf('D') > 0)
                {
                    pD = Convert.ToInt32(Request.QueryString["per"].Replace("D", ""));
                    pM = 0;
                }
                else
                {
                    pD = 0;
                    pM = Convert.ToInt32(Request.QueryString["per"].Replace("M", ""));
                }
            }
            catch (Exception)
            {
            }
            // Accepts up to 12 months or 100 days, not both zero; otherwise the page renders
            // without chart or links.
            if (pM < 0 || pM > 12 || pD < 0 || pD > 100 || (pD == 0 && pM == 0))
                return;

            // Trimmed and lowercased to match the keys; an unknown key stops the page here.
            type = Request.QueryString["type"].ToString().Trim().ToLower();
            if (!types.ContainsKey(type)) return; 

            lblTitle.Text = (string)types[type];
            // Capped at 640x500 before margins; a 1024x768 screen gives 610x460.
            UltraChart1.Width = ((width>640?640:width)-30);
            UltraChart1.Height = ((height>500?500:height)-40);

            // отрисовка
            BuildDiagram();

            // нижние кнопки
            HyperLink hl = new HyperLink();
            if (ct == 0)
            {
                ctypes.Controls.Add(new LiteralControl("<span class='per_curr'>Столбчатая диаграмма</span>"));
                hl = new HyperLink();
                // The switch link keeps the raw date and per query values and flips only ct.
                hl.NavigateUrl = string.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], Request.QueryString["per"], type, 1);
                hl.CssClass = "per_link";
                hl.Text = "График";
                ctypes.Controls.Add(hl);
            } 
            else
            {
                hl.NavigateUrl = string.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], Request.QueryString["per"], type, 0);
                hl.CssClass = "per_link";
                hl.Text = "Столбчатая";
                ctypes.Controls.Add(hl);
                ctypes.Controls.Add(new LiteralControl("<span class='per_curr'>График</span>"));
            }
            // Each pair is {months, days}: {0,7} becomes "7D" and {n,0} becomes "nM". The pair
            // equal to the current pM and pD shows as plain text, so a period such as 14D has no
            // highlighted entry.
            foreach (object[] val in new object[][] { new object[]{0,7}, new object[]{1,0,},
                new object[]{2,0}, new object[]{3, 0}, new object[]{6, 0}, new object[]{12, 0}})
            {
                string s = "";
                if ((int)val[0] == 0)
                    s = val[1].ToString() + "D";
                else
                    s = val[0].ToString() + "M";
                string url = string.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], s, type, ct);
                if ((int)val[0] == pM && (int)val[1] == pD)
                {
                    pers.Controls.Add(new LiteralControl("<span class='per_curr'>" + s + "</span>"));
                }
                else
                {
                    hl = new HyperLink();
                    hl.NavigateUrl = url;
                    hl.CssClass = "per_link";
                    hl.Text = s;
                    pers.Controls.Add(hl);
                }
            }
        }
        private void BuildDiagram()
        {
            string dB = "";
            string dE = "";
            WebBudget.UserSqlDates d = WebBudget.UserSqlDates.Instance;
            // Start is curr minus pM months, then minus pD days; per=7D starts seven days before
            // curr.
            DateTime dBeg = curr.AddMonths(-pM);
            dBeg = dBeg.AddDays(-pD);
            // The short-date strings follow the server culture and are passed to ConvertToYMD as
            // DMYP.
            dB = dBeg.ToShortDateString();
            dE = curr.ToShortDateString();
            String sql ;
            if (WebBudget.UserID.Current.ControlPanelType == 0)//ОБЫЧНЫЙ ВВОД
            {
                // Filters R1.DATE between the two dates in yyyymmdd form (style 112) and
                // R1.cbaccount on the main_acc setting. An empty setting matches every account.
                sql = string.Format(
             @"Declare @cWhere varchar(200)
              Declare @dDateBegin datetime
              Declare @dDateEnd datetime
              set @dDateBegin = convert(datetime,'{0}')
              set @dDateEnd = convert(datetime,'{1}')
              select @cWhere = ' (R1.cbaccount=''{2}'' OR ''{2}''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
              exec D0512884_SELECT @cWhere_Add = @cWhere",
                    WebBudget.CustomDateTime.ConvertToYMD(dB, WebBudget.CustomDateTime.DF.DMYP), WebBudget.CustomDateTime.ConvertToYMD(dE, WebBudget.CustomDateTime.DF.DMYP), System.Configuration.ConfigurationManager.AppSettings["main_acc"]);
            }
            else
            {
                // Links of DOCUMENTS_0531775 records in the range are registered in sys_link under
                // a fresh RID, listed by dbo.list for that RID, and then removed with
                // sys_link_delete.
                sql = string.Format(
            @"declare @RID uniqueidentifier, @DOCUMENTS_0531775 int
            set @DOCUMENTS_0531775 = dbo.obj_id('DOCUMENTS_0531775')
            set @RID=newid()
            insert dbo.sys_link(RID,link)

            select @RID,link
            from dbo.rem1 where object = @DOCUMENTS_0531775 and date between '{0}' AND '{1}'

            exec dbo.list @cObjCode = 'DOCUMENTS_0531775', @RID = @RID

            exec sys_link_delete @RID=@RID",
                    WebBudget.CustomDateTime.ConvertToYMD(dB, WebBudget.CustomDateTime.DF.DMYP), WebBudget.CustomDateTime.ConvertToYMD(dE, WebBudget.CustomDateTime.DF.DMYP));
            }
            // An empty result returns without binding the chart.
            DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(sql);
            // проверка есть ли данные
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // добываем данные для рисовашки
            DataTable dt = new DataTable();
            // One slot per listed document plus a final slot for the caption.
            object[] newrow = new object[ds.Tables[0].Rows.Count + 1];

            // Sorted by date ascending so the chart runs oldest to newest.
            DataRow[] dra = ds.Tables[0].Select("", "date asc");
            // Each document becomes a column named by its short date; a repeated name is rejected
            // by the column collection, so at most one document per date is expected.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                //Col name
                dt.Columns.Add(Convert.ToDateTime(dra[i]["date"]).ToShortDateString(), Type.GetType("System.Int64"));

                // Значение
                if (WebBudget.UserID.Current.ControlPanelType == 0)
                {
                    sql = string.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}", dra[i]["link"]);
                    
                }
                else
                {
                    sql = string.Format("EXEC [dbo].[EDIT] @Link = {0}, @ObjCode = 'DOCUMENTS_0531775'", dra[i]["link"]);    
                }
                DataSet dsloc = WebBudget.SqlCommon.ExecuteDataSet(sql);
                // The value comes from the first detail row's column named by type.
                newrow[i] = dsloc.Tables[0].Rows[0][type];
            }

            // надпись графика
            dt.Columns.Add("Label", Type.GetType("System.String"));
            newrow[ds.Tables[0].Rows.Count] = types[type];

            // новый ряд
            dt.Rows.Add(newrow);

            // The table is also stored in WBCache under "TableForRender".
            WebBudget.WBCache.Set(dt, "TableForRender");//помещаем данные в кэш

            // set the datasource
            UltraChart1.DataSource = dt;
            UltraChart1.DataBind();
        }
        protected void DropDownListSelect_SelectedIndexChanged(object sender, EventArgs e)
        { 
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
        }
    }
