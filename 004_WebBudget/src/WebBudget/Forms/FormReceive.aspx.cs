/*
 * Receives a package of documents whose SQL scripts were put into WBCache under the package ID,
 * runs the SIMPLEEOD stored procedure over them and shows the returned rows as a table of
 * checkboxes. On load, LoadIntoDataBase runs the procedure with the cached create, insert and
 * additional scripts and reads its @Text output. TuneUpInterface then turns that text into the
 * page title and column headers. The package ID and document code go back to the browser as hidden
 * fields, and the client later calls AcceptDocuments with the checked links. That call runs
 * SIMPLEEOD again over a #links table of the chosen IDs, saves the result as an HTML file and
 * returns its web path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxPro;
using Microsoft.ApplicationBlocks.Data;
using Allabex.WCF.UploadService.Client;
using System.IO;
using System.Collections.Specialized;
using log4net;

namespace WebBudget.Forms
{
	public class FormReceive : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// Registration with AjaxPro lets the page's client script call AcceptDocuments.
			Utility.RegisterTypeForAjax(typeof (FormReceive));
			string packageID = Request["packageID"];

			string documentCode = Request["documentCode"];

			#region Проверим входные параметры
			if (Utils.IsStringEmpty(packageID))
			{
				Logger.Error("Не удалось принять документы [packageID] не задан.");
				throw new Exception("Не удалось принять документы [packageID] не задан.");
			}

			if (Utils.IsStringEmpty(documentCode))
			{
				Logger.Error("Не удалось принять документы [documentCode] не задан.");
				throw new Exception("Не удалось принять документы [documentCode] не задан.");
			}
			#endregion

			#region Получим данные из кеша
			// The three script lists share the package ID as key, each with a one-letter prefix;
			// AcceptDocuments reads the same keys, so the entries must still be cached when the
			// user accepts.
			StringCollection insertScript = WBCache.Get("i" + packageID) as StringCollection;

			StringCollection createSScript = WBCache.Get("c" + packageID) as StringCollection;

			StringCollection additionalSScript = WBCache.Get("a" + packageID) as StringCollection;

			// If any list is missing from the cache, the request stops here before any database
			// work.
			if (insertScript == null || createSScript == null || additionalSScript == null)
			{
				throw new NullReferenceException("Не удалось принять документы, не заданы SQL скрипты.");
			}
			#endregion

			string queryResult;
			DataSet dataset = LoadIntoDataBase(additionalSScript, createSScript, documentCode, insertScript, out queryResult);

			#region Произведем обработку результата
			if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0)
			{
				Logger.Error("Ошибка при приеме документов. DataSet после выполнения [SIMPLEEOD] пуст.");
				throw new Exception("Ошибка приема документов.");
			}

			if (Utils.IsStringEmpty(queryResult))
			{
				Logger.Error("Ошибка при приеме документов. Параметр @cText после выполнения [SIMPLEEOD] пуст.");
				throw new Exception("Ошибка приема документов.");
			}
			#endregion

			TuneUpInterface(dataset, queryResult);
			// These hidden fields carry the identifiers back to the client, which passes them to
			// AcceptDocuments.
			ClientScript.RegisterHiddenField("packageID", packageID);
			ClientScript.RegisterHiddenField("documentCode", documentCode);
			return;
		}

		private void TuneUpInterface(DataSet dataset, string queryResult)
		{
			#region Запишем в Интерфейс перечень документов по которым пришел расчетный результат
			ClientScript.RegisterHiddenField("documentsNumber", dataset.Tables[0].Rows.Count.ToString());

			Button accept = new Button();
			accept.Text = "Принять...";
			accept.Attributes["onclick"] = "acceptDocuments();return false;";
			this.FindControl("form1").Controls.Add(accept);

			Label lb = new Label();
			lb.Text = "<hr>";
			this.FindControl("form1").Controls.Add(lb);

			// The first '&'-separated item is the title and the rest are headers, so
			// "T&Number&Date" gives the title "T" and the header cells checkbox, "Number", "Date".
			string[] capture = queryResult.Split('&');

			Header.Title = capture[0];

			// Putting the marker "M" in place of the title makes the loop write the select-all
			// checkbox as the first header cell.
			capture[0] = "M";
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<TABLE style='background-color:Black;border-style:none' border='0' cellpadding = '3' cellspacing='1'>");
			html.AppendFormat("<TR style='background-color:#CCEECC'>");
			// The headers come from @Text, not from the DataSet columns, so they line up with the
			// body only if the procedure returns one header per non-link column.
			foreach (string captureItem in capture)
			{
				if (captureItem != "M")
				{
					html.AppendFormat("<TD>{0}</TD>", HttpUtility.HtmlEncode(captureItem));
				}
				else
				{
					html.AppendFormat("<TD><input type='checkbox' name ='all' id ='all' onclick='invert();'/></TD>");
				}
			}
			html.AppendFormat("</TR>");

			bool zebra = false;

			foreach (DataRow row in dataset.Tables[0].Rows)
			{
				// The assignment flips zebra before it is tested, so the first row is #EEEEEE, the
				// second #DDDDDD, and so on alternately.
				if (zebra = !zebra)
				{
					html.AppendFormat("<TR style='background-color:#EEEEEE'>");
				}
				else
				{
					html.AppendFormat("<TR style='background-color:#DDDDDD'>");
				}
				html.AppendFormat("<TD>");
				// Each row's checkbox is named option_ plus its link value and starts checked; the
				// link column itself is left out of the visible cells below.
				html.AppendFormat("<input type='checkbox' name ='option_{0}' id ='option_{0}' checked/>", HttpUtility.HtmlAttributeEncode(row["link"].ToString()));
				html.AppendFormat("</TD>");
				foreach (DataColumn column in dataset.Tables[0].Columns)
				{
					if (column.ColumnName != "link")
					{
						html.AppendFormat("<TD>");
						html.Append(HttpUtility.HtmlEncode(row[column].ToString()));
						html.AppendFormat("</TD>");
					}
				}

				html.AppendFormat("</TR>");
			}


			html.AppendFormat("</TABLE>");


			lb = new Label();
			lb.Text = html.ToString();
			this.FindControl("form1").Controls.Add(lb);
			#endregion
		}

		private static DataSet LoadIntoDataBase(StringCollection additionalScripts, StringCollection createScripts, string documentCode, StringCollection insertScripts, out string queryResult)
		{

			#region Выполним загрузку временных и результирующих таблиц
			SqlCommand sqlCommand;
			DataSet dataset;
			try
			{
				sqlCommand = new SqlCommand("SIMPLEEOD");
				sqlCommand.CommandType = CommandType.StoredProcedure;

				// The Char parameter is sized to the code's length, so the code is passed without
				// padding.
				sqlCommand.Parameters.Add("@ObjCode", SqlDbType.Char, documentCode.Length);
				sqlCommand.Parameters["@ObjCode"].Value = documentCode;

				sqlCommand.Parameters.Add("@isShowList ", SqlDbType.Int);
				sqlCommand.Parameters["@isShowList "].Value = 1;

				// @Text is an output parameter and is read only after the procedure has run.
				sqlCommand.Parameters.Add("@Text", SqlDbType.VarChar, 8000);
				sqlCommand.Parameters["@Text"].Direction = ParameterDirection.Output;

				dataset = SqlCommon.ExecuteDataSet(sqlCommand, createScripts, insertScripts, additionalScripts);
				queryResult = sqlCommand.Parameters["@Text"].Value.ToString();

			}
			catch (SqlException exception)
			{
				Logger.Error("Не удалось принять документы.", exception);
				throw new Exception(string.Format("Ошибка загрузки документов [{0}-{1}]", exception.Procedure, exception.Message));
			}
			catch (Exception exception)
			{
				Logger.Error("Не удалось принять документы.", exception);
				throw new Exception(string.Format("Ошибка загрузки документов [{0}]", exception.Message));
			}
			return dataset;
			#endregion
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string AcceptDocuments(string links, string packageID, string documentCode)
		{
			#region Получим данные из кеша
			StringCollection insertScripts = WBCache.Get("i" + packageID) as StringCollection;

			StringCollection createScripts = WBCache.Get("c" + packageID) as StringCollection;

			StringCollection additionalScripts = WBCache.Get("a" + packageID) as StringCollection;
			#endregion

			// A non-empty message from the checks is thrown as the AJAX error.
			string checkResult = CheckoutParametrs(additionalScripts, createScripts, documentCode, insertScripts, links, packageID);

			if (!Utils.IsStringEmpty(checkResult))
			{
				throw new Exception(checkResult);
			}

			FormData formData;
			try
			{
				// Only the loaded form's SQLScriptsCreate is used, in the procedure call below.
				formData = FormData.Load(documentCode, "-1", "0");
			}
			catch (Exception exc)
			{
				throw ErrorManager.ErrorAJAX(exc, "Ошибка при загрузке нового документа, для получения SQL скриптов генерации временных таблиц.");
			}

			// Links are comma-separated with possible stray commas at either end, e.g. ",12,15,"
			// becomes ["12", "15"].
			string trimedLINKs = links.Trim(',');
			string[] linkIDs = trimedLINKs.Split(',');

			StringCollection temporaryTable;
			
			SqlCommand sqlCommand;

			DataSet dataset;
			try
			{
				temporaryTable = new StringCollection();
				temporaryTable.Add("create table #links (link int)");
				foreach (string eodVariable in linkIDs)
				{
					// Each ID is parsed as int before it goes into the SQL text, e.g. "12" gives
					// "insert #links (link) values (12)". Non-numeric text throws and is reported
					// through the catch below.
					temporaryTable.Add(string.Format("insert #links (link) values ({0})", int.Parse(eodVariable)));
				}

				sqlCommand = new SqlCommand("SIMPLEEOD");
				sqlCommand.CommandType = CommandType.StoredProcedure;

				sqlCommand.Parameters.Add("@ObjCode", SqlDbType.Char, documentCode.Length);
				sqlCommand.Parameters["@ObjCode"].Value = documentCode;


				// The procedure gets only the name of the temporary table that the scripts above
				// create.
				sqlCommand.Parameters.Add("@TableEodLinks", SqlDbType.Char, "#links".Length);
				sqlCommand.Parameters["@TableEodLinks"].Value = "#links";

				// The #links scripts are passed first, ahead of the cached scripts and the form's
				// create scripts.
				dataset = SqlCommon.ExecuteDataSet(sqlCommand, temporaryTable, createScripts, insertScripts, additionalScripts, formData.SQLScriptsCreate);
			}
			catch (Exception exc)
			{
				throw ErrorManager.ErrorAJAX(exc, "Ошибка при выполнении процедуры контроля и сохранения [{0}]");
			}
			string documnetCtlCode = "";
			try
			{
				documnetCtlCode = HTMLReport.GetHtmlCode(dataset).HTMLCode;
			}
			catch (Exception exc)
			{
				throw ErrorManager.ErrorAJAX(exc, "Ошибка генерации протокола [{0}]");
			}
			try
			{
				string filename = "{0}.html";
				// The current tick count makes the file name unique for each call.
				filename = string.Format(filename, DateTime.Now.Ticks);
				string documentCtlPath = string.Format(@"{0}\{1}", PathProvider.TempFolder, filename);
				File.WriteAllText(documentCtlPath, documnetCtlCode, Encoding.GetEncoding(1251));
				string responseCtlPath = string.Format(@"{0}/{1}", PathProvider.TempFolderWithoutPath, filename);
				return responseCtlPath;
			}
			catch (Exception exc)
			{
				throw ErrorManager.ErrorAJAX(exc, "Ошибка при записи результата контроля приема документов.");
			}
		}

		/// <summary>
		/// Checks run in order, and the first failure's message is returned; null means every check
		/// passed.
		/// </summary>
		private static string CheckoutParametrs(StringCollection additionalScripts, StringCollection createScripts, string documentCode, StringCollection insertScripts, string links, string packageID)
		{
			#region Проверим основные входные параметры
			if (Utils.IsStringEmpty(packageID))
			{
				return "Не удалось осуществить прием документов. Не задан ID поссылки.";
			}

			// A value made only of commas, such as ",,,", counts as no documents selected.
			if (Utils.IsStringEmpty(links) || Utils.IsStringEmpty(links.Trim(',')))
			{
				return "Не удалось осуществить прием документов. Не выбраны документы к приему.";
			}

			if (Utils.IsStringEmpty(documentCode))
			{
				return "Не удалось осуществить прием документов. Неизвестен код принимаемых документов.";
			}

			if (insertScripts == null || createScripts == null || additionalScripts == null)
			{
				return "Не удалось осуществить прием документов. Ошибка при получении SQL скриптов.";
			}
			return null;
			#endregion
		}

		#region ASP.NET Generated code
		/// <summary>
		/// TuneUpInterface finds this form by its id "form1" and adds the button and table to it.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		#endregion
	}
}
