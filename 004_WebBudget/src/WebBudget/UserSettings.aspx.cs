/*
 * Loads and saves a user's settings: the working dates, the list display period, the default
 * personal account, the registry row count and the server report format. On the first request
 * only, Page_Load fills the controls from UserSqlDates and from user property values, several of
 * them stored as "index#option#option" strings. It also writes account values into hidden fields
 * for client script. SaveDates is called over AJAX and writes the dates and period back to
 * UserSqlDates. It then saves the account references, the report mode and the row count, and
 * returns the dates as "current [begin-end]". View state is kept in the session under
 * "UserSettingsViewState".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AjaxPro;
using Infragistics.WebUI.WebSchedule;
using Infragistics.WebUI.WebDataInput;
using System.Data;

namespace WebBudget
{
	public class UserSettings : Page, System.Web.SessionState.IRequiresSessionState
	{
		protected Label lbUser;
		protected CheckBox cbChange;
		protected Label Label3;
		protected DropDownList ddlShow;
		protected Label Label2;
		protected WebDateChooser wdcCurrent1;
		protected Label Label1;
		protected WebDateChooser wdcBegin1;
		protected Label Label4;
		protected WebDateChooser wdcEnd1;
		protected Label Label6;
		protected WebTextEdit wteCAccount;
		protected Label Label5;
		protected TextBox tbDocNum;
		protected Label Label7;
		protected DropDownList ddlRepGenFormat;
		protected Button btOk;
		protected Button btCancel;
		protected HtmlForm Form1;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["UserSettingsViewState"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["UserSettingsViewState"] = viewState;
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache); 
			Utility.RegisterTypeForAjax(typeof(UserSettings));
			// Controls are filled only on the first request; on a postback they keep what view
			// state restores.
			if (IsPostBack) return;

			ddlShow.Attributes["onchange"] = "ManageDates()";
			btCancel.Attributes["onclick"] = "window.close();";
			// OK stores whatever DoSaveDates returns as the window's return value before closing
			// the window.
			btOk.Attributes["onclick"] = "window.returnValue = DoSaveDates(); window.close();";
			cbChange.Attributes["onclick"] = "CheckChange()";

			UserSqlDates ud = UserSqlDates.Instance;

			//пишем медвежий угол
			lbUser.Text = String.Format("Настройки комплекса для пользователя: <b><u>{0}</u></b>", UserID.Current.Name);

			//текущая дата
			wdcCurrent1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			//дата начала
			wdcBegin1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			//дата конца
			wdcEnd1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);

			wdcBegin1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcBegin1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcBegin1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcBegin1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcBegin1.CalendarLayout.ShowYearDropDown = false;
			wdcBegin1.CalendarLayout.ShowMonthDropDown = false;
			wdcBegin1.CalendarLayout.ShowTitle = true;
			// Each chooser starts at today and shows today's date when empty. The values read from
			// UserSqlDates further down replace these starting values.
			wdcBegin1.NullDateLabel = DateTime.Now.ToShortDateString();
			wdcBegin1.Value = DateTime.Now;

			wdcCurrent1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcCurrent1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcCurrent1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcCurrent1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcCurrent1.CalendarLayout.ShowYearDropDown = false;
			wdcCurrent1.CalendarLayout.ShowMonthDropDown = false;
			wdcCurrent1.CalendarLayout.ShowTitle = true;
			wdcCurrent1.NullDateLabel = DateTime.Now.ToShortDateString();
			wdcCurrent1.Value = DateTime.Now;

			wdcEnd1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcEnd1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcEnd1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcEnd1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcEnd1.CalendarLayout.ShowYearDropDown = false;
			wdcEnd1.CalendarLayout.ShowMonthDropDown = false;
			wdcEnd1.CalendarLayout.ShowTitle = true;
			wdcEnd1.NullDateLabel = DateTime.Now.ToShortDateString();
			wdcEnd1.Value = DateTime.Now;

			//Лицевой счет по-умолчанию
			string lAccount = SqlCommon.GetUserObjectPropertyValueRec("NASTR_DEFAULT_PERSONAL_ACCOUNT", "USED_VALUES_02");

			// --- PersAcc
			wteCAccount.LoadPreset(HttpContext.Current.Server.MapPath("presets/silvertext.xml"), true);
			wteCAccount.ButtonsAppearance.CustomButtonDisplay = ButtonDisplay.OnLeft;
			wteCAccount.ButtonsAppearance.CustomButtonImageUrl = "elipses.gif";
			wteCAccount.ImageDirectory = "images/ig/";
			wteCAccount.HorizontalAlign = HorizontalAlign.Left;
			wteCAccount.ButtonsAppearance.ButtonStyle.BorderStyle = BorderStyle.None;
			wteCAccount.ClientSideEvents.CustomButtonPress = "DictPersonalAccount";
			wteCAccount.ClientSideEvents.KeyDown = "DictPersonalAccount";

			// corr stays "-1" when corr_user_data() returns null or no rows; otherwise it takes
			// CORR from the first row.
			string corr = "-1";
			DataTable dt = SqlCommon.ExecuteDataTable("select * from corr_user_data()");
			if (dt != null && dt.Rows.Count > 0)
			{
				corr = dt.Rows[0]["CORR"].ToString();
			}
			ClientScript.RegisterHiddenField("corr", corr);
			// Both hidden fields start with the same stored account, or an empty string when none
			// is set.
			ClientScript.RegisterHiddenField("wteCAccount_h", lAccount == null ? "" : lAccount);
			ClientScript.RegisterHiddenField("wteCAccount_o", lAccount == null ? "" : lAccount);
			// если текущее значение счета найдено, то записываем это значение в текст, иначе - пусто!
			if (lAccount != "" && lAccount != null)
			{
				dt = SqlCommon.ExecuteDataTable("exec dbo.LIST @cObjCode='DICTIONARY_PERSONAL_ACCOUNT', @cDocCode='DICTIONARY_PERSONAL_ACCOUNT'");
				if (dt != null)
				{
					// The account is inserted unquoted into the filter expression. The first
					// matching row's CACCOUNT is shown, and the box stays empty if no row matches.
					DataRow[] dr = dt.Select(String.Format("ACCOUNT={0}", lAccount));
					if (dr.Length > 0) wteCAccount.Value = dr[0]["CACCOUNT"].ToString();
				}
			}

			wdcCurrent1.Value = CustomDateTime.ConvertToDMYP(ud.Current, CustomDateTime.DF.YMD);
			// ChangeDateEveryDay is stored as "1" or "0", and SaveDates writes it back in the same
			// form.
			cbChange.Checked = ud.ChangeDateEveryDay == "1" ? true : false;
			wdcBegin1.Value = CustomDateTime.ConvertToDMYP(ud.Begin, CustomDateTime.DF.YMD);
			wdcEnd1.Value = CustomDateTime.ConvertToDMYP(ud.End, CustomDateTime.DF.YMD);
			// ListShowPeriod holds the 1-based selected index followed by the options, separated
			// by '#'. For example, "2#Day#Week#Month" adds Day, Week and Month with values 1 to 3
			// and selects Week, which is SelectedIndex 1.
			string[] tmp = ud.ListShowPeriod.Split("#".ToCharArray());
			for (int i = 1; i < tmp.Length; i++) ddlShow.Items.Add(new ListItem(tmp[i], i.ToString()));
			int activeIndex = Convert.ToInt32(tmp[0]);
			ddlShow.SelectedIndex = activeIndex - 1;
			//количество записей в реестре
			object nrl = SqlCommon.GetUserObjectPropertyValue("NASTR_LIST_RECORDS_COUNT", "INT_VALUE");
			tbDocNum.Text = nrl.ToString();

			wdcBegin1.ClientSideEvents.BeforeDropDown = "SetDDLshow";
			wdcBegin1.ClientSideEvents.EditKeyDown = "SetDDLshow";
			wdcEnd1.ClientSideEvents.BeforeDropDown = "SetDDLshow";
			wdcEnd1.ClientSideEvents.EditKeyDown = "SetDDLshow";

			//Режим генерации отчетов (сервер)
			string reportMode = SqlCommon.GetUserObjectPropertyValue("NASTR_SERVER_REPORT_MODE", "CASE_VALUE");

			// The report mode uses the same "index#option#..." form. With "1#X#Y" the list shows X
			// and Y and selects X. An empty or missing value hides both the list and its label.
			if (reportMode != null && reportMode != "") {
				string[] rm = reportMode.Split('#');

				for (int i = 0; i < rm.Length; i++) {
					if (i != 0)
						ddlRepGenFormat.Items.Add(rm[i]);
				}

				ddlRepGenFormat.SelectedIndex = Convert.ToInt32(rm[0]) - 1;
			} else {
				ddlRepGenFormat.Visible = false;
				Label7.Visible = false;
			}
		}

		#region Web Form Designer generated code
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
		}
		#endregion

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string SaveDates(string current, string begin, string end, bool cdyd, string period, string docNum, string lAccount, string oldlAccount, string repGenFormat)
		{
			// Dates arrive from the client in DMYP form and are stored as YMD, the form that
			// Page_Load converts back from.
			string beginDateYMD = CustomDateTime.ConvertToYMD(begin, CustomDateTime.DF.DMYP);
			string endDateYMD = CustomDateTime.ConvertToYMD(end, CustomDateTime.DF.DMYP);
			string currentDateYMD = CustomDateTime.ConvertToYMD(current, CustomDateTime.DF.DMYP);

			UserSqlDates ud = UserSqlDates.Instance;
			ud.ChangeDateEveryDay = cdyd ? "1" : "0";
			ud.Current = currentDateYMD;
			ud.Begin = beginDateYMD;
			ud.End = endDateYMD;
			// Only the first character of ListShowPeriod, the selected index, is replaced and the
			// option list is kept. For example, "2#Day#Week" with period "3" becomes "3#Day#Week".
			ud.ListShowPeriod = period + ud.ListShowPeriod.Remove(0, 1);

			//Лицевые счета
			string[] olAccount = oldlAccount.Split('*');
			string[] nlAccount = lAccount.Split('*');

			try
			{
				UserSettingsRefLogic.SaveRefers("NASTR_DEFAULT_PERSONAL_ACCOUNT", "USED_VALUES_02", "", UserSettingsMainLogic.GetUID(UserID.Current.Name), olAccount, nlAccount);
			}
			catch (Exception)
			{
				throw new Exception("Не удалось сохранить настройки лицевого счета по-умолчанию.");
			}

			//Режим генерации отчетов (сервер)
			try
			{
				string rms = "";
				string action = "";
				string reportMode = SqlCommon.GetUserObjectPropertyValue("NASTR_SERVER_REPORT_MODE", "CASE_VALUE");

				if (reportMode != null && reportMode != "")
				{
					string[] rm = reportMode.Split('#');

					// Rebuilds the option list as "#X#Y" and records the 1-based position of
					// repGenFormat; when several options match, the last one wins. With stored
					// "1#X#Y" and "Y" this gives action "2", and "2#X#Y" is saved. If nothing
					// matches, nothing is written.
					for (int i = 1; i < rm.Length; i++)
					{
						rms = rms + "#" + rm[i];
						if (rm[i] == repGenFormat) {
							action = i.ToString();
						}
					}

					if (action != "") {
						// Single quotes in the option text are doubled so the stored list stays
						// one SQL string literal.
						SqlCommon.ExecuteNonQuery(String.Format("execute g_adm_change_property 'NASTR_SERVER_REPORT_MODE','CASE_VALUE','{0}{2}',{1}", action, UserID.Current.UID, rms.Replace("'", "''")));
					}
				}
			}
			catch (Exception)
			{
				throw new Exception("Не удалось сохранить настройки лицевого счета по-умолчанию.");
			}

			// The row count is saved as the client sent it, with no conversion here.
			SqlCommon.SetObjectPropertyValue("NASTR_LIST_RECORDS_COUNT", "INT_VALUE", docNum);

			// The result is built from the values just stored in UserSqlDates, each converted back
			// to DMYP form.
			return String.Format("{0} [{1}-{2}]",
				CustomDateTime.ConvertToDMYP(ud.Current, CustomDateTime.DF.YMD),
				CustomDateTime.ConvertToDMYP(ud.Begin, CustomDateTime.DF.YMD),
				CustomDateTime.ConvertToDMYP(ud.End, CustomDateTime.DF.YMD));
		}        
	}
}
