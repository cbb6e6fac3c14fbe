/*
 * Sets up a form for calculating limits and runs that calculation on demand from client script.
 * Page_Load fills the period and rounding lists, configures the two date choosers and the two
 * read-only selection editors, and wires both buttons to client functions that cancel the normal
 * submit. The page type is registered with AjaxPro so the browser can call ExecLimitRospis
 * directly. That method passes the chosen options to the BR_GEN_LBO stored procedure, loads the
 * selected account and classification links into temporary tables, and returns the first cell of
 * the procedure's first result table.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using Microsoft.ApplicationBlocks.Data;

using AjaxPro;
using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.UltraWebGrid;

namespace WebBudget
{
	/// <summary>
	/// Форма расчета лимитов по росписи
	/// </summary>
	public class FormExLimitRospis : System.Web.UI.Page, IRequiresSessionState
	{
        protected System.Web.UI.WebControls.Label Label1;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser tDate;
        protected System.Web.UI.WebControls.Label Label3;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser tDateDoc;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.DropDownList ddlPeriod;
        protected System.Web.UI.WebControls.RadioButtonList nMode;
        protected System.Web.UI.WebControls.RadioButtonList UseChanges;
        protected System.Web.UI.WebControls.RadioButtonList FullRecalc;
        protected Infragistics.WebUI.WebDataInput.WebTextEdit dAccounts;
        protected Infragistics.WebUI.WebDataInput.WebTextEdit dEK;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.DropDownList ddlRound;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.TextBox Percent;
        protected System.Web.UI.WebControls.Button btExec;
        protected System.Web.UI.WebControls.Button btExit;
        protected System.Web.UI.HtmlControls.HtmlForm form1;

		#region ВЫЧИСЛЯЕМЫЕ СВОЙСТВА СТРАНИЦЫ

        /// <summary>
        /// Ссылка на профиль текущего пользователя
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            // Hides Page.Profile with a typed view of Context.Profile; the cast throws
            // InvalidCastException if the configured profile is of another type.
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        /// <summary>
        /// Ссылка на приложение
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            // Typed view of the running application object; the cast fails with
            // InvalidCastException if the application class is not ASP.global_asax.
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

		#endregion		
		#region ОБРАБОТКА СОБЫТИЙ СТРАНИЦЫ

        /// <summary>
        /// Событие загрузки страницы
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Disables caching so every request rebuilds the form, and the date choosers default
            // to the current day rather than a cached one.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Регистрация внутренних методов класса для их вызова на клиенте
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormExLimitRospis));

			// The selected index, 0 to 3, follows the order in which the quarters are added here.
			ddlPeriod.Items.Add("I квартал");
			ddlPeriod.Items.Add("II квартал");
			ddlPeriod.Items.Add("III квартал");
			ddlPeriod.Items.Add("IV квартал");

			// Rounding choices by index: 0 no rounding, 1 rubles, 2 hundreds of rubles, 3
			// thousands of rubles.
			ddlRound.Items.Add("Не округлять");
			ddlRound.Items.Add("рублей");
			ddlRound.Items.Add("сотен рублей");
			ddlRound.Items.Add("тысяч рублей");

            ddlPeriod.SelectedIndex = 0;
            ddlRound.SelectedIndex = 0;

            //  Календарь tDate
            tDate.CalendarLayout.Calendar.LoadPreset(Server.MapPath("presets/calendar2.xml"), true);
            tDate.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
            tDate.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            tDate.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
            tDate.CalendarLayout.ShowYearDropDown = false;
            tDate.CalendarLayout.ShowMonthDropDown = false;
            tDate.CalendarLayout.ShowTitle = true;
            // When the main date is cleared it shows today's date as its label, while tDateDoc
            // below uses an empty label and so shows blank.
            tDate.NullDateLabel = DateTime.Now.ToShortDateString();
            tDate.Value = DateTime.Now;
            tDate.Width = 80;

            //  Календарь tDateDoc
            tDateDoc.CalendarLayout.Calendar.LoadPreset(Server.MapPath("presets/calendar2.xml"), true);
            tDateDoc.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
            tDateDoc.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            tDateDoc.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
            tDateDoc.CalendarLayout.ShowYearDropDown = false;
            tDateDoc.CalendarLayout.ShowMonthDropDown = false;
            tDateDoc.CalendarLayout.ShowTitle = true;
			tDateDoc.NullDateLabel = "";
            tDateDoc.Value = DateTime.Now;
            tDateDoc.Width = 80;

            nMode.SelectedIndex = 0;
			UseChanges.SelectedIndex = 0;
			FullRecalc.SelectedIndex = 0;
            // Default of 100 is set as text, while ExecLimitRospis receives Percent as an int.
            Percent.Text = "100";

			dAccounts.LoadPreset(Server.MapPath("presets/silvertext.xml"), true);
			dAccounts.ButtonsAppearance.CustomButtonDisplay = ButtonDisplay.OnRight;
			dAccounts.ButtonsAppearance.CustomButtonImageUrl = "elipses.gif";
			dAccounts.ImageDirectory = "images/ig/";
			dAccounts.HorizontalAlign = HorizontalAlign.Left;
			dAccounts.ButtonsAppearance.ButtonStyle.BorderStyle = BorderStyle.None;
			// The ellipsis button calls the named client function; because the editor is
			// read-only, its count text changes only through that script.
			dAccounts.ClientSideEvents.CustomButtonPress = "CallAccountDictionary";
			dAccounts.Text = "Отобрано: 0 записей";
			dAccounts.ReadOnly = true;

			dEK.LoadPreset(Server.MapPath("presets/silvertext.xml"), true);
			dEK.ButtonsAppearance.CustomButtonDisplay = ButtonDisplay.OnRight;
			dEK.ButtonsAppearance.CustomButtonImageUrl = "elipses.gif";
			dEK.ImageDirectory = "images/ig/";
			dEK.HorizontalAlign = HorizontalAlign.Left;
			dEK.ButtonsAppearance.ButtonStyle.BorderStyle = BorderStyle.None;
			dEK.ClientSideEvents.CustomButtonPress = "CallEKDictionary";
			dEK.Text = "Отобрано: 0 записей";
			dEK.ReadOnly = true;

            btExit.Attributes["onclick"] = "window.close();return false;";
			// Each handler ends with return false, which cancels the form submit, so the
			// calculation runs only through the ExecLimits script call and Exit just closes the
			// window.
			btExec.Attributes["onclick"] = "ExecLimits();return false;";
		}

		#endregion
		#region ПУБЛИЧНЫЕ МЕТОДЫ КЛАССА

		/// <summary>
		/// Расчет лимитов по росписи
		/// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string ExecLimitRospis(string tDate, string tDateDoc, int nMode, int UseChanges, int FullRecalc, int DocPeriod, int Round, int Percent,
			string[] linksACCOUNT, string[] linksEK)
        {
			// Any failure here, including a parse error and the missing-result exception below, is
			// passed to ErrorManager.ErrorAJAX, and the exception it returns is thrown back to the
			// Ajax caller.
			try
			{
				SqlCommand loCommand = new SqlCommand("BR_GEN_LBO");
				
				loCommand.CommandType = CommandType.StoredProcedure;
                
				// Integer options go to the procedure unchanged, exactly as the client sent them.
				loCommand.Parameters.Add("@nMode", SqlDbType.Int);
				loCommand.Parameters["@nMode"].Value = nMode;
				
				loCommand.Parameters.Add("@DocPeriod", SqlDbType.Int);
				loCommand.Parameters["@DocPeriod"].Value = DocPeriod;

				loCommand.Parameters.Add("@FullRecalc", SqlDbType.Int);
				loCommand.Parameters["@FullRecalc"].Value = FullRecalc;

				loCommand.Parameters.Add("@UseChanges", SqlDbType.Int);
				loCommand.Parameters["@UseChanges"].Value = UseChanges;

				loCommand.Parameters.Add("@Round", SqlDbType.Int);
				loCommand.Parameters["@Round"].Value = Round;

				loCommand.Parameters.Add("@Percent", SqlDbType.Int);
				loCommand.Parameters["@Percent"].Value = Percent;

				// Both dates are passed as VarChar strings, so turning them into dates is left to
				// the stored procedure.
				loCommand.Parameters.Add("@Date", SqlDbType.VarChar);
				loCommand.Parameters["@Date"].Value = tDate;

				loCommand.Parameters.Add("@DateDoc", SqlDbType.VarChar);
				loCommand.Parameters["@DateDoc"].Value = tDateDoc;

				// The table parameter is added under the same length condition that creates the
				// table below, so the procedure is given a table name only when that table is
				// filled.
				if (linksACCOUNT.Length > 1)
				{
					loCommand.Parameters.Add("@TableAccounts", SqlDbType.VarChar);
					loCommand.Parameters["@TableAccounts"].Value = "#temptable1";
				}

				if (linksEK.Length > 1)
				{
					loCommand.Parameters.Add("@TableItems", SqlDbType.VarChar);
					loCommand.Parameters["@TableItems"].Value = "#temptable2";
				}

				// создаем и заполняем таблицы счетов и бюджетной классификации, чтобы передать их как таблицы
				StringCollection loTableFill = new StringCollection();

				if (linksACCOUNT.Length > 1)
				{
					// A # prefix makes this a SQL Server local temporary table, visible only on
					// the connection that created it, which is why these statements are handed to
					// SqlCommon.ExecuteDataSet together with the procedure call.
					loTableFill.Add("create table #temptable1 (link int)");

					// The loop stops before the last element; for {"12","34",""} it inserts 12 and
					// 34. int.Parse throws FormatException on a non-number, so only integers reach
					// the SQL text.
					for (int i = 0; i < linksACCOUNT.Length-1; i++) 
					{
						loTableFill.Add(string.Format("insert into #temptable1 values({0})", int.Parse(linksACCOUNT[i])));
					}
				}

				if (linksEK.Length > 1)
				{
					loTableFill.Add("create table #temptable2 (link int)");

					for (int i = 0; i < linksEK.Length-1; i++) 
					{
						loTableFill.Add(string.Format("insert into #temptable2 values({0})", int.Parse(linksEK[i])));
					}
				}

				// Receives both the procedure command and the list of create and insert statements
				// for the temporary tables.
				System.Data.DataSet cmdSet = SqlCommon.ExecuteDataSet(loCommand, loTableFill);
				
				// Each check guards the next index. A DBNull cell passes the null test and
				// ToString yields an empty string. When any check fails, the "no protocol found"
				// exception is thrown and wrapped by the catch below.
				if (cmdSet != null && cmdSet.Tables.Count > 0 &&  
					cmdSet.Tables[0].Rows.Count > 0 && cmdSet.Tables[0].Columns.Count > 0 &&
					cmdSet.Tables[0].Rows[0][0] != null)
				{
					return cmdSet.Tables[0].Rows[0][0].ToString();
				} 
				else throw new Exception("Протокола не обнаружено");
			}
			catch(Exception err)
			{
				// The message names the procedure and the operation, to go with the original
				// exception.
				throw ErrorManager.ErrorAJAX(err, "Ошибка выполнения BR_GEN_LBO (Расчет лимитов по данным росписи)");
			}
		}
		#endregion
	}
}
