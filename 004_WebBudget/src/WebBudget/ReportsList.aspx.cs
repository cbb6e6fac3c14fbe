/*
 * Builds a mobile list of report links and a way to turn a report code into a downloadable file
 * URL. Page_Load picks the back link from the user's control panel type and registers the page for
 * Ajax. It lists the saved query variants under one named gate node as links to
 * pda.CustomReport.aspx, carrying the chosen date. It then adds one link per map-menu node,
 * resolved through GetPath, which clients can also call directly. GetPath works out a color,
 * builds a dated folder path from a database setting, and falls back to the newest earlier dated
 * folder that holds the file. It copies that file into a common web folder and returns its virtual
 * path, or an empty string on any failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	/// <summary>
	/// Summary description for ReportsList.
	/// </summary>
	public class ReportsList : System.Web.UI.Page 
	{
		protected System.Web.UI.WebControls.PlaceHolder DOC;
		protected System.Web.UI.WebControls.HyperLink hlBack;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (WebBudget.UserID.Current.ControlPanelType == 0)
			{
				hlBack.NavigateUrl = "pda.ControlPanel.aspx";
			}
			else
			{
				hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
			}

            AjaxPro.Utility.RegisterTypeForAjax(typeof(ReportsList));
            
            DateTime curr = DateTime.Now ;
            // A missing or unparsable date leaves curr at the current time, and no error is shown.
            try
            {
                if (Request.QueryString["date"] != null)
                    curr = Convert.ToDateTime(Request.QueryString["date"]);
            }
            catch (Exception){}
           
            string strSql = String.Format(@"
                select ovv.link, ovv.name
                from object_var ovv,
	                (select object_var as link from gate where link in(select child_id from t_gate where parent_id=(select link from gate where name='АРМ руководителя PDA'))) ov
                where ovv.link=ov.link and ovv.object=dbo.obj_id('SQUERY_USER_VARIANT')
            ");

            DataSet dsReports = SqlCommon.ExecuteDataSet(strSql);
            // Returning here also skips the map-menu links, because the list markup has not been
            // opened yet.
            if (dsReports == null || dsReports.Tables.Count == 0) 
            {
                return;
            }
            DOC.Controls.Add(new LiteralControl("<ul class='block-reportslist'>"));

            foreach (DataRow dr in dsReports.Tables[0].Rows)
            {
                HyperLink hl = new HyperLink();
                hl.NavigateUrl = string.Format("pda.CustomReport.aspx?date={0}&link={1}", curr.ToShortDateString(), dr["link"].ToString());
                hl.Text = HttpUtility.HtmlEncode((string)dr["name"]);
                
                DOC.Controls.Add(new LiteralControl("<li>"));
                DOC.Controls.Add(hl);
                DOC.Controls.Add(new LiteralControl("</li>"));
                
            }

            strSql = string.Format(@"getmapmenuforEdit");
            try
            {
                DataSet dsMapNode = SqlCommon.ExecuteDataSet(strSql);
                if (dsMapNode == null || dsMapNode.Tables.Count == 0)
                {
                    Logger.Info("getmapmenuforEdit ничего не вернул");
                    
                }
                else
                {

                    foreach (DataRow drMapNode in dsMapNode.Tables[0].Rows)
                    {
                        
                        HyperLink hl = new HyperLink();

                        string jsFunc = drMapNode["jsFunc"].ToString();
                        // The report code is the first quoted argument of jsFunc. For
                        // OpenReportFromOtherServer('X',[corr]), the text before the first comma
                        // is OpenReportFromOtherServer('X'. Cutting after the parenthesis and
                        // trimming the quotes leaves X.
                        string str = jsFunc.Split(',')[0].Substring(jsFunc.IndexOf('(') + 1).Trim('\'');
                        // Passing -1 makes GetPath take its color from the select_dict_color
                        // procedure instead of the cached map.
                        string strPath = GetPath(str, -1);

                        hl.NavigateUrl = strPath;
                        hl.Target = "blank";
                        hl.Text = HttpUtility.HtmlEncode((string)drMapNode["note"]);
                        
                        DOC.Controls.Add(new LiteralControl("<li>"));
                        DOC.Controls.Add(hl);
                        DOC.Controls.Add(new LiteralControl("</li>"));
                    }

                }
                               
                DOC.Controls.Add(new LiteralControl("</ul>"));
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message);
            }
		}

        /// <summary>
        /// Clients can call this through Ajax with read/write session access. It returns a virtual
        /// URL, or an empty string when no color, setting or file is found.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string GetPath(string reportCode, int corr)
        {
            //определение цвета по пользователю
            int color=0;
            if (corr != -1)
            {
                // The cached map's hashtable has colors as keys and corr values as values. This is
                // a reverse lookup, and the first entry found in enumeration order wins.
                Maps tmpMaps = WBCache.Get("Map") as Maps;
                System.Collections.Hashtable hashSchetCorr = tmpMaps.GetColorToCorr;
                foreach (System.Collections.DictionaryEntry df in hashSchetCorr)
                    if (Convert.ToInt32(df.Value) == corr) { color = Convert.ToInt32(df.Key); break; }
            }
            else
            {
                DataSet ds = SqlCommon.ExecuteDataSet("select_dict_color");

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row's color is used.
                    color = Convert.ToInt32(ds.Tables[0].Rows[0]["color"]);
                }
            }
            // A color of 0 means none was found, so no path can be built.
            if (color == 0)
            {
                Logger.Debug("Получение пути.Цвет не найден.Corr=" + corr);
                return "";
            }

            Logger.Debug("Получение пути.Цвет=" + color);

            string retVal;
            string path = "";

            string strPath = SqlCommon.GetScalar("select dbo.get_val('NASTR_ADE_POSTPROCESS','CHAR_VALUE',0)");
            // The setting must contain the ade_save_prort( call text. A null setting becomes
            // "null" here only so that it can be logged.
            if (strPath == null || strPath.IndexOf("ade_save_prort(") < 0)
            {
                if (strPath == null)
                {
                    strPath = "null";
                }
                Logger.Debug("Получение пути.Некорректное значение настройки.Настройка=" + strPath);
                return path;
            }

            Logger.Debug("Получение пути.Настройка=" + strPath);

            // The root folder is the text between the first and last single quotes. With fewer
            // than two quotes, pos2 is not greater than pos1 and the method returns. With no quote
            // at all, for example, pos1 is 0 and pos2 is -1.
            int pos1 = strPath.IndexOf("'") + 1;
            int pos2 = strPath.LastIndexOf("'");
            if (pos2 <= pos1)
            {
                Logger.Debug("Получение пути.Некорректное значение настройки.Позиция1 = " + pos1 + ".Позиция2 = " + pos2);
                return path;
            }

            retVal = strPath.Substring(pos1, pos2 - pos1);
            retVal = retVal.Trim(new char[] { '\\' });

            Logger.Debug("Получение пути.Путь начальный=" + retVal);

            DateTime dSource = Convert.ToDateTime(CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current,CustomDateTime.DF.YMD));
            // The report date is the user's current date shifted by ReportFromMapDiffDays.
            DateTime dReport = dSource.AddDays(UserID.Current.ReportFromMapDiffDays);

            // The folder is root\color\reportdate\, where the date is written in ConvertToYMD
            // form.
            string path2 = retVal + @"\" + color + @"\" + CustomDateTime.ConvertToYMD(dReport) + @"\";
            retVal = path2;

            Logger.Debug("Получение пути.Путь полный=" + retVal);

            // The file name comes from the mapmenu row whose JSFunc text holds this code, with
            // quotes doubled for the SQL literal. If no row is found the name is empty, so path
            // ends at the folder.
            string strFileName = (SqlCommon.GetScalar(string.Format("select path from mapmenu where JSFunc='OpenReportFromOtherServer(''{0}'',[corr])'",(reportCode ?? "").Replace("'", "''"))) ?? "").Trim();
            path = retVal + strFileName;
            Logger.Debug("Получение пути.Путь к файлу=" + path);

            try
            {
                System.IO.FileInfo fr = new System.IO.FileInfo(path);
                if (!fr.Exists)
                {
                    Logger.Debug("Получение пути.Файл по пути: " + path + " отсутствует.Ищем в предыдущих папках");
                    // The fallback scans the subfolders of root\color and keeps the name that
                    // contains the file, is greater than any kept so far, and is not after the
                    // report date. Folder names are compared as strings, so they must sort in date
                    // order.
                    System.IO.DirectoryInfo ddest = new System.IO.DirectoryInfo(strPath.Substring(pos1, pos2 - pos1).Trim(new char[] { '\\' }) + @"\" + color);
                    if (!ddest.Exists)
                    {
                        return "";
                    }

                    System.IO.DirectoryInfo[] dirs = ddest.GetDirectories();
                    Logger.Debug(String.Format("Существует {0} возможных директорий", dirs.Length));
                    string nameDate = "";
                    foreach (System.IO.DirectoryInfo dir in dirs)
                    {
                        fr = new System.IO.FileInfo(dir.FullName + @"\" + strFileName);
                        Logger.Debug("Ищем по пути: " + fr.FullName);
                        if (fr.Exists)
                        {
                            Logger.Debug("Файл существует");
                            if (String.Compare(dir.Name, nameDate) > 0 && String.Compare(dir.Name, CustomDateTime.ConvertToYMD(dReport)) <= 0)
                            {
                                nameDate = dir.Name;
                                Logger.Debug("Файл подходит");
                            }
                            else
                            {
                                if (String.Compare(dir.Name, nameDate) <= 0)
                                {
                                    Logger.Debug("Каталог не новее, чем ранее найденный");
                                }
                                if (String.Compare(dir.Name, CustomDateTime.ConvertToYMD(dReport)) > 0)
                                {
                                    Logger.Debug("Каталог новее, чем должен быть");
                                }
                            }
                        }
                        else
                        {
                            Logger.Debug("Файл отсутствует");
                        }
                    }
                    if (nameDate != "")
                    {
                        path2 = strPath.Substring(pos1, pos2 - pos1).Trim(new char[] { '\\' }) + @"\" + color + @"\" + nameDate + @"\";
                        path = path2 + strFileName;
                        fr = new System.IO.FileInfo(path);
                        Logger.Debug("Получение пути.Файл найден по пути: " + path);
                    }
                    else
                    {
                        return "";
                    }
                }
                try
                {
                    // The copy overwrites any file of the same name in the common ReportFromMap
                    // folder. The returned value is that folder's virtual path, not the source
                    // path.
                    fr.CopyTo(PathProvider.Current.MapCommonPhisical("ReportFromMap") + @"\" + strFileName, true);
                    path = PathProvider.Current.MapCommonVirtual("ReportFromMap") + @"/" + strFileName;
                }
                catch (Exception ex)
                {
                    path = "";
                    Logger.Error(String.Format("Ошибка копирования отчета ADE. Исходный путь:{0}. Результирующая папка:{1}", fr.FullName, PathProvider.Current.MapPhisical("ReportFromMap") + @"\" + strFileName), ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Ошибка при поиске отчета ADE. Исходный путь:{0}", path), ex);
                path = "";
            }
            return path;
        }
	
	
	#region Web Form Designer generated code
		/// <summary>
		/// Typed accessors for the request's profile and application instance.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get{ return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
	
	
		protected ASP.global_asax ApplicationInstance
		{
			get{ return (ASP.global_asax)Context.ApplicationInstance; }
		}

		#endregion
	}
}
