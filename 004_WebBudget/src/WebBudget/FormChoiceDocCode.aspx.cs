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

namespace WebBudget
{
	/// <summary>
	/// Окно выбора из нескольких типов документов
	/// </summary>
	public class FormChoiceDocCode : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DropDownList ddlDocNames;

		protected System.Web.UI.WebControls.Button btOk;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;


		#region Конфигурация

		
		/// <summary>
		/// View state is kept in the session under "UserSettingsViewState" and not sent to the
		/// browser. FormEditValue uses the same key, so in one session the two pages overwrite each
		/// other's state.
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


		/// <summary>
		/// Загружает данные на страницу
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			            // время кеширования - немедленное. тем самым предлагаем делать измененные данные клиентского скрипта, остававшегося необновленным
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// modeCode is read from the posted form only, so the opener must POST it. A value in
			// the query string is ignored.
			string modeCode = Request.Form["modeCode"]; // переменная "КодРежима"

			// проверяем переменную modeCode на вшивость
			if (Utils.IsStringEmpty(modeCode))
				throw new Exception("Не задан modeCode");

			// запрос на получение данных
			string query =string.Format("EXECUTE_SERVICE_MODES @cModeCode='{0}'", modeCode.Replace("'", "''"));

			// делаем запрос
			using (DataSet dataSet=SqlCommon.ExecuteDataSet(query))
			{
				// условие успешного выполнения запроса
				if (dataSet==null)
					throw new Exception("Сервер не вернул данные");

				// The binding below reads Tables[0] and these two columns. Each missing piece gets
				// its own message, and an empty list is treated as an error.
				if (dataSet.Tables.Count==0)
					throw new Exception("Сервер не вернул данные (ни одной таблицы)");
				if (!dataSet.Tables[0].Columns.Contains("obj_name"))
					throw new Exception("Источник данных не содержит колонку OBJ_NAME");
				if (!dataSet.Tables[0].Columns.Contains("obj_code"))
					throw new Exception("Источник данных не содержит колонку OBJ_CODE");
				if (dataSet.Tables[0].Rows.Count==0)
					throw new Exception("Источник данных не содержит ни одной строки");

				ddlDocNames.DataSource		= dataSet.Tables[0];
				// Column names are matched without regard to case, so "OBJ_NAME" here is the
				// "obj_name" column checked above.
				ddlDocNames.DataTextField	= "OBJ_NAME";
				ddlDocNames.DataValueField	= "OBJ_CODE";
				ddlDocNames.DataBind();
			}

			// The dialog returns the OBJ_CODE of the selected item through window.returnValue.
			// "return false" stops the button from posting back.
			btOk.Attributes["onclick"]="window.returnValue=document.all['ddlDocNames'][document.all['ddlDocNames'].selectedIndex].value; window.close(); return false;";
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
