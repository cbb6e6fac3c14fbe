/*
 * Builds a touch-friendly list of report tiles for a mobile control panel. Page_Load sets the back
 * link, takes a calculation date from the query string and stores it for the user. It then renders
 * one tile per report variant found under the gate given by link, which opens
 * pda.CustomReport.aspx. When the getmapmenuforEdit procedure exists, it adds one tile per
 * map-menu entry whose link comes from GetPath. GetPath finds a prepared report file on disk for
 * the resolved colour and shifted date, falls back to the newest earlier folder that holds the
 * file, and copies it into the shared ReportFromMap folder to obtain a URL.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using WebBudget;

public partial class pda_ReportsList : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // The back link leads to one of two control panels, chosen by the user's panel type.
        if (UserID.Current.ControlPanelType == 0)
        {
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";
        }
        else
        {
            hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
        }

        // dt stays at the current time if the date parameter is missing or fails to parse, and the
        // tiles then carry today's date.
        DateTime dt = DateTime.Now;
        UserSqlDates userdates;
        // Parsing, storing the date for the session and saving it through g_adm_change_property
        // all sit in one try block. A failure at any step is only logged, and the steps after it
        // are skipped.
        try
        {
            dt = DateTime.Parse(Request.QueryString["date"]);
            userdates = UserSqlDates.Instance;
            userdates.Current = CustomDateTime.ConvertToYMD(Request.QueryString["date"], CustomDateTime.DF.DMYP);
            // Writes the converted date into the NASTR_RASH_DATE setting for the current database
            // user, whose id is read with user_id(suser_sname()).
            SqlCommon.ExecuteNonQuery(string.Format("g_adm_change_property 'NASTR_RASH_DATE','DATE_VALUE','{0}',{1}", 
                userdates.Current, SqlCommon.GetScalar("select user_id(suser_sname())")));
        }
        catch (Exception ex)
        { 
            Logger.Error("Неправильно введена расчетная дата:" + Request.QueryString["date"],ex);
            Logger.Warn("Используем текущую");
        }

        // Convert.ToInt32 yields 0 for a missing link parameter and throws on non-numeric text.
        int link = Convert.ToInt32(Request.QueryString["link"]);
        string link_s = link.ToString();
        // Picks the SQUERY_USER_VARIANT objects reached from the gate children of parent link;
        // each one becomes a tile.
        string cmd = string.Format(@"
                select ovv.link, ovv.name
                from object_var ovv,
	                (select object_var as link from gate where link in(select child_id from t_gate where parent_id={0})) ov
                where ovv.link=ov.link and ovv.object=dbo.obj_id('SQUERY_USER_VARIANT')
            ", link_s);

        DataSet ds = SqlCommon.ExecuteDataSet(cmd);
        if (ds == null || ds.Tables.Count == 0)
        {
            return;
        }

        DOC.Controls.Add(new LiteralControl("<div>"));
        foreach (DataRow row in ds.Tables[0].Rows)
        { 
            string image = "file_web.png";
            string name=(string)row["name"];
            // Icon choice is checked in order, so a name containing both keywords gets chart.png.
            if (name.ToLower().Contains("доход"))
            {
                image = "money.png";
            }
            if (name.ToLower().Contains("диаграм"))
            {
                image = "chart.png";
            }
            // Names longer than 53 characters are cut to their first 50 plus "...". A 60-character
            // name becomes 53 characters, and a name of 51 to 53 characters is kept whole.
            if (name.Length > 53)
            {
                name = name.Substring(0, 50) + "...";
            }
            // Placeholders: {0} is the date, {1} the variant link, {2} the encoded name, {3} the
            // float style and {4} the icon file.
            string stile = "<span style='{3}'><a href='pda.CustomReport.aspx?date={0}&link={1}' style='display:block;text-align:center;width:100px;height:120px'><img src='images/pda/{4}'><br />{2}</a></span>";
            string str = string.Format(stile, dt.ToShortDateString(), row["link"].ToString(), HttpUtility.HtmlEncode(name), @"float:left",image);

            DOC.Controls.Add(new LiteralControl(str));
        }

        // The second block of tiles depends on getmapmenuforEdit. Without it, the opening div is
        // closed here and the page ends with only the variant tiles.
        string procExists = SqlCommon.GetScalar("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[getmapmenuforEdit]') and OBJECTPROPERTY(id, N'IsProcedure') = 1) select 1 else select 0");
        // GetScalar returns the selected 0 or 1 as text, so the check compares with "0".
        if (procExists == "0")
        {
            DOC.Controls.Add(new LiteralControl("</div>"));
            return;
        }

        cmd = "getmapmenuforEdit";
        // Any error while reading or rendering the map-menu rows is logged, and the tiles already
        // added stay on the page.
        try
        {
            DataSet dsMenu = SqlCommon.ExecuteDataSet(cmd);
            if (dsMenu == null || dsMenu.Tables.Count == 0)
            {
                Logger.Info("getmapmenuforEdit ничего не вернул");
            }
            else
            {
                foreach (DataRow row in dsMenu.Tables[0].Rows)
                {
                    string image = "file_web.png";
                    HyperLink hl = new HyperLink();
                    string jsFunc = row["jsFunc"].ToString();
                    // Takes the text between "(" and the first comma and strips apostrophes, so
                    // "OpenReportFromOtherServer('R1',[corr])" yields "R1". The index of "(" comes
                    // from the whole string but is applied to the first comma-separated part, so
                    // "(" must come before the first comma.
                    string reportCode = jsFunc.Split(',')[0].Substring(jsFunc.IndexOf('(') + 1).Trim('\'');
                    // Passing -1 makes GetPath read the colour from select_dict_color instead of
                    // the map cache; an empty result leaves the tile with no target.
                    hl.NavigateUrl = GetPath(reportCode, -1);
                    hl.Target = "blank";
                    hl.Text = (string)row["note"];
                    string name = hl.Text;
                    if (name.ToLower().Contains("доход"))
                    {
                        image = "money.png";
                    }
                    if (name.ToLower().Contains("диаграм"))
                    {
                        image = "chart.png";
                    }
                    if (name.Length > 53)
                    {
                        name = name.Substring(0, 50) + "...";
                    }
                    string stile = "<span style='{2}'><a href='{0}' target='_blank' style='display:block;text-align:center;width:100px;height:120px'><img src='images/pda/{3}'><br />{1}</a></span>";
                    string str = string.Format(stile, hl.NavigateUrl, HttpUtility.HtmlEncode(name), @"float:left", image);

                    DOC.Controls.Add(new LiteralControl(str));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message);
        }

        DOC.Controls.Add(new LiteralControl("</div>"));
    }
    /// <summary>
    /// Returns a virtual URL to a copied report file, or an empty string when the colour, the
    /// setting, the folder, the file or the copy cannot be resolved.
    /// </summary>
    public string GetPath(string reportCode, int corr)
    {
        int cvetid = 0;

        // For a real corr, the colour is found by reverse lookup in the map cache's
        // colour-to-correspondent table, taking the first key whose value equals corr.
        if (corr != -1)
        {
            Maps COMap = (WBCache.Get("Map") as Maps);
            Hashtable hs = COMap.GetColorToCorr;
            foreach (DictionaryEntry entr in hs)
            {
                if (Convert.ToInt32(entr.Value) == corr)
                {
                    cvetid = Convert.ToInt32(entr.Key);
                    break;
                }
            }
        }
        else
        {
            DataSet ds = SqlCommon.ExecuteDataSet("select_dict_color");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count>0)
            {
                cvetid=Convert.ToInt32(ds.Tables[0].Rows[0]["color"]);
            }
        }

        // A colour of 0 is treated as not found. This covers a missing cache match and an empty
        // select_dict_color result.
        if (cvetid == 0)
        {
            Logger.Debug("Получение пути.Цвет не найден.Corr=" + corr);
            return "";
        }

        Logger.Debug("Получение пути.Цвет=" + cvetid);
        string reportPath = "";

        // The NASTR_ADE_POSTPROCESS setting must contain "ade_save_prort(" and a quoted base path;
        // otherwise an empty path is returned.
        string s = SqlCommon.GetScalar("select dbo.get_val('NASTR_ADE_POSTPROCESS','CHAR_VALUE',0)");
        if ((s == null) || (s.IndexOf("ade_save_prort(") < 0))
        {
            if (s == null)
                s = "null";
            Logger.Debug("Получение пути.Некорректное значение настройки.Настройка=" + s);
            return reportPath;
        }
        Logger.Debug("Получение пути.Настройка=" + s);

        // The base path is the text between the first and last apostrophe. For example,
        // "x('\a\b\')" gives f = 3 and l = 9, and after trimming the backslashes the path is
        // "a\b".
        int f = s.IndexOf("'") + 1;
        int l = s.LastIndexOf("'");

        if (l <= f)
        {
            Logger.Debug("Получение пути.Некорректное значение настройки.Позиция1 = " + f + ".Позиция2 = " + l);
            return reportPath;
        }

        string p = s.Substring(f, l - f).Trim('\\');
        Logger.Debug("Получение пути.Путь начальный=" + p);

        // The expected folder date is the user's stored current date shifted by
        // ReportFromMapDiffDays. Its ConvertToYMD form names the dated subfolder under
        // base\colour.
        DateTime curDate = Convert.ToDateTime(CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD));
        DateTime repts = curDate.AddDays(UserID.Current.ReportFromMapDiffDays);
        p = p + "\\" + cvetid + "\\" + CustomDateTime.ConvertToYMD(repts) + "\\";
        Logger.Debug("Получение пути.Путь полный=" + p);

        // The file name is read from the mapmenu entry whose JSFunc matches the report code in the
        // OpenReportFromOtherServer pattern, with apostrophes in the code doubled.
        string reportName = (SqlCommon.GetScalar(string.Format("select path from mapmenu where JSFunc='OpenReportFromOtherServer(''{0}'',[corr])'", (reportCode ?? "").Replace("'", "''"))) ?? "").Trim();
       
        reportPath = p + reportName;

        Logger.Debug("Получение пути.Путь к файлу=" + reportPath);

        try
        {
            FileInfo fi = new FileInfo(reportPath);
            // When the file is missing from the expected folder, every dated subfolder of
            // base\colour is scanned instead.
            if (!fi.Exists)
            {
                Logger.Debug("Получение пути.Файл по пути: " + reportPath + " отсутствует.Ищем в предыдущих папках");

                DirectoryInfo di = new DirectoryInfo(s.Substring(f, l - f).Trim('\\') + "\\" + cvetid);
                if (!di.Exists)
                {
                    return "";
                }
                DirectoryInfo[] diArr = di.GetDirectories();

                Logger.Debug(string.Format("Существует {0} возможных директорий", diArr.Length));

                string findDir = "";
                foreach (DirectoryInfo dir in diArr)
                {
                    fi = new FileInfo(dir.FullName + "\\" + reportName);
                    Logger.Debug("Ищем по пути: " + fi.FullName);
                    if (fi.Exists)
                    {
                        Logger.Debug("Файл существует");
                        // Keeps the largest folder name that still holds the file and is not later
                        // than the expected date folder. Folder names are compared as strings, so
                        // this works only while they use a fixed-width year-month-day form.
                        if ((string.Compare(dir.Name, findDir) > 0) && (string.Compare(dir.Name, CustomDateTime.ConvertToYMD(repts)) <= 0))
                        {
                            findDir = dir.Name;
                            Logger.Debug("Файл подходит");
                        }
                        else
                        {
                            if (string.Compare(dir.Name, findDir) <= 0)
                                Logger.Debug("Каталог не новее, чем ранее найденный");
                            if (string.Compare(dir.Name, CustomDateTime.ConvertToYMD(repts)) > 0)
                                Logger.Debug("Каталог новее, чем должен быть");
                        }
                    }
                    else
                    {
                        Logger.Debug("Файл отсутствует");
                    }
                }

                // An empty findDir means no folder up to the expected date held the file, so no
                // report link is produced.
                if (findDir != "")
                {
                    p = s.Substring(f, l - f).Trim('\\') + "\\" + cvetid + "\\" + findDir + "\\";
                    reportPath = p + reportName;

                    fi = new FileInfo(reportPath);

                    Logger.Debug("Получение пути.Файл найден по пути: " + reportPath);
                }
                else
                {
                    return "";
                }
            }

            try
            {
                // Copies the file into the shared ReportFromMap folder, overwriting any earlier
                // copy with the same name, and returns the matching virtual path for the browser.
                fi.CopyTo(PathProvider.Current.MapCommonPhisical("ReportFromMap") + "\\" + reportName, true);
                reportPath = PathProvider.Current.MapCommonVirtual("ReportFromMap") + "/" + reportName;
            }
            catch (Exception copyError)
            {
                // A failed copy yields an empty path; the method still finishes normally.
                reportPath = "";
                Logger.Error(string.Format("Ошибка копирования отчета ADE. Исходный путь:{0}. Результирующая папка:{1}", fi.FullName, PathProvider.Current.MapPhisical("ReportFromMap") + "\\" + reportName), copyError);
            }

        }
        catch (Exception findError)
        {
            // Errors during the lookup, such as an invalid path or a directory access failure, are
            // logged and also yield an empty path.
            Logger.Error(string.Format("Ошибка при поиске отчета ADE. Исходный путь:{0}", reportPath), findError);
            reportPath = "";
        }

        return reportPath;
    }

}
