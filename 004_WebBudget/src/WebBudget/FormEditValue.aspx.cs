using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Sql;
using System.Data.SqlClient;

using Infragistics.WebUI.WebSchedule;

namespace WebBudget
{
	/// <summary>
	/// Окно для редактирования константы в отчете
	/// </summary>
	public class FormEditValue : System.Web.UI.Page
	{
		#region Конфигурация

		
		/// <summary>
		/// This page shares the "UserSettingsViewState" session key with FormChoiceDocCode.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["UserSettingsViewState"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["UserSettingsViewState"] = viewState;
		}

		#endregion

		#region Элементы управления

		protected System.Web.UI.WebControls.Label lbCaption;

		protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcText;

		protected System.Web.UI.WebControls.TextBox tbField;

		protected System.Web.UI.WebControls.Button btOk;

		protected System.Web.UI.WebControls.Button btCancel;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;


		#endregion

		/// <summary>
		/// Загружает данные на страницу
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			            // время кеширования - немедленное. тем самым предлагаем делать измененные данные клиентского скрипта, остававшегося необновленным
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// The caption comes from the posted form and is HTML-encoded before display.
			lbCaption.Text = HttpUtility.HtmlEncode(Request.Form["lbText"]); // переменная "Заголовок"

			string ctrlCode = Request.Form["ctrlCode"]; // переменная "КодКонтрола"
			string value    = Request.Form["ctrlValue"]; // переменная "Значение"
			string docRN    = Request.Form["docRN"];

			// проверяем переменную ctrlCode на вшивость
			if (Utils.IsStringEmpty(ctrlCode))
				throw new Exception("Не задан код контрола");

			// проверяем переменную docRN на вшивость
			if (Utils.IsStringEmpty(docRN))
				throw new Exception("Не задан docRN(для извлечения документа из кеша)");

			// проверяем задан ли код контрола по маске
			if (ctrlCode.Split('.').Length<2)
				throw new Exception("Задан неверный код контрола (нет разделителя '.')");

			// попытка получить документ из кеша
			Document document= WBCache.Get("document"+docRN) as Document;

			// попытка получить документ из кеша неудачна
			if (document==null)
				throw new Exception("Не извлечен из кеша document"+docRN);

            //картинка для изменения значения в документе
			// получаем имя картинки и имя колонки из кода контрола
			string imageName = ctrlCode.Split('.')[0];
			// Only the first two dot-separated parts are used: "img.col.x" gives table "img" and
			// column "col".
			string columnName = ctrlCode.Split('.')[1];

			// получим таблицу по имени картинки
			DataTable imageTable = document.Data.CurrentTable(imageName);

			// проверяем есть ли колонка с данным именем
			if(!imageTable.Columns.Contains(columnName))
				throw new Exception( string.Format("Не найдено поле [{0}] в данных документа", ctrlCode));

			// если колонка данных текстовая
			if(! imageTable.Columns[columnName].DataType.Equals( typeof(DateTime)) )
			{
				// Only DateTime columns get the date chooser. Every other type is edited as plain
				// text.
				wdcText.Visible = false;
				tbField.Text = value;
				// обработка нажатия на кнопку "ОК"
				btOk.Attributes["onclick"] = "window.returnValue=document.all['tbField'].value; window.close(); return false;";
			}
			else 
			{
				tbField.Visible = false;
				// The posted value is handed to the chooser as a string.
				wdcText.Value = value;
				wdcText.CalendarLayout.Calendar.LoadPreset(Context.Server.MapPath("presets/calendar2.xml"), true);
				wdcText.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
				wdcText.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
				wdcText.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
				wdcText.CalendarLayout.ShowYearDropDown = false;
				wdcText.CalendarLayout.ShowMonthDropDown = false;
				wdcText.CalendarLayout.ShowTitle = true;
				// An unset date shows as blank. On OK an empty date returns '', while Cancel
				// returns 'NAN', so the caller can tell clearing from cancelling.
				wdcText.NullDateLabel = "";



				// обработка нажатия на кнопку "ОК"
				btOk.Attributes["onclick"] = "var dv=igControlDataChooser('wdcText').getValue(); if (IsEmpty(dv)) { dv=''; } window.returnValue=dv; window.close(); return false;";
			}

			// обработка нажатия на кнопку "ОТМЕНА"
			btCancel.Attributes["onclick"] = "window.returnValue='NAN'; window.close(); return false;";
		}

		#region Код, автоматически добавленный конструктором WebForm

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 	Required method for Designer support - do not modify
		/// 	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
