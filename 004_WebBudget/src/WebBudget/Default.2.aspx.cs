/*
 * Renders a map page with a clickable region image and a grid of map data, and exposes AJAX
 * methods that the page's client script calls with pixel coordinates. Page_Load builds a Maps
 * object once and stores it in WBCache under "Map". The AJAX methods and the grid layout handler
 * read it back from there, so the page must load before those calls. A pixel coordinate becomes a
 * colour through the map's pixel array, and that colour is looked up in the colour-to-corr table
 * to pick a region. GetRaionInfo caches info text and a time stamp per colour in WBCache,
 * SetNewPeriod resets those stamps, and GetPathReport finds a report file on disk and copies it to
 * a virtual folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	public partial class FormMaps : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.ImageButton imDate;
        protected System.Web.UI.WebControls.Label lbDate;
        protected System.Web.UI.WebControls.ImageButton btPlanD;
        protected System.Web.UI.WebControls.ImageButton btPlanR;
        protected System.Web.UI.WebControls.ImageButton btInpayments;
        protected System.Web.UI.WebControls.ImageButton btMonitoring;
        protected System.Web.UI.WebControls.ImageButton btSettings;
        protected System.Web.UI.WebControls.ImageButton btExit;
        protected System.Web.UI.WebControls.Label NameMap;
        protected System.Web.UI.WebControls.Image MapImg;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
        protected System.Web.UI.WebControls.Label KoordXY;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// Runs on each request: it checks map access, wires the client handlers, loads or reuses
		/// the cached map, binds the grid, and passes the user's date period to the map and to
		/// hidden fields.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Turns off response caching so the browser fetches the page again rather than showing
            // a stored copy with old dates and hidden fields.
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			
			// Registers this page type so that its AjaxMethod members can be called from client
			// script.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormMaps));
			// Users without map access get an exception here, so none of the setup below runs for
			// them.
			if (!UserID.Current.MapEnabled)
			{
				Logger.Error("Запрещен доступ для работы с 'АРМ руководителя'.");
				throw new Exception("Запрещен доступ для работы с 'АРМ руководителя'.");
			}
            // The hfCoord hidden field starts as "-1;-1", which lies outside every valid pixel
            // index of the map array.
            string _nameHiddenField = "hfCoord";
            string _valueHiddenField = "-1;-1";
            this.ClientScript.RegisterHiddenField(_nameHiddenField, _valueHiddenField);
            // Hides the inpayments button when the database has no object named stat. A null
            // result is treated the same as 0.
            string valTest = SqlCommon.GetScalar("if(object_id('stat')is null)select 0 else select 1");
            if (valTest == null || valTest.Trim() == "0")
                this.btInpayments.Visible = false;
            UserSqlDates usd = UserSqlDates.Instance;

            // Injects a script that replaces the context menu with showmenuNew in browsers that
            // expose document.all and window.print.
            Label2.Text = @"<script language=""JavaScript1.2""> if (document.all && window.print) { document.oncontextmenu = showmenuNew; }</script> ";

            #region Points
            // Sends the image's click, move and leave events to client functions. Each handler
            // returns false so that the image does not post back.
            MapImg.Attributes["onclick"] = "MapsClick(); return false;";
            MapImg.Attributes["onmousemove"] = "MapsMouseMove(); return false;";
            MapImg.Attributes["onmouseout"] = "MapsMouseOut(); return false;";
            #endregion
            #region Settings
            btSettings.Attributes["onclick"] = "MakeSettings_Map(); return false;";
            btExit.Attributes["onclick"] = "document.location='ControlPanel.aspx'; return false;";

            // Both chart buttons call the same client opener, with 0 or 1 as the argument. The
            // inpayments opener is called with -1.
            btPlanD.Attributes["onclick"] = "OpenFormPlanChart(0); return false;";
            btPlanR.Attributes["onclick"] = "OpenFormPlanChart(1); return false;";
            btInpayments.Attributes["onclick"] = "OpenFormInpayments(-1); return false;";
            btMonitoring.Attributes["onclick"] = "OpenFormMonitoring(); return false;";
            #endregion

            Maps map;
            // Reuses the Maps object already stored in WBCache, so MAP_1 is built only when the
            // entry is absent. Every AJAX method below reads this entry.
            if (WBCache.Get("Map") != null)
            {
                map = WBCache.Get("Map") as Maps;
            }
            else
            {
                string nameMap = "MAP_1";
                map = new Maps(nameMap);
                 WBCache.Set(map, "Map");
            }

            NameMap.Text = map.TitleRegion;
            MapImg.ImageUrl = map.PathClient;
            KoordXY.Text = "X:0  Y:0";

            // Binds the grid to the map's data. Column visibility, order and captions are set
            // separately in uwg_InitializeLayout.
            uwg.DataSource = map.GetGridData;
            uwg.DataBind();
            uwg.DisplayLayout.RowHeightDefault = new Unit(20);
            uwg.DisplayLayout.JavaScriptFileName = "ks_scripts/ig_WebGrid.js";
            uwg.DisplayLayout.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            uwg.DisplayLayout.SelectTypeColDefault = Infragistics.WebUI.UltraWebGrid.SelectType.None;
            uwg.DisplayLayout.SelectTypeRowDefault = Infragistics.WebUI.UltraWebGrid.SelectType.Extended;
            uwg.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
            uwg.DisplayLayout.CellClickActionDefault = Infragistics.WebUI.UltraWebGrid.CellClickAction.CellSelect;
            uwg.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.Yes;
            uwg.DisplayLayout.AllowDeleteDefault = Infragistics.WebUI.UltraWebGrid.AllowDelete.Yes;
            uwg.DisplayLayout.AllowAddNewDefault = Infragistics.WebUI.UltraWebGrid.AllowAddNew.Yes;
            uwg.DisplayLayout.AllowSortingDefault = Infragistics.WebUI.UltraWebGrid.AllowSorting.Yes;
            uwg.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
            uwg.DisplayLayout.TableLayout = Infragistics.WebUI.UltraWebGrid.TableLayout.Fixed;
            // Double-clicking a cell calls the client function CellClick, and a change of cell
            // calls CellOneClick.
            uwg.DisplayLayout.ClientSideEvents.DblClickHandler = @"CellClick";
            uwg.DisplayLayout.ClientSideEvents.CellChangeHandler = @"CellOneClick";
            // The XML browser level, together with XML load-on-demand, makes the grid fetch its
            // rows from the server as XML when the client needs them.
            uwg.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;
            uwg.DisplayLayout.LoadOnDemand = Infragistics.WebUI.UltraWebGrid.LoadOnDemand.Xml;
            // An empty Unit leaves the default column width unset.
            uwg.DisplayLayout.ColWidthDefault = new Unit("");

            // Shows the label in the form "current [begin - end]". Each of the three dates is
            // formatted by ConvertToDMYP with the YMD format.
            lbDate.Text = string.Format("{0} [{1} - {2}]", 
                CustomDateTime.ConvertToDMYP(usd.Current, CustomDateTime.DF.YMD),
                CustomDateTime.ConvertToDMYP(usd.Begin, CustomDateTime.DF.YMD),
                CustomDateTime.ConvertToDMYP(usd.End, CustomDateTime.DF.YMD));

            // Sets the map's period on every load so that later AJAX calls use the user's current
            // range. SetNewPeriod updates the same two fields.
            map.startDate = usd.Begin;
            map.endDate = usd.End;

            // Copies the period bounds into the hidden fields usdBegin and usdEnd so that client
            // script can read them.
            Utils.CreateHiddenField("usdBegin", usd.Begin, Controls);
            Utils.CreateHiddenField("usdEnd", usd.End, Controls);

		}

        private void oldMenu()
        {
            DataSet ds = SqlCommon.ExecuteDataSet(
                string.Format("EXECUTE DropTempTable '#bbb' " +
                         " create table #bbb (record int) " +
                         " insert #bbb(record) " +
                         " execute get_tfd 'NASTR_BOSS_ARM','USED_VALUES_02','','sys',@nUser={0} " +
                         " declare @linkArm int " +
                         " select @linkArm=record from #bbb " +
                         " exec get_svod_reports_from_arm @linkArm " +
                         " EXECUTE DropTempTable '#bbb'",
                         Lib.Comm.getUserId(UserID.Current)));
            // Clears Label1 first, so each call replaces the menus instead of adding to them.
            Label1.Text = "";
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count > 0)
                {
                    // Writes one menu div per non-empty table. The div id ends with the corr_in
                    // value of that table's first row.
                    Label1.Text += string.Format("<div id=\"ie5menu_{0}\" class=\"skin1\""
                        + " onMouseout=\"lowlightie5();\" onClick=\"jumptoie5();\"> <hr>\r\n", dt.Rows[0]["corr_in"]);
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        Label1.Text += string.Format("<div class=\"menuitems\" url=\"javascript:menuRightClick('{1}');\">{0}</div><hr>\r\n", dr["sname"], dr["object"]);
                    }
                    Label1.Text += "</div>";
                }
            }
        }
        /// <summary>
        /// Appends to Label1 without clearing it. It writes one menu div for each non-empty table
        /// in dsReports, and the id of each div ends with the corr_in of that table's first row.
        /// </summary>
        private void newMenu(DataSet dsReports)
        {
            foreach (DataTable dt in dsReports.Tables)
            {
                if (dt.Rows.Count > 0)
                {
                    Label1.Text += string.Format("<div id=\"ie5menu_{0}\" class=\"skin1\""
                        + " onMouseout=\"lowlightie5();\" onClick=\"jumptoie5();\"> <hr>\r\n", dt.Rows[0]["corr_in"]);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row takes the first non-blank field in this order. A non-blank
                        // object gives a menuRightClick call. Otherwise JSFunc becomes a
                        // javascript: URL, or else path opens with target _blank. In JSFunc and
                        // path, [corr] is replaced with the row's corr_in, and a row where all
                        // three fields are blank adds no item.
                        if (dr["object"] != DBNull.Value && dr["object"].ToString().Trim()!="")
                            Label1.Text += string.Format("<div class=\"menuitems\" url=\"javascript:menuRightClick('{1}');\">{0}</div><hr>\r\n", dr["name"], dr["object"]);
                        else if (dr["JSFunc"] != DBNull.Value && dr["JSFunc"].ToString().Trim()!="")
                            Label1.Text += string.Format("<div class=\"menuitems\" url=\"javascript:{1};\">{0}</div><hr>\r\n", dr["name"], dr["JSFunc"].ToString().Replace("[corr]", dr["corr_in"].ToString()));
                        else if (dr["path"] != DBNull.Value && dr["path"].ToString().Trim() != "")
                            Label1.Text += string.Format("<div class=\"menuitems\" target=\"_blank\" url=\"{1}\">{0}</div><hr>\r\n", dr["name"], dr["path"].ToString().Replace("[corr]", dr["corr_in"].ToString()));
                    }
                    Label1.Text += "</div>";
                }
            }
        }
        #region [ AJAX methods ]
        /// <summary>
        /// Returns popup info text for the region under pixel (X, Y), or "NoInfo". The result is
        /// cached per colour in WBCache as Info&lt;colour&gt;, together with TimeIn&lt;colour&gt;,
        /// which is a stamp in seconds since midnight. A stamp of 0 or no stamp counts as "not yet
        /// looked up".
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string GetRaionInfo(int X, int Y)
        {
            if (UserID.Current.DisablePopupInfo)
            {
                return "NoInfo";
            }


            Maps map = WBCache.Get("Map") as Maps;
            int[,] mapPix = map.GetPixelsMap;
            int nColor = mapPix[X, Y];

            // Counts seconds since midnight. For example, 14:05:30 gives 14*3600 + 5*60 + 30 =
            // 50730.
            int tStamp = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
            
            object objTimeIn = WBCache.Get("TimeIn" + nColor);
            int TimeIn = objTimeIn == null ? 0 : (int)objTimeIn;

            object oInfo = WBCache.Get("Info" + nColor);
            // A stamp with no cached info marks a colour that was already found to have no region,
            // so the method returns NoInfo without another lookup.
            if (oInfo == null && TimeIn != 0)
            {
                return "NoInfo";
            }


            Hashtable ht = map.GetColorToCorr;
            // For a colour missing from the table, this stores a stamp but no info, and the check
            // above then uses that to skip the colour on later calls.
            if (ht == null || !ht.Contains(nColor.ToString()))
            {
                WBCache.Set(tStamp, "TimeIn" + nColor);
                return "NoInfo";
            }

            // Reuses cached info while it is less than 120 seconds old. For example, a stored
            // stamp of 50650 checked at 50730 gives 80, so the text is reused; checked at 50800 it
            // gives 150, so the text is fetched again.
            if (oInfo != null && TimeIn != 0 && tStamp - TimeIn < 120)
            {
                return oInfo as string;
            }

            // Only colour 10127753 passes region id 1 to GetInfo, and every other colour passes 0.
            // This matches the ^1 and ^0 suffixes that MapsClick returns.
            int idRegion = nColor == 10127753 ? 1 : 0;

            string info = map.GetInfo(Convert.ToInt32(ht[nColor.ToString()]), idRegion);
            // Stores the text and the time stamp so that calls within the next 120 seconds can
            // reuse them.
            WBCache.Set(info, "Info" + nColor);
            WBCache.Set(tStamp, "TimeIn" + nColor);
            return info;
        }

        /// <summary>
        /// Returns the corr for the colour at (X, Y), followed by ^1 or ^0. It returns "NoInfo"
        /// when the pixel has colour 328452, when the table is null, or when the colour is not in
        /// the table. For example, a colour mapped to 57 gives "57^0".
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string MapsClick(int X, int Y)
        {
            Maps map = WBCache.Get("Map") as Maps;
            int[,] mapPix = map.GetPixelsMap;
            int nColor = mapPix[X, Y];

            if (nColor != 328452) // Белый. Фотошоп
            {
                Hashtable ht = map.GetColorToCorr;
                if (ht != null)
                {
                    if (ht.Contains(nColor.ToString()))
                    {
                        if (nColor == 10127753) //перечиленная СПБ
                        {
                            return ht[nColor.ToString()].ToString() + "^1";
                        }
                        return ht[nColor.ToString()].ToString() + "^0";
                    }
                }
            }
            return "NoInfo";
        }

        /// <summary>
        /// Static, so it reads the map from WBCache rather than from page state. It finds the
        /// report file for reportCode and a region colour, copies it into the ReportFromMap folder,
        /// and returns the file's virtual path. It returns an empty string when a step fails.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static string GetPathReport(string reportCode, int corr)
        {
            if (!UserID.Current.MapEnabled)
            {
                Logger.Error("Запрещен доступ для работы с 'АРМ руководителя'.");
                return "";
            }
            #region get value color
            int iColor = 0;
            // A corr of -1 means no region, and the colour is then taken from the first row of
            // select_dict_color. Otherwise the colour table is searched by value for corr, and the
            // first match in the table's enumeration order wins.
            if (corr != -1)
            {
                Maps map = WBCache.Get("Map") as Maps;
                Hashtable ht = map.GetColorToCorr;
                foreach (DictionaryEntry de in ht)
                {
                    if (Convert.ToInt32(de.Value) == corr)
                    {
                        iColor = Convert.ToInt32(de.Key);
                        break;
                    }
                }
            }
            else
            {
                DataSet ds = SqlCommon.ExecuteDataSet("select_dict_color");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    iColor = Convert.ToInt32(ds.Tables[0].Rows[0]["color"]);
                }
            }
            #endregion
            // A colour of 0 means that no colour was found.
            if (iColor == 0)
            {
                Logger.Debug("Получение пути.Цвет не найден.Corr=" + corr);
                return "";
            }
            Logger.Debug("Получение пути.Цвет=" + iColor);
            #region get value path server
            string textBoxPath;
            string textfirstPath = "";
            // Reads the post-process setting. It must contain ade_save_prort( and a base folder in
            // single quotes.
            string valueNastr = SqlCommon.GetScalar("select dbo.get_val('NASTR_ADE_POSTPROCESS','CHAR_VALUE',0)");
            if (valueNastr == null || valueNastr.IndexOf("ade_save_prort(") < 0)
            {
                if (valueNastr == null) valueNastr = "null";
                Logger.Debug("Получение пути.Некорректное значение настройки.Настройка=" + valueNastr);
                return textfirstPath;
            }
            Logger.Debug("Получение пути.Настройка=" + valueNastr);
            // The base folder is the text between the first and the last single quote. For
            // example, ade_save_prort('X:\base\') gives X:\base\, which becomes X:\base after
            // trailing backslashes are trimmed.
            int indexBeg = valueNastr.IndexOf("'") + 1;
            int indexEnd = valueNastr.LastIndexOf("'");
            // No quote gives positions 0 and -1. One quote at position p gives p+1 and p, and two
            // adjacent quotes give equal positions. In each of these cases the method returns "".
            if (indexEnd <= indexBeg)
            {
                Logger.Debug("Получение пути.Некорректное значение настройки.Позиция1 = " + indexBeg + ".Позиция2 = " + indexEnd);
                return textfirstPath;
            }
            textBoxPath = valueNastr.Substring(indexBeg, indexEnd - indexBeg);
            textBoxPath = textBoxPath.TrimEnd(new char[] { '\\' });
            Logger.Debug("Получение пути.Путь начальный=" + textBoxPath);
            #endregion
            #region get relative to current path
            // Turns the current date into its YMD text and back into a DateTime, then shifts it by
            // the user's ReportFromMapDiffDays.
            DateTime dCurUsd = Convert.ToDateTime(CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD));
            DateTime dDiffUsd = dCurUsd.AddDays((double)UserID.Current.ReportFromMapDiffDays);
            #endregion
            #region get full path of report
            // The file is first looked for in base\colour\date\, where the date is in ConvertToYMD
            // form.
            string textAfterBoxPath = textBoxPath;
            textAfterBoxPath += "\\" + iColor + "\\" +
                    CustomDateTime.ConvertToYMD(dDiffUsd) + "\\";

            Logger.Debug("Получение пути.Путь полный=" + textAfterBoxPath);
            // Takes the file name from the mapmenu row whose JSFunc is
            // OpenReportFromOtherServer('code',[corr]). Single quotes in reportCode are doubled so
            // they stay inside the SQL literal. If no row is found, the name is empty.
            string fileReportLongName = (SqlCommon.GetScalar(string.Format(
                "select path from mapmenu where JSFunc='OpenReportFromOtherServer(''{0}'',[corr])'", (reportCode ?? "").Replace("'", "''"))) ?? "").Trim();
            string fileReportFromOtherServer = textAfterBoxPath + fileReportLongName;
            Logger.Debug("Получение пути.Путь к файлу=" + fileReportFromOtherServer);
            FileInfo fileReport = new FileInfo(fileReportFromOtherServer);
            if (!fileReport.Exists)
            {
                Logger.Debug("Получение пути.Файл по пути: " + fileReportFromOtherServer + "отсутствует.Ищем в предыдущих папках");
                // Fallback: among the subfolders of base\colour that hold the file, picks the
                // greatest name by string comparison that is not later than the target date text.
                // For example, folders 0105, 0112 and 0120 with a target of 0115 give 0112.
                string textFreshBoxPath = valueNastr.Substring(indexBeg, indexEnd - indexBeg);
                textFreshBoxPath = textFreshBoxPath.TrimEnd(new char[] { '\\' });
                DirectoryInfo dirFresh = new DirectoryInfo(textFreshBoxPath + "\\" + iColor);
                // Returns "" when the colour folder does not exist, and also below when no
                // subfolder matches.
                if (!dirFresh.Exists)
                    return "";
                DirectoryInfo[] dirs = dirFresh.GetDirectories();
                string dirsPath = "";
                foreach (DirectoryInfo dir in dirs)
                {
                    fileReport = new FileInfo(dir.FullName + "\\" + fileReportLongName);
                    if (fileReport.Exists
                        && string.Compare(dir.Name, dirsPath)>0
                        && string.Compare(dir.Name,CustomDateTime.ConvertToYMD(dDiffUsd))<=0)
                    {
                        dirsPath = dir.Name;
                    }
                }
                if (dirsPath != "")
                {
                    textAfterBoxPath = textFreshBoxPath + "\\" + iColor + "\\" + dirsPath + "\\";
                    fileReportFromOtherServer = textAfterBoxPath + fileReportLongName;
                    fileReport = new FileInfo(fileReportFromOtherServer);
                }
                else
                    return "";
                #endregion
            }
            try
            {
                // Overwrites any earlier copy with the same file name in the physical
                // ReportFromMap folder, then returns the matching virtual path joined with a
                // forward slash.
                fileReport.CopyTo(PathProvider.Current.MapCommonPhisical("ReportFromMap") + @"\" + fileReportLongName, true);
                fileReportFromOtherServer = PathProvider.Current.MapCommonVirtual("ReportFromMap") + @"/" + fileReportLongName;
            }
            catch (Exception ex)
            {
                // If the copy fails, the error is logged and the caller receives "".
                fileReportFromOtherServer = "";
                Logger.Error(string.Format("Ошибка копирования отчета ADE. Исходный путь:{0}. Результирующая папка:{1}",
                    fileReport.FullName, PathProvider.Current.MapPhisical("ReportFromMap") + @"\" + fileReportLongName), ex);
            }

            return fileReportFromOtherServer;
        }

        /// <summary>
        /// Copies the user's current period into the cached map and returns "begin|end". It returns
        /// "ERR" when the map or the dates are not available.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string SetNewPeriod()
        {
            Maps map = WBCache.Get("Map") as Maps;
            UserSqlDates usd = UserSqlDates.Instance;            
            
            if (map != null && usd != null)
            {
                map.startDate = usd.Begin;
                map.endDate = usd.End;

                Hashtable ht = map.GetColorToCorr;
                
                if (ht != null)
                {
                    foreach (string key in ht.Keys)
                    {
                        // Setting each TimeIn stamp to 0 makes GetRaionInfo skip both its no-info
                        // shortcut and its 120-second reuse, so info is fetched again for the new
                        // period.
                        WBCache.Set(0, "TimeIn" + key);
                    }
                }
                
                return usd.Begin + "|" + usd.End;
            }
            return "ERR";
        }

        /// <summary>
        /// Returns the raw colour value at (X, Y) from the cached map's pixel array. The first
        /// index is X.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public int getColor(int X, int Y)
        {
            Maps map = WBCache.Get("Map") as Maps;
            int[,] mapPix = map.GetPixelsMap;
            int nColor = mapPix[X, Y];
            return nColor;
        }

        /// <summary>
        /// Builds client script made of YMenu.addItem calls for the region with the given colour.
        /// Table 0 of get_Map_Menu_New gives top-level items with parent -1, and table 1 gives
        /// child items under their Item value. [corr] in JSFunc is replaced with this colour's
        /// corr.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string getMenu(int color)
        {
            Logger.Debug("Начало построения меню");
            Maps map = WBCache.Get("Map") as Maps;
            Hashtable ht = map.GetColorToCorr;
            // The colour must be present in the colour table for its corr to be read here.
            string corr = ht[color.ToString()].ToString();
            Logger.Debug("Получение корреспондента");
            string str = "";
            string myUserID =
            SqlCommon.GetScalar("select user_id(suser_sname())");
            DataSet ds;
            try
            {
                ds = SqlCommon.ExecuteDataSet(
                    string.Format("exec get_Map_Menu_New @UserID={0},@color={1}", myUserID, color));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Errors are logged and then rethrown, so the AJAX caller receives the failure
                // instead of a partial menu.
                throw;
            }
            Logger.Debug("Выборка данных");
            try
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Rows without a JSFunc produce an item with only Link and Note. For example,
                    // Link 5, Note Reports and JSFunc f([corr]) with corr 57 give
                    // YMenu.addItem(5,-1,"Reports","f(57)");.
                    if (ds.Tables[0].Rows[i]["JSFunc"] != DBNull.Value)
                    {
                        str += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                ds.Tables[0].Rows[i]["Link"],
                                ds.Tables[0].Rows[i]["Note"],
                                ds.Tables[0].Rows[i]["JSFunc"].ToString().Replace("[corr]", corr));
                    }
                    else
                    {
                        str += string.Format("YMenu.addItem({0},-1,\"{1}\");\r\n",
                                ds.Tables[0].Rows[i]["Link"],
                                ds.Tables[0].Rows[i]["Note"]);
                    }
                }
                // Child items place Item, the parent link, as the second argument. For example,
                // Item 5 attaches the entry under the top-level item with Link 5.
                for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
                {
                    if (ds.Tables[1].Rows[i]["JSFunc"] != DBNull.Value)
                    {

                        str += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                ds.Tables[1].Rows[i]["Link"],
                                ds.Tables[1].Rows[i]["Note"],
                                ds.Tables[1].Rows[i]["JSFunc"].ToString().Replace("[corr]", corr),
                                ds.Tables[1].Rows[i]["Item"]);
                    }
                    else
                    {
                        str += string.Format("YMenu.addItem({0},{2},\"{1}\");\r\n",
                            ds.Tables[1].Rows[i]["Link"],
                            ds.Tables[1].Rows[i]["Note"],
                            ds.Tables[1].Rows[i]["Item"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
            Logger.Debug("Завершение построения меню");
            return str;
        }
        #endregion

		#region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so that the grid's handlers are attached
        /// before the rest of the page lifecycle.
        /// </summary>
        override protected void OnInit(EventArgs e)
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
            this.uwg.InitializeLayout += new Infragistics.WebUI.UltraWebGrid.InitializeLayoutEventHandler(this.uwg_InitializeLayout);
            this.uwg.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(this.uwg_InitializeDataSource);

        }
		#endregion

        /// <summary>
        /// The grid's data is set in Page_Load, so this handler has nothing to supply.
        /// </summary>
        private void uwg_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
        {
        }

        /// <summary>
        /// Shows only the note and checked columns, and only when the map's showing-columns table
        /// lists them; all other columns are hidden. Shown columns are moved to the front in the
        /// order they are found and are given captions. The M column, or any shown column whose ASP
        /// type is checkbox, becomes a read-only checkbox column 30 pixels wide.
        /// </summary>
        private void uwg_InitializeLayout(object sender, Infragistics.WebUI.UltraWebGrid.LayoutEventArgs e)
        {
            Maps map = WBCache.Get("Map") as Maps; 
            Hashtable htShowingColumns = map.GetShowingColumns;
            Hashtable htTypeColumns = map.GetASPtype;
            int index = 0;
            foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn ugc in uwg.Columns)
            {
                if (htShowingColumns.ContainsKey(ugc.BaseColumnName.ToLower())
                    && (ugc.BaseColumnName.ToLower() == "note" || ugc.BaseColumnName.ToLower() == "checked"))
                {
                    if (ugc.BaseColumnName.ToLower() == "note")
                        ugc.Header.Caption = "Организация";
                    else 
                        ugc.Header.Caption = "M";

                        
                    ugc.Move(index);
                    index++;
                    // htTypeColumns must hold an entry for each shown column name, because its
                    // value is converted to text here.
                    if (htTypeColumns[ugc.BaseColumnName.ToLower()].ToString().ToLower() == "checkbox"
                    	|| Utils.IsStringsEqual(ugc.Header.Caption,"M"))
                    {
                        ugc.Type = Infragistics.WebUI.UltraWebGrid.ColumnType.CheckBox;
                        ugc.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
                        ugc.Width = new Unit(30);
                        ugc.IsEditable();
                    }
                }
                else
                {
                    ugc.Hidden = true;
                }
            }
        }
	}
}
