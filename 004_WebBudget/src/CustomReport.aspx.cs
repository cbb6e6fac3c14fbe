/*
 * Renders a saved report chosen by the "link" query parameter for a date, either as an HTML table
 * report or as a chart. Page_Load first reads the date, the link and the screen-size cookies. It
 * then runs m_exec_squery_var and takes the control columns TYPE_D, TITLE_D and SIZE_D from the
 * first row, removing them from the data. A TABLE type goes to GetTableReport, which loads a
 * template from the database or from a file, generates HTML with Repmaker and returns the path to
 * redirect to. Other types configure UltraChart1 and bind the data after numerically empty columns
 * are dropped.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using WebBudget;

public partial class pda_CustomReport : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Label lblTitle;
    protected Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
    protected System.Web.UI.WebControls.PlaceHolder DOC;
    protected System.Web.UI.WebControls.HyperLink Back;


    #region ScrWidth & ScrHeight
    /// <summary>
    /// Default screen size used when the cookies are absent; cookie values are clamped to 200–2000
    /// for width and 250–2000 for height.
    /// </summary>
    private int ScrWidth = 240;
    private int ScrHeight = 260;
    #endregion
    #region browser
    /// <summary>
    /// Filled from the "Browser" cookie; only checked in GetTableReport, where an Opera/9 value
    /// doubles the width.
    /// </summary>
    private string browser = "";
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        DateTime date = DateTime.Now;
        int link = 0;
        try
        {
            // Without a "Browser" cookie the browser name stays empty and the default 240x260 size is kept.
            browser = Request.Cookies["Browser"] != null ? Request.Cookies["Browser"].Value : "";

            // An unparsable date is logged and the current time is kept.
            try
            {
                if (Request.QueryString["date"] != null)
                    date = Convert.ToDateTime(Request.QueryString["date"]);
            }
            catch (Exception exp)
            {
                Logger.Error("Неправильно введена расчетная дата:" + Request.QueryString["date"], exp);
                Logger.Warn("Используем текущую");
            }

            // A missing "link" converts to 0.
            link = Convert.ToInt32(Request.QueryString["link"]);
            if (Request.Browser.Cookies)
            {
                Logger.Info("Браузер:" + browser);
                if (Request.Cookies["ScrWidth"] != null)
                {
                    Logger.Info("Ширина экрана:" + Request.Cookies["ScrWidth"].Value);
                    ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                    // For example, a width cookie of 150 becomes 200 and one of 3000 becomes 2000.
                    if (ScrWidth < 200)
                        ScrWidth = 200;
                    if (ScrWidth > 2000)
                        ScrWidth = 2000;
                }
                if (Request.Cookies["ScrHeight"] != null)
                {
                    Logger.Info("Высота экрана:" + Request.Cookies["ScrHeight"].Value);
                    ScrHeight = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                    if (ScrHeight < 250)
                        ScrHeight = 250;
                    if (ScrHeight > 2000)
                        ScrHeight = 2000;
                }
            }
            else
                WebBudget.Logger.Warn("Запрещены куки. Невозможно определить размер.");
        }
        catch (Exception exp)
        {
            // Any other parameter error is logged and the page continues with the values set so
            // far.
            Logger.Error("Ошибка при чтении параметров запроса", exp);
        }


        // The title is read from the first row without checking, so an unknown link makes the
        // indexing throw.
        string query = string.Format("select name from object_var where link='{0}'", link.ToString());
        DataSet ds = SqlCommon.ExecuteDataSet(query);
        lblTitle.Text = ds.Tables[0].Rows[0][0].ToString();
        Back.NavigateUrl = "pda.ReportsList.aspx?date=" + date.ToShortDateString();

        // The date goes in YMD form inside a parameter string, where the quotes are doubled for
        // the nested literal.
        query = string.Format("execute m_exec_squery_var {0},'','', '@dDate=''{1}'''", link.ToString(), WebBudget.CustomDateTime.ConvertToYMD(date));
        ds = SqlCommon.ExecuteDataSet(query);
        // With no data a message is shown, the chart is hidden and processing stops.
        if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
        {
            DOC.Controls.Add(new LiteralControl("Нет данных"));
            UltraChart1.Visible = false;
            return;
        }
        /* определение параметров отчета */
        string type = "";
        string title = "";
        int size = 50;
        try
        {
            // Control values come from the first row only. Each control column is removed after
            // reading so it is neither plotted nor passed to the report generator.
            if (ds.Tables[0].Columns.Contains("TYPE_D"))
            {
                type = ds.Tables[0].Rows[0]["TYPE_D"].ToString().Trim();
                ds.Tables[0].Columns.Remove("TYPE_D");
            }

            if (ds.Tables[0].Columns.Contains("TITLE_D"))
            {
                title = ds.Tables[0].Rows[0]["TITLE_D"].ToString().Trim();
                ds.Tables[0].Columns.Remove("TITLE_D");
            }

            if (ds.Tables[0].Columns.Contains("SIZE_D"))
            {
                size = Convert.ToInt32(ds.Tables[0].Rows[0]["SIZE_D"].ToString().Trim());
                ds.Tables[0].Columns.Remove("SIZE_D");
            }


            // A failure here, such as a non-integer SIZE_D, is ignored. Columns removed before the
            // failure stay removed, and the defaults apply to the rest.
            UltraChart1.Transform3D.Scale = size;
            if (!string.IsNullOrEmpty(title))
                UltraChart1.TitleTop.Text = title;
        }
        catch (Exception exp)
        {
        }
        if (type == "")
            type = "TABLE";

        // The TABLE match ignores case. Response.Redirect(string) ends the response, so the chart
        // code below does not run for table reports. On failure, the cached message gets an error
        // prefix and the user is sent to Message.aspx.
        if (type.ToUpper() == "TABLE")
        {
            string url = GetTableReport(ds, link);
            if (url != null)
            {
                Response.Redirect(url);
            }
            else
            {
                WebBudget.WBCache.Set("Ошибка формирования отчета.\n" + WebBudget.WBCache.Get("Message"), "Message");
                WebBudget.WBCache.Set("0", "MessageFormClosed");
                Response.Redirect("Message.aspx");
            }
        }

        // Size is capped at 640×500, then margins are subtracted: the defaults 240×260 give
        // 210×220.
        UltraChart1.Width = (ScrWidth > 640 ? 640 : ScrWidth) - 30;
        UltraChart1.Height = (ScrHeight > 500 ? 500 : ScrHeight) - 40;

        // This match is case-sensitive. "KSLinear" becomes a column chart without a legend; any
        // other name must equal a ChartType member exactly, or the chart keeps its current type.
        switch (type)
        {
            case "KSLinear":
                UltraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
                UltraChart1.Legend.Visible = false;
                UltraChart1.ColumnChart.NullHandling = Infragistics.UltraChart.Shared.Styles.NullHandling.DontPlot;
                UltraChart1.Axis.X.Extent = 50; //ширина цветового поля по оси X
                UltraChart1.Axis.Y.Extent = 20; //ширина по оси Y
                break;
            default:
                if (!Enum.IsDefined(typeof(Infragistics.UltraChart.Shared.Styles.ChartType), type))
                    break;
                UltraChart1.ChartType = (Infragistics.UltraChart.Shared.Styles.ChartType)Enum.Parse(typeof(Infragistics.UltraChart.Shared.Styles.ChartType), type);
                UltraChart1.Axis.X.Labels.Visible = false;
                break;
        }

        // Columns are walked from last to first so RemoveAt does not shift indexes still to be
        // visited. A column is kept only if a non-zero numeric value appears before any value that
        // fails to convert. For example, 0, 3 is kept, but 0, "abc", 5 or a DBNull before any
        // non-zero value removes the column.
        int i = ds.Tables[0].Columns.Count;

            while ((i = i - 1) >= 0)
            {
                bool RemoveMe = true;
                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                {
                    object element = ds.Tables[0].Rows[j][i];
                    try
                    {
                        if ((element != null) && (Convert.ToDouble(element) != 0)) { RemoveMe = false; break; }
                    }
                    catch (Exception exp) { RemoveMe = true; break; }
                }
                if (RemoveMe)
                    ds.Tables[0].Columns.RemoveAt(i);
            }

        UltraChart1.Data.DataSource = ds.Tables[0];

        UltraChart1.Data.DataBind();
    }

    /// <summary>
    /// Returns the virtual path of the generated HTML report, or null. On null, the error text may
    /// have been put into WBCache under "Message" and written to the response.
    /// </summary>
    private string GetTableReport(DataSet ds, int link)
    {
        string repNum = WebBudget.SqlCommon.GetScalar(string.Format("select link_self from object_var where link={0}", link));
        // Always passed as null to CalcTemplName.
        string program_revison = null;
        System.Data.SqlClient.SqlConnection con = WebBudget.SqlCommon.NewSqlConnection();
        Allabex.Repmaker.Repmaker r = new Allabex.Repmaker.Repmaker();

        DataTable repNastr = WebBudget.NewLib.getRepNastr(link.ToString(), "0", "", "", "", "", "", "");
        String templName = WebBudget.NewLib.CalcTemplName(repNum, "0", program_revison, repNastr);

        DataSet templ = new DataSet();
        try
        {
            Logger.Debug("Получение шаблона из базы");

            // Quotes in the template name are doubled for the SQL literal; a null name yields an
            // empty literal.
            templ = SqlCommon.ExecuteDataSet(con, "exec m_get_shabl_prop '" + (templName == null ? null : templName.Replace("'", "''")) + "'");
        }
        catch (Exception exp)
        {
            Logger.Warn("Ошибка при получении шаблона из базы " + exp.Message);
        }


        // When the database returns no template tables, the file of that name in the user's report
        // directory is converted instead. Read errors are logged and rethrown, while a null
        // conversion result is only logged.
        if (templ.Tables.Count == 0) //нет такого шаблона
        {
            try
            {
                Logger.Debug("Получение шаблона из файла " + WebBudget.UserID.Current.ReportDir.TrimEnd('\\') + "\\" + templName);
                Allabex.CellConvert.CellConvert cc = new Allabex.CellConvert.CellConvert();
                templ = cc.ConvertToDataSet(WebBudget.UserID.Current.ReportDir.TrimEnd('\\') + "\\" + templName);
                if (templ == null)
                    Logger.Error(String.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}", cc.ErrorsCount, cc.Errors));
            }
            catch (Exception exp)
            {
                Logger.Error(String.Format("Ошибка при чтении шаблона из файла {0} в датасет", WebBudget.UserID.Current.ReportDir.TrimEnd('\\') + "\\" + templName), exp);
                throw exp;
            }
        }

        //на выходе будет именно HTML
        string virtdir = WebBudget.PathProvider.Current.MapVirtualRepGen(false); //виртуальный каталог
        string phisicalPath = WebBudget.PathProvider.Current.MapPhisicalRepGen(false);

        Logger.Debug("Формат генерируемых отчётов - HTML.");

        r.reportType = 4;
        r.HTML_settings.DocumentTitle = lblTitle.Text;
        r.HTML_settings.ScalableWidth = 100;
        // An Opera/9 browser doubles the width given to the generator, for example 240 becomes
        // 480.
        if (browser.Contains("Opera/9"))
            ScrWidth *= 2;
        r.HTML_settings.ScreenWidth = ScrWidth;
        Logger.Info("Ширина отчета:" + ScrWidth);

        List<string> outfilename;
        try
        {
            // On failure, the generator protocol is logged, written to the response and cached as
            // the message, and null is returned.
            outfilename = r.ReportGenerate(templ, ds, repNastr, phisicalPath,
                    virtdir, templName);
        }
        catch (Exception exp)
        {
            Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.", phisicalPath, virtdir), exp);
            Logger.Error("Протокол:" + r.protocol);
            Response.Write(r.protocol.ToString());
            WBCache.Set(r.protocol.ToString(), "Message");
            return null;
        }

        // With several output files the response is cleared and a notice is written. The loop
        // returns on its first pass, so only the first file's path is returned, mapped to the
        // virtual directory with forward slashes.
        if (outfilename.Count > 1)
        {
            // токма головная!
            Response.Clear();
            Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
            int i = 0;
            foreach (string p in outfilename)
            {
                i++;
                string newfilename = p.Replace(phisicalPath, virtdir).Replace('\\', '/');
                return newfilename;
            }
        }
        else  //одиночный файл, отправим ссылку в Результат
        {
            // A single result beginning with "#" is an error code: its message is written and
            // cached, and null is returned. Otherwise the physical prefix is replaced by the
            // virtual directory.
            string virtualPath = outfilename[0];
            if (virtualPath.StartsWith("#"))
            {
                Response.Write(r.getErrorMessage(virtualPath));
                WebBudget.WBCache.Set(r.getErrorMessage(virtualPath), "Message");
            }
            else
                return virtualPath.Replace(phisicalPath, virtdir);
        }
        return null;
    }
}
