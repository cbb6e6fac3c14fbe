/*
 * Shows the check protocol of a document cached earlier under "document" plus rn. The Save button
 * is shown only when the document's check value is "2". Its click runs the client function
 * FormSave_DoSave with the serialized rn. The rn value, the new flag, the change date and the form
 * document number go to the page as hidden fields. Any failure, including a missing cached
 * document, hides Save and shows the HTML-encoded error text.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AjaxPro;

namespace WebBudget
{
	public partial class FormSave : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Label lbProtocol;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
				AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormEdit));

				string rn = Request.QueryString["rn"];
				string isNew = Request.QueryString["new"];
				string dateChange = Request.QueryString["dc"];
				
				Header.Title = string.Format("Протокол контроля - [{0}]", WBCache.Get("documentTitle"));

				// Serializing rn, or an empty string when it is absent, turns it into a quoted
				// script literal inside the handler.
				btSave.Attributes["onclick"] = "FormSave_DoSave(" + JavaScriptSerializer.Serialize(rn ?? "") + "); return false;";

				Document doc = WBCache.Get("document"+rn) as Document;
				if (doc == null)
				{
					throw new Exception("Не извлечен из кеша document" + rn);
				}
				
				//разрешение для кнопки сохранить
				btSave.Visible = Utils.IsStringsEqual(doc.ValueCheck, "2");

				//строка помощи в конец протокола
				string help = doc.TextMildCheck.Replace(@"ks_scripts/ext/ext-jquery-adapter.js", "");

				lbProtocol.Text = help;

				RegisterHiddenField("newDoc", isNew);
				RegisterHiddenField("hRN", rn);
				RegisterHiddenField("hDC", dateChange);
				RegisterHiddenField("nFormDoc", doc.Data.nFormDoc.ToString());
			}
			catch(Exception ex)
			{
				btSave.Visible = false;
				lbProtocol.Text = string.Format("Ошибка!!! {0}", HttpUtility.HtmlEncode(ex.Message));
				RegisterHiddenField("error", ex.Message);
			}
		}

	}
}
