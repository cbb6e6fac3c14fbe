/*
 * Lets the user enter a reason for rejecting a set of documents and saves that reason through a
 * stored procedure. Page_Load sets up the reason text box with a dictionary button and binds the
 * Save and Exit buttons to client script. It also writes hidden fields into the page, including
 * the posted document links. SaveReasonInDocs is the AJAX entry point. It checks both inputs,
 * loads the parsed integer links into a temporary table, runs the procedure with the reason text
 * and returns the resulting dataset rendered as HTML.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AjaxPro;

namespace WebBudget
{
	public class FormFailDocument : System.Web.UI.Page
	{
		protected Infragistics.WebUI.WebDataInput.WebTextEdit	wtereason;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Button btExit;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			// Registering the page type makes the static AjaxMethod SaveReasonInDocs callable from
			// the page's client script.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormFailDocument));

			wtereason.ButtonsAppearance.CustomButtonDisplay = Infragistics.WebUI.WebDataInput.ButtonDisplay.OnMouseEnter;
			wtereason.ButtonsAppearance.CustomButtonImageUrl = "elipses.gif";
			wtereason.ImageDirectory = "images/ig/";
			wtereason.HorizontalAlign = HorizontalAlign.Left;
			wtereason.Style[HtmlTextWriterStyle.BorderStyle] = "solid";
			wtereason.Style[HtmlTextWriterStyle.BorderWidth] = "1px";
			wtereason.ButtonsAppearance.ButtonStyle.BorderStyle=BorderStyle.None;

			wtereason.ClientSideEvents.CustomButtonPress = "CallDictionary";
			// Both handlers end with "return false", so neither button posts back; saving happens
			// only through the client call.
			btExit.Attributes["onclick"] = "window.close();return false;";
			btSave.Attributes["onclick"] = "SaveFailedReasonInDocs();return false;";
			// The getDict expression and the empty slot are stored under names prefixed with the
			// edit's ID. doclinks copies the posted "links" form value into the page and gets null
			// when no such field was posted.
			RegisterHiddenField("wtereason_cdm", "getDict('dictionary_failed_reason', 'cnote', 'wtereason')");
			RegisterHiddenField("wtereason_o", "");
			RegisterHiddenField("m_documentCode", "");
			RegisterHiddenField("doclinks", Request.Form["links"]);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static string SaveReasonInDocs(string textReason, string links)
		{
			try
			{
				Logger.Info(string.Format("Начало SaveReasonInDocs({0},{1})",textReason,links));

				// An empty reason or empty link list throws before any SQL is built; the catch
				// below wraps it like any other failure.
				if(Utils.IsStringEmpty(textReason))
				{
					throw new Exception("Не определен текс причины забраковки");
				}
				if(Utils.IsStringEmpty(links))
				{
					throw new Exception("Не определены линки документов");
				}

				// These statements are handed to ExecuteDataSet along with the main query. The
				// first one creates #temptable, and the procedure receives that table by name
				// through @cTable.
				StringCollection optimizations = new StringCollection();
				optimizations.Add("create table #temptable(link int)"); 

				string[] LinksArray = links.Split(new char[] { ',' });
				foreach(string strLink in LinksArray)
				{
					// Empty pieces are skipped, so "12,,15," gives inserts for 12 and 15 only. One
					// unparsable piece such as "12a" aborts the whole call before anything runs.
					if(!Utils.IsStringEmpty(strLink))
					{
						int link;
						if(!int.TryParse(strLink, out link))
						{
							throw new Exception("Некорректный линк документа");
						}
						optimizations.Add(string.Format("insert into #temptable values({0})",link));
					}
				}

				// Single quotes are doubled so the reason stays inside the T-SQL string literal;
				// for example, O'Neil becomes O''Neil.
				string query = string.Format("EXEC [dbo].[web_temp_collection] @nMode=2, @cTable='#temptable', @cText='{0}'", textReason.Replace("'", "''"));
				using(DataSet data = SqlCommon.ExecuteDataSet(query, optimizations))
				{
					Logger.Info(string.Format("Конец SaveReasonInDocs({0},{1})",textReason,links));
					return HTMLReport.GetHtmlCode(data).HTMLCode;
				}
			}
			catch(Exception e)
			{
				// Every exception, including the validation ones above, is rethrown through
				// ErrorManager.ErrorAJAX with a message that names both arguments.
				throw ErrorManager.ErrorAJAX(e, string.Format("Ошибка SaveReasonInDocs({0},{1})", textReason, links));
			}
		}
	}
}
