/*
 * Shows a region title and four figures for a chosen date. Page_Load styles two date choosers,
 * registers the class with AjaxPro, and queries D0512884_SELECT for rows dated between the user's
 * begin and current dates. CalcSumm then takes the latest row on or before the target date and
 * loads that row's detail (mode 1) into the four labels. The fields drr, dr and dr1 carry the
 * sorted rows, the chosen row and its detail, and CalcSumm needs drr filled first. GetTextValue
 * repeats the same lookup for a client-supplied date and returns the values joined by '#'.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using AjaxPro;
using System.Globalization;

namespace WebBudget
{
  public class ControlPanel : System.Web.UI.Page
   {
      protected System.Web.UI.WebControls.Label Label1;
      protected Infragistics.WebUI.WebSchedule.WebDateChooser WebDateChooser2;
      protected Infragistics.WebUI.WebSchedule.WebDateChooser WebDateChooser3;
      protected System.Web.UI.WebControls.Label Label6;
      protected System.Web.UI.WebControls.Label Label5;
      protected System.Web.UI.WebControls.Label Label3;
      protected System.Web.UI.WebControls.Label Label2;
      protected System.Web.UI.HtmlControls.HtmlForm form1;

      #region Web Form Designer generated code

      /// <summary>
      /// Hides the base member with a typed cast of the context profile; ApplicationInstance below
      /// does the same for the application object.
      /// </summary>
      protected new System.Web.Profile.DefaultProfile Profile
      {
         get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
      }

      protected new ASP.global_asax ApplicationInstance
      {
         get { return (ASP.global_asax)Context.ApplicationInstance; }
      }
      #endregion

      #region Список переменных
      /// <summary>
      /// Per-request state. drr holds the range rows sorted by date, dr the row chosen for the
      /// target date, and dr1 that row's detail record or null.
      /// </summary>
      System.Data.DataRow[] drr;
      System.Data.DataRow dr;
      System.Data.DataRow dr1;
      #endregion

      #region Load и настройка страницы
      protected void Page_Load(object sender, EventArgs e)
      {
         ////////////////////////Верстка элементов///////////////////////////////
         WebDateChooser2.CalendarLayout.Calendar.LoadPreset(PathProvider.Current.PhisicalPath + "\\presets" + "\\calendar2.xml", true);
         WebDateChooser2.JavaScriptFileName = "tortenix/ig_webdropdown.js";
         WebDateChooser2.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
         WebDateChooser2.CalendarJavaScriptFileName = "tortenix/ig_calendar.js";
         WebDateChooser2.CalendarLayout.ShowYearDropDown = false;
         WebDateChooser2.CalendarLayout.ShowMonthDropDown = false;
         WebDateChooser2.CalendarLayout.ShowTitle = true;
         // With no value selected, the chooser shows today's date as its label.
         WebDateChooser2.NullDateLabel = DateTime.Now.ToShortDateString();
         WebDateChooser2.Style.Add(System.Web.UI.HtmlTextWriterStyle.Display, "inline");
         WebDateChooser2.ClientSideEvents.EditKeyDown = "hideEnterKey";
         WebDateChooser3.CalendarLayout.Calendar.LoadPreset(PathProvider.Current.PhisicalPath + "\\presets" + "\\calendar2.xml", true);
         WebDateChooser3.JavaScriptFileName = "tortenix/ig_webdropdown.js";
         WebDateChooser3.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
         WebDateChooser3.CalendarJavaScriptFileName = "tortenix/ig_calendar.js";
         WebDateChooser3.CalendarLayout.ShowYearDropDown = false;
         WebDateChooser3.CalendarLayout.ShowMonthDropDown = false;
         WebDateChooser3.CalendarLayout.ShowTitle = true;
         WebDateChooser3.NullDateLabel = DateTime.Now.ToShortDateString();
         WebDateChooser3.Style.Add(System.Web.UI.HtmlTextWriterStyle.Display, "inline");
         WebDateChooser3.ClientSideEvents.EditKeyDown = "hideEnterKey";
         // The second chooser only displays the date of the row actually used, so the user cannot
         // edit it.
         WebDateChooser3.ReadOnly = true;
         //////////////////////////////END////////////////////////////////////

         this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
         // Registration makes AjaxPro emit client proxies for the methods marked AjaxMethod, such
         // as GetTextValue.
         AjaxPro.Utility.RegisterTypeForAjax(typeof(ControlPanel));
         Maps MAP_1 = new Maps("MAP_1");
         WBCache.Set(MAP_1, "Map");
         Label1.Text = MAP_1.TitleRegion;
         Label1.Attributes.Add("align", "center");
         
       UserSqlDates dates = UserSqlDates.Instance;
      // The SQL batch turns both dates into yyyymmdd (style 112) text and passes an inclusive
      // BETWEEN clause as @cWhere_Add. Both values must be text that SQL Server can convert.
      string cmd = String.Format(@"Declare @cWhere varchar(200) Declare @dDateBegin datetime Declare @dDateEnd datetime 
                     set @dDateBegin = convert(datetime,'{0}') 
                     set @dDateEnd = convert(datetime,'{1}') 
                     select @cWhere = ' R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + '''' 
                     exec D0512884_SELECT @cWhere_Add = @cWhere"
            ,dates.Begin
            , dates.Current);
      DataSet ds = SqlCommon.ExecuteDataSet(cmd);
      // Returning here, before CalcSumm runs, avoids indexing drr[0] on an empty result; the
      // labels keep their markup text.
      if(ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
         return;
      string current_date_d = CustomDateTime.ConvertToDMYP(dates.Current, CustomDateTime.DF.YMD);
      // Setting the date only on first load lets a postback keep the date the user picked.
      if (!IsPostBack)
         WebDateChooser2.Value = current_date_d;
      // Ascending order makes the last qualifying row in CalcSumm the latest date not after the
      // target.
      drr = ds.Tables[0].Select("", "DATE ASC");
      CalcSumm(current_date_d);
      // dr was set by CalcSumm, so this shows the date of the row the figures belong to.
      WebDateChooser3.Value = Convert.ToDateTime(dr["date"]).ToShortDateString();
      if(dr1 != null)
      {
         Label6.Text = dr1["s_f_in1"].ToString();
         Label5.Text = dr1["s_inctgt1"].ToString();
         Label3.Text = dr1["s_exp1"].ToString();
         Label2.Text = dr1["s_f_out1"].ToString();
      }
      }

      private void CalcSumm(string date)
      {
         // Starting from the earliest row means a target before all dates still yields that first
         // row. For rows dated the 1st, 10th and 20th and a target of the 15th, dr ends on the
         // 10th. Rows with a null date are skipped.
         dr = drr[0];
     foreach (DataRow row in drr) 
       if (row["date"] != DBNull.Value) 
       {
         DateTime tempdate = Convert.ToDateTime(row["date"]);
         if (tempdate.Date <= Convert.ToDateTime(date).Date)
               dr = row;
       }
     // Cleared first so a detail query that returns nothing leaves null instead of an earlier row.
     dr1 = null;
     string cmdText = string.Format(@"exec D0512884_SELECT @nMode = 1, @nLink = {0}", dr["link"]);
     DataSet ds = SqlCommon.ExecuteDataSet(cmdText);
     if(ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
        return;
     dr1 = ds.Tables[0].Rows[0];
     }
      #endregion
      #region Обработчики Ajax
     /// <summary>
     /// Called from client script with a date in DMYP form, which replaces the user's current date
     /// as the range end. Session access is read-write. It returns "####" when either query is
     /// empty, otherwise "date#v1#v2#v3#v4".
     /// </summary>
     [AjaxPro.AjaxMethod(HttpSessionStateRequirement.ReadWrite)] public string GetTextValue(string date)
     {
     UserSqlDates dates = UserSqlDates.Instance;
     string cmd = String.Format(@"Declare @cWhere varchar(200) Declare @dDateBegin datetime Declare @dDateEnd datetime 
                     set @dDateBegin = convert(datetime,'{0}') 
                     set @dDateEnd = convert(datetime,'{1}') 
                     select @cWhere = ' R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + '''' 
                     exec D0512884_SELECT @cWhere_Add = @cWhere"
            ,dates.Begin, Convert.ToString(CustomDateTime.ConvertToYMD(date,CustomDateTime.DF.DMYP)).Replace("'", "''"));
      DataSet ds = SqlCommon.ExecuteDataSet(cmd);

      if(ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
         return "####";
      // This is the same latest-on-or-before selection as CalcSumm, applied to the date passed in.
      drr = ds.Tables[0].Select("", "DATE ASC");
     dr = drr[0];
     foreach (DataRow row in drr) 
       if (row["date"] != DBNull.Value) 
       {
       DateTime tempdate = Convert.ToDateTime(row["date"]);
       if (tempdate.Date <= Convert.ToDateTime(date).Date)
               dr = row;
       }
      dr1 = null;
      cmd = string.Format(@"exec D0512884_SELECT @nMode = 1, @nLink = {0}", dr["link"]);
      ds = SqlCommon.ExecuteDataSet(cmd);
      if(ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
         return "####";
      dr1 = ds.Tables[0].Rows[0];
      String Val1 = "";
      String Val2 = "";
      String Val3 = "";
      String Val4 = "";
      String Val5 = "";
      Val1 = Convert.ToDateTime(dr["date"]).ToShortDateString();
      if(dr1 != null)
      {
         Val2 = dr1["s_f_in1"].ToString();
         Val3 = dr1["s_inctgt1"].ToString();
         Val4 = dr1["s_exp1"].ToString();
         Val5 = dr1["s_f_out1"].ToString();
      }
      // The field order is the row date followed by s_f_in1, s_inctgt1, s_exp1 and s_f_out1.
      return string.Format("{0}#{1}#{2}#{3}#{4}", Val1, Val2, Val3, Val4, Val5);
      }
      #endregion

      #region Обработчики событий страницы

   /// <summary>
   /// Recomputes dr and dr1 from the text of WebDateChooser2; on a postback this runs after
   /// Page_Load.
   /// </summary>
   protected void WebDateChooser1_ValueChanged(object sender, Infragistics.WebUI.WebSchedule.WebDateChooser.WebDateChooserEventArgs e)
   {
      CalcSumm(WebDateChooser2.Text);
   }
   #endregion

   }
}
