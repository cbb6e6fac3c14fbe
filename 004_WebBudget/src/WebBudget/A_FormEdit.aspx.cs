using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using AjaxPro;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.DataHelpers;

namespace WebBudget
{
	/// <summary>
	/// Серверная часть формы редактирования документа (FormEdit, FormSave). Запрос с документом
	/// клиента (поля data, oa, columns, dei; rn - номер формы) проходит контроль (процедура
	/// CONTROL_DOC над временными таблицами формы): без замечаний документ сохраняется (SAVE_DOC) и
	/// в ответ пишется ссылка записи; с замечаниями документ и его заголовок кешируются для
	/// FormSave (document&lt;rn&gt;, documentTitle), и открывается протокол контроля.
	/// </summary>
	public class A_FormEdit : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormEdit));

			if (Request["data"] == null) return;

			string rn = Request["rn"];
			Document doc = Document.DocumentByClient(Context);
			doc.RandomNumber = rn;
			doc.Data.AliasTable = UtilsConvert.AliasTableByObjectAliases(doc.Data.ObjectAliases);
			doc.Data.Columns = FormData.GetColumnsInfo(doc.Data);

			Control(doc);
			if (Utils.IsStringEmpty(doc.ValueCheck))
			{
				Response.Write(Save(doc));
				Response.End();
				return;
			}

			WBCache.Set(doc, "document" + rn);
			WBCache.Set(FormSchema.GetDocumentSettings(doc.Code).Title, "documentTitle");
			Response.Redirect(string.Format("FormSave.aspx?rn={0}&new={1}", HttpUtility.UrlEncode(rn), doc.Link.StartsWith("-") ? 1 : 0));
		}

		/// <summary>
		/// Сохранение документа, прошедшего контроль с замечаниями, которые его сохранению не мешают
		/// (кнопка "Сохранить" протокола контроля FormSave). Возвращает ссылку записи.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static string SaveDocument(string rn)
		{
			Document doc = WBCache.Get("document" + rn) as Document;
			if (doc == null)
			{
				throw new Exception("Не извлечен из кеша document" + rn);
			}
			if (!Utils.IsStringsEqual(doc.ValueCheck, "2"))
			{
				throw new Exception("Документ не прошел контроль и не может быть сохранен");
			}
			return Save(doc);
		}

		/// <summary>
		/// Контроль документа: протокол (HTML) в TextMildCheck, резолюция (1 - сохранять нельзя,
		/// 2 - можно) в ValueCheck; без замечаний ValueCheck пуст.
		/// </summary>
		private static void Control(Document doc)
		{
			DataSet protocol = Execute("CONTROL_DOC", doc);
			bool noRemarks = protocol.Tables.Count == 0 || protocol.Tables[0].Rows.Count == 0;
			DataRow row = HtmlReportHelper.GetHtmlCodeRow(CommandArgumentsBuilder.Create(), protocol);
			doc.TextMildCheck = noRemarks ? string.Empty : Convert.ToString(row[0]);
			doc.ValueCheck = noRemarks ? string.Empty : Convert.ToString(row[1]);
		}

		/// <summary>
		/// Сохранение документа; сохраненные данные и скрипты заполнения кешируются для ShowSavedData
		/// (ds, insert).
		/// </summary>
		private static string Save(Document doc)
		{
			DataSet result = Execute("SAVE_DOC", doc);
			WBCache.Set(doc.Data.Values, "ds");
			WBCache.Set(doc.Data.SQLScriptsInsert, "insert");
			Logger.Info(string.Format("Документ [{0}] сохранен", doc.Code));
			return result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0 ? Convert.ToString(result.Tables[0].Rows[0]["link"]) : doc.Link;
		}

		/// <summary>
		/// Процедура над временными таблицами формы, заполненными данными документа.
		/// </summary>
		private static DataSet Execute(string procedure, Document doc)
		{
			SqlCommand command = new SqlCommand(procedure) { CommandType = CommandType.StoredProcedure };
			command.Parameters.AddWithValue("@cObjCode", doc.Code);
			return SqlCommon.ExecuteDataSet(command, doc.Data.SQLScriptsCreate, doc.Data.SQLScriptsInsert);
		}
	}
}
