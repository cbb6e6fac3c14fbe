/*
 * Backs a period-filter dialog with five modes. Mode 1 is a date range (wdcfrom, wdcto), 2 a
 * single date (wdcby), 3 a month count (tmonths), 4 a day count (tdays), and 5 the fallback.
 * Page_Load always runs InitWebForm, which sets up the choosers, client-side handlers and hidden
 * fields. On the first load only, Fill parses the query-string text "t", fills the matching
 * control and checks its radio button. Fill also writes that mode's number to the hidden field
 * "startMode", using the same numbers the radio buttons pass to the client script.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.WebSchedule;

namespace WebBudget
{
	/// <summary>
	/// Summary description for FormChoiceDataPeriod.
	/// </summary>
	public partial class FormChoiceDataPeriod : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.RadioButton rb1;
		protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcfrom;
		protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcto;
		protected System.Web.UI.WebControls.RadioButton rb2;
		protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcby;
		protected System.Web.UI.WebControls.RadioButton rb3;
		protected System.Web.UI.WebControls.TextBox tmonths;
		protected System.Web.UI.WebControls.RadioButton rb4;
		protected System.Web.UI.WebControls.TextBox tdays;
		protected System.Web.UI.WebControls.RadioButton rb5;
		protected System.Web.UI.WebControls.Button btExec;
		protected System.Web.UI.WebControls.Button btExit;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// This must run before Fill, because InitWebForm clears every chooser's Value and Fill
			// writes the parsed values afterwards.
			InitWebForm();	// Запускем первичную инициализацию
 
			if (!IsPostBack)
			{
				Fill();
			}
		}

		#region Custom Methods. Методы 

		//Первичная инициализация
		public void InitWebForm()
		{
			// Задаем формат календаря
			wdcby.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcby.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcby.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcby.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcby.CalendarLayout.ShowYearDropDown = false;
			wdcby.CalendarLayout.ShowMonthDropDown = false;
			wdcby.CalendarLayout.ShowTitle = true;
			// An empty NullDateLabel with an empty Value shows the chooser blank until a date is
			// picked or Fill sets one.
			wdcby.NullDateLabel = String.Empty;
			wdcby.Value = String.Empty;

			// Задаем формат календаря
			wdcto.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcto.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcto.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcto.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcto.CalendarLayout.ShowYearDropDown = false;
			wdcto.CalendarLayout.ShowMonthDropDown = false;
			wdcto.CalendarLayout.ShowTitle = true;
			wdcto.NullDateLabel = String.Empty;
			wdcto.Value = String.Empty;

			// Задаем формат календаря
			wdcfrom.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
			wdcfrom.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
			wdcfrom.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
			wdcfrom.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
			wdcfrom.CalendarLayout.ShowYearDropDown = false;
			wdcfrom.CalendarLayout.ShowMonthDropDown = false;
			wdcfrom.CalendarLayout.ShowTitle = true;
			wdcfrom.NullDateLabel = String.Empty;
			wdcfrom.Value = String.Empty;

			//Устанавливаем режим работы фильтра при нажатии мышью на переключатель
			rb1.Attributes["onclick"] = "FormChoiceDataPeriod_ChangeMode(1);";
			rb2.Attributes["onclick"] = "FormChoiceDataPeriod_ChangeMode(2);";
			rb3.Attributes["onclick"] = "FormChoiceDataPeriod_ChangeMode(3);";
			rb4.Attributes["onclick"] = "FormChoiceDataPeriod_ChangeMode(4);";
			rb5.Attributes["onclick"] = "FormChoiceDataPeriod_ChangeMode(5);";

			//Свойства кнопок на экране
			btExit.Attributes["onclick"] = "FormChoiceDataPeriod_Exit(); return false;";
			btExec.Attributes["onclick"] = "FormChoiceDataPeriod_Exec(); return false;";

			//Свойства полей с числом по выравниванию
			tmonths.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
			tdays.Style.Add(HtmlTextWriterStyle.TextAlign, "right");

			//Cоставление списка объектов на скрытых полях
			RegisterHiddenField("ObjFieldDatas","wdcto|wdcfrom|wdcby|tmonths|tdays");
		}

		// Заполнение фильтра
		public void Fill()
		{
			String text = Request.QueryString["t"];

			// Значения по умолчанию - за все время
			if (Utils.IsStringEmpty(text))
			{
				RegisterHiddenField("startMode", "5");
				rb5.Checked = true;
				return;
			}

			// Текст в кодировке UTF8 -----
			text = System.Text.Encoding.UTF8.GetString(
				System.Text.Encoding.Convert(System.Text.Encoding.UTF8, 
				System.Text.Encoding.GetEncoding(1251),
				System.Text.Encoding.UTF8.GetBytes(
				Request.QueryString["t"])));
			// Lowercasing makes the keyword checks below case-insensitive.
			text = text.ToLower();

			// The checks run in a fixed order and the first match wins, so a text holding both
			// "мес" and "за" is read as a month count.
			try
			{	// С какой даты по какую
				if (text.IndexOf("между") != -1)
				{
					// For "между A и B" the part after "между" is split on 'и', giving A and B
					// after trimming; further pieces are ignored.
					String[] s = ((String) text.Split(new String[] {"между"}, StringSplitOptions.None)[1]).Split('и');
					wdcfrom.Value = s[0].Trim();
					wdcto.Value = s[1].Trim();
					rb1.Checked = true;
					RegisterHiddenField("startMode", "1");
					return;
				}

				// За сколько месяцев
				if (text.IndexOf("мес") != -1)
				{
					// The count is the first word after the first '.', e.g. "x. 3 мес" gives "3";
					// text without a '.' throws and falls to the default.
					tmonths.Text = ((String) text.Split('.')[1].Trim()).Split(' ')[0].Trim();
					RegisterHiddenField("startMode", "3");
					rb3.Checked = true;
					return;
				}

				// За сколько дней
				if (text.IndexOf("дн") != -1)
				{
					tdays.Text = ((String) text.Split('.')[1].Trim()).Split(' ')[0].Trim();
					RegisterHiddenField("startMode", "4");
					rb4.Checked = true;
					return;
				}

				// За какое число
				if (text.IndexOf("за") != -1)
				{
					// Everything after the first "за", trimmed, becomes the single date.
					String[] s = (String[]) text.Split(new String[] {"за"}, StringSplitOptions.None);
					wdcby.Value = s[1].Trim();
					rb2.Checked = true;
					RegisterHiddenField("startMode", "2");
					return;
				}
			}
			catch (Exception){}

			// Значения по умолчанию
			RegisterHiddenField("startMode", "5");
			rb5.Checked = true;
		}
		
		#endregion Custom Methods
	}
}
