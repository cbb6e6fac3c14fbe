using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebNavigator;

namespace WebBudget
{
	/// <summary>
	/// Структура документа
	/// </summary>
	public class FormDocRelation : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.ImageButton sep1;
		protected System.Web.UI.WebControls.ImageButton btSysJ;
		protected System.Web.UI.WebControls.ImageButton btUnload;

		protected System.Web.UI.WebControls.Label NameDocumnet;

		protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree uwtTree;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		private string link;
		private string code;

		/// <summary>
		/// Загружает данные на страницу
		/// </summary>
		protected void Page_Load(object sender,System.EventArgs e)
		{
            // время кеширования - немедленное. тем самым предлагаем делать измененные данные клиентского скрипта, остававшегося необновленным
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// Both values come from the query string and are kept in fields for InitWebForm.
			link= Request.QueryString["link"];
			code= Request.QueryString["code"];
			
			// Lets client script call the static AjaxMethod members of this class.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormDocRelation));

			DocRelation.Fill(link,code,uwtTree);
			// InitWebForm reads DocRelation.NameDocument, so it runs after Fill.
			InitWebForm();
		}

		/// <summary>
		/// Конфигурирует визуальные компоненты страницы
		/// </summary>
		private void InitWebForm()
		{
			// Hidden fields pass the document code and link to client script.
			Utils.CreateHiddenField("DocCode",code,Controls);
			Utils.CreateHiddenField("DocLink",link,Controls);

			NameDocumnet.Text = DocRelation.NameDocument;

			btUnload.Attributes["onclick"] = "UnloadStruct(); return false;";
			btSysJ.Attributes["onclick"] = "OpenJournal(); return false;";
		}

		#region Обработчики событий AJAX

		/// <summary>
		/// Получить структуру документа в виде строки для печати с помощью JavaScript
		/// </summary>
		/// <param name="link">bud_link документа</param>
		/// <returns>Структура документа</returns>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static string GetStructureDocument(int link)
		{
			try
			{
				// запрос
				string m_query=String.Format("exec DOC @cLink={0}",link);

				using (DataSet dataSet=SqlCommon.ExecuteDataSet(m_query))
				{
					// условие успешного выполнения запроса
					if (dataSet==null)
						throw new Exception("Сервер не вернул данные");

					// Each table starts with "|". A header row and a dashed line are written only
					// when the table has more than one column. Each row's values are followed by
					// five spaces, and the row ends with "|". For example, columns A, B with one
					// row 1, 2 give "|A     B     |----...|1     2     |".
					string strHTML="";
					foreach (DataTable table in dataSet.Tables)
					{
						strHTML+="|";
						// создаем заголовок для таблицы
						if (table.Columns.Count>1)
						{
							foreach(DataColumn column in table.Columns)
								strHTML+=column.ColumnName+"     ";
							strHTML+="|--------------------------------------------------------------------------------|";
						}

						foreach (DataRow row in table.Rows)
						{
							foreach (DataColumn column in table.Columns)
							{
								strHTML+=row[column].ToString()+"     ";
							}	
							strHTML+="|";
						}
					}

					return strHTML;
				}
			}
			catch(Exception ex)
			{
				// Any failure is rethrown in the form built by ErrorManager.ErrorAJAX for the AJAX
				// caller.
				throw ErrorManager.ErrorAJAX(ex);
			}
		}

		/// <summary>
		/// Получить системный журнал в виде строки для печати с помощью JavaScript
		/// </summary>
		/// <param name="link">bud_link документа</param>
		/// <param name="code">bud_bcode документа</param>
		/// <returns>Системный журнал</returns>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public static string GetSysJournal(string link,string code)
		{
			try
			{
				// получаем идентификатор документа
				string dataObjId=SqlCommon.GetScalar(string.Format("select dbo.obj_id('{0}')",(code ?? "").Replace("'", "''")));
				
				// делаем запрос на получение данных
				string m_query=string.Format("exec dbo.events_get_info_doc @nLinkDoc={0},@nObj={1}",ToSqlNumber(link),dataObjId);

				using (DataSet dataSet=SqlCommon.ExecuteDataSet(m_query))
				{
					// конвертируем данные в код HTML
					return HTMLReport.GetHtmlCode(dataSet).HTMLCode;
				}
			}
			catch(Exception ex)
			{
				throw ErrorManager.ErrorAJAX(ex,string.Format("Ошибка GetSysJournal({0},{1}))",link,code));
			}
		}

		#endregion

		/// <summary>
		/// Приводит значение к числу для подстановки в запрос
		/// </summary>
		private static string ToSqlNumber(string value)
		{
			// Leading and trailing spaces are accepted. For example, " 42" gives "42", while
			// "abc", "" or null give the SQL literal NULL.
			long number;
			return long.TryParse(value, out number) ? number.ToString() : "NULL";
		}
	}
}
