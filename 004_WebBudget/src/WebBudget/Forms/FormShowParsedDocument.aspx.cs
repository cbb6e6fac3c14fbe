/*
 * Parses an uploaded package file, lists its documents, and lets client script accept selected
 * ones through an AjaxPro call that loads them into SQL Server and runs the SIMPLEEOD control
 * procedure. Page_Load reads documentCode and packageID from the request, parses the first file
 * cached under packageID with ParsePackage and calls PushDataToSession. It also emits hidden
 * fields that carry the values AcceptDocuments takes. AcceptDocuments reads data cached under keys
 * built from packageID, gets the control result, renders it as an HTML protocol, writes it to a
 * file and returns that file's URL.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Generic;
using App_Code.WebSigner;

using WebBudget.Forms;

namespace WebBudget.Forms
{
	public partial class FormShowParsedDocument : System.Web.UI.Page
	{
		protected Button btAcceptDocuments;
		protected Label documentsList;
		protected HtmlForm form1;

		protected void Page_Load(object sender, EventArgs e)
		{
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// Exposes AcceptDocuments to client script. The button runs the client-side
			// AcceptDocuments() and returns false, so clicking it causes no postback.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormShowParsedDocument));

			btAcceptDocuments.Attributes["onclick"] = "AcceptDocuments();return false;";

			string documentCode = Request["documentCode"];
			if (Utils.IsStringEmpty(documentCode))
			{
				Logger.Error("Не задан код документа.");
				throw new Exception("Не задан код документа." );
			}

			string packageID = Request["packageID"];
			if (Utils.IsStringEmpty(packageID))
			{
				Logger.Error("Не задан идентификатор посылки.");
				throw new Exception("Не задан идентификатор посылки.");
			}

			List<string> files = WBCache.Get(packageID) as List<string>;
			// Only the first cached file is used; a missing or empty list gives null, which the
			// next check turns into an exception.
			string filename = files == null || files.Count == 0 ? null : files[0];

			if (Utils.IsStringEmpty(filename))
			{
				Logger.Error("Ошибка получения имени файла.");
				throw new Exception("Ошибка получения имени файла.");
			}

			
			Logger.Info("Начинаем разбор посылки.");
			ParsePackage parse = new ParsePackage(documentCode, filename);
			Logger.Info("Посылка разобрана.");
			
			// For this document code the list is never shown. Insert scripts are built, data is
			// pushed, and AcceptDocuments runs on the server with links 1 to 10. Response.Redirect
			// then ends the response, so the code below does not run.
			if(Utils.IsStringsEqual(documentCode, "DOCUMENTS_0531775"))
			{
				parse.FillCreateInsertScripts();
				parse.PushDataToSession(packageID);

				Response.Redirect(AcceptDocuments("1,2,3,4,5,6,7,8,9,10", packageID, documentCode, parse.m_isMinfinFormat.ToString()));
			}

			ClientScript.RegisterHiddenField("packageID", packageID);
			ClientScript.RegisterHiddenField("documentCode", documentCode);

			FileInfo fileInfo = new FileInfo(filename);
			Logger.Info("Отображаем список документов.");
			documentsList.Text = string.Format("{0} <b>{1}</b>{2}", "Принимаемый файл:", fileInfo.Name, parse.GetHTMLView());
			Logger.Info("Документы посылки отображены.");

			// Reached only on the listing path; the special code above has already redirected.
			parse.PushDataToSession(packageID);
			Header.Title = string.Format("Список принимаемых документов - [{0}]", Session["documentTitle"]);

			// Client script sends these values back as AcceptDocuments' arguments; m_format is the
			// bool's text, "True" or "False".
			ClientScript.RegisterHiddenField("m_links", parse.m_links);
			ClientScript.RegisterHiddenField("m_format", parse.m_isMinfinFormat.ToString());
			ClientScript.RegisterHiddenField("m_numberOfDocuments", parse.NumberOfParsedDocuments.ToString());
		}

		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public string AcceptDocuments(string links, string packageID, string documentCode, string format)
		{
			FormData formData;
			try
			{
				// The loaded form is used only for its SQLScriptsCreate, which both branches run
				// before the control procedure.
				formData = FormData.Load(documentCode, "-1", "0");
			}
			catch (Exception ex)
			{
				throw ErrorManager.ErrorAJAX(ex, "Ошибка при загрузке нового документа, для получения SQL скриптов генерации временных таблиц.");
			}
			DataSet ds = new DataSet();

			// This branch works from a cached DBF DataSet and table descriptors; the other works
			// from cached SQL script collections.
			if (Utils.IsStringsEqual(format, "false"))
			{
				DataSet dbfSet = WBCache.Get("dbf" + packageID) as DataSet;
				List<TableDescriptor> descriptors = WBCache.Get("table" + packageID) as List<TableDescriptor>;

				string inf = CheckoutParametrs(dbfSet, descriptors, links, packageID);

				// A value such as ",1,3," becomes ["1","3"]. Each entry goes through int.Parse, so
				// a non-numeric entry throws and is reported through ErrorAJAX.
				string[] infrms = links.Trim(',').Split(',');
				if (!Utils.IsStringEmpty(inf))
				{
					throw new Exception(inf);
				}

				try
				{
					using(SqlConnection conn = SqlCommon.NewSqlConnection())
					{
						StringCollection createLinks = new StringCollection();
						// #links is a temporary table tied to the connection, so every step up to
						// the procedure call shares this one connection.
						createLinks.Add("create table #links (link int)");
						foreach(string link in infrms)
						{
							createLinks.Add(string.Format("insert #links (link) values ({0})", int.Parse(link)));
						}

						SqlCommon.ExecuteNonQuery(conn, new StringCollection[] { createLinks, formData.SQLScriptsCreate });

						DataSet toInsert = new DataSet();
						
						SqlDataAdapter adapter = new SqlDataAdapter();
						SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
						// Creates each descriptor's table and fills its rows into toInsert under
						// descriptor.name. This gives each DataTable its schema before the DBF
						// data is copied in.
						foreach(TableDescriptor descriptor in descriptors)
						{
							SqlCommon.ExecuteNonQuery(conn, descriptor.sqlCreateTable);
							SqlCommand selCommand = new SqlCommand(descriptor.sqlSelTable, conn);
							adapter.SelectCommand = selCommand;
							adapter.Fill(toInsert, descriptor.name);
						}
						
						// Copies the DBF rows into the matching tables of toInsert.
						ParsePackage.CopyDataFromFoxToBuilded(toInsert, dbfSet);
						foreach(TableDescriptor descriptor in descriptors)
						{
							SqlCommand selCommand = new SqlCommand(descriptor.sqlSelTable, conn);
							adapter.SelectCommand = selCommand;
							// RefreshSchema makes the command builder regenerate its commands for
							// the table now selected. Without it, Update would reuse the previous
							// table's commands.
							builder.RefreshSchema();
							adapter.Update(toInsert, descriptor.name);
						}
						// Marks all rows unchanged once every table has been written.
						toInsert.AcceptChanges();
						SqlCommand cmd = new SqlCommand("SIMPLEEOD", conn);
						cmd.CommandType = CommandType.StoredProcedure;
						// Char parameters are sized to the exact length of their values, so
						// nothing is padded or cut.
						cmd.Parameters.Add("@ObjCode", SqlDbType.Char, documentCode.Length);
						cmd.Parameters["@ObjCode"].Value = documentCode;
						cmd.Parameters.Add("@TableLinks", SqlDbType.Char, "#links".Length);
						cmd.Parameters["@TableLinks"].Value = "#links";

						Logger.Info("Посылка готова к контролю. Вызов процедуры контроля.");
						ds = SqlCommon.ExecuteDataSet(conn, cmd);
						Logger.Info("Контроль завершен.");
					}
				}
				catch (Exception ex)
				{
					throw ErrorManager.ErrorAJAX(ex, "Ошибка при выполнении процедуры контроля и сохранения [{0}]");
				}
			}
			else
			{
				StringCollection insertScripts = WBCache.Get("i" + packageID) as StringCollection;
				StringCollection createScripts = WBCache.Get("c" + packageID) as StringCollection;
				StringCollection additionalScripts = WBCache.Get("a" + packageID) as StringCollection;

				string inf = CheckoutParametrs(additionalScripts, createScripts, documentCode, insertScripts, links, packageID);
				if (!Utils.IsStringEmpty(inf))
				{
					throw new Exception(inf);
				}

				string[] infrms = links.Trim(',').Split(',');
				
				try
				{
					StringCollection createLinks = new StringCollection();
					createLinks.Add("create table #links (link int)");
					foreach(string link in infrms)
					{
						createLinks.Add(string.Format("insert #links (link) values ({0})", int.Parse(link)));
					}

					// This command has no connection. SqlCommon.ExecuteDataSet receives it
					// together with the script collections: links first, then create, insert and
					// additional scripts, then the form's create scripts.
					SqlCommand cmd = new SqlCommand("SIMPLEEOD");
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.Add("@ObjCode", SqlDbType.Char, documentCode.Length);
					cmd.Parameters["@ObjCode"].Value = documentCode;
					cmd.Parameters.Add("@TableLinks", SqlDbType.Char, "#links".Length);
					cmd.Parameters["@TableLinks"].Value = "#links";

					Logger.Info("Посылка готова к контролю. Вызов процедуры контроля.");
					ds = SqlCommon.ExecuteDataSet(cmd, new StringCollection[] { createLinks, createScripts, insertScripts, additionalScripts, formData.SQLScriptsCreate });
					Logger.Info("Контроль завершен.");
				}
				catch (Exception ex)
				{
					throw ErrorManager.ErrorAJAX(ex, "Ошибка при выполнении процедуры контроля и сохранения");
				}
			}
			
			Logger.Info("Результаты контроля получены. Начинаем сбор HTML-отображения.");
			string html_eod_protocol = "";
			try
			{
				// Any failure while building the protocol is reported through ErrorAJAX with its
				// own message.
				html_eod_protocol = HTMLReport.GetHtmlCode(ds).HTMLCode;
			}
			catch (Exception ex)
			{
				throw ErrorManager.ErrorAJAX(ex, "Ошибка генерации протокола");
			}

			Logger.Info("HTML-отображение собрано. Пишем в файл.");
			
			try
			{
				// Only the Url of the written file is returned. It goes to the AJAX caller or,
				// from Page_Load, becomes the redirect target.
				string target = WebSignerCommon.WriteDataAndReturnPaths(documentCode, "htm", "EOD_PROTOCOL", html_eod_protocol).Url;

				Logger.Info(string.Format("HTML-отображение записано. Возвращаем клиенту URL. [{0}]", target));
				return target;
			}
			catch (Exception ex)
			{
				throw ErrorManager.ErrorAJAX(ex, "Ошибка при записи результата контроля приема документов.");
			}
		}

		private string CheckoutParametrs(DataSet set, List<TableDescriptor> descriptors, string links, string id)
		{
			return string.Empty;
		}

		/// <summary>
		/// Returns the first failing check's message in the order shown, or null when all pass.
		/// Callers test with IsStringEmpty, so null and empty both mean success. For example, links
		/// "," trims to empty and yields the "no documents selected" message.
		/// </summary>
		private static string CheckoutParametrs(StringCollection additionalScripts, StringCollection createScripts, string documentCode, StringCollection insertScripts, string links, string packageID)
		{
			if (Utils.IsStringEmpty(packageID))
			{
				return "Не удалось осуществить прием документов. Не задан ID поссылки.";
			}

			if (Utils.IsStringEmpty(links) || Utils.IsStringEmpty(links.Trim(',')))
			{
				return "Не удалось осуществить прием документов. Не выбраны документы к приему.";
			}

			if (Utils.IsStringEmpty(documentCode))
			{
				return "Не удалось осуществить прием документов. Неизвестен код принимаемых документов.";
			}

			if (insertScripts == null || createScripts == null || additionalScripts == null)
				return "Не удалось осуществить прием документов. Ошибка при получении SQL скриптов.";

			return null;
		}
    
	}
}
