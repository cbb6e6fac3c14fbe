/*
 * Builds a read-only document page for an account-state list chosen by query-string parameters.
 * Page_Load creates an AccState list and a Document from the same type, classification and
 * methodology values, and copies the list's data and schema into the document. It then hands the
 * document and its model back to the list so it can adjust its grid toolbars. The document is
 * cached under "document" plus the rn value, and the model is sent to the client as the
 * documentModel script array.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using AjaxPro;
using Allabex.Core.DomainObjects.Adapters;

namespace WebBudget
{
	public partial class FormAccState : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal pageTitle;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			// Makes the AjaxPro client proxies for both this page and A_FormAjaxes available to
			// the page's script.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormAccState));
			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormAjaxes));
			
			string Fd_objectType = Request.QueryString["dt"];
			string Fd_classification = Request.QueryString["dl"];
			string Fd_methodology = Request.QueryString["dm"];		// Методика расчета
			string viewName = Request.QueryString["vn"];
			string Fd_Rel_Id = Request.QueryString["dr"];
			string rn = Request.QueryString["rn"];

			//список объектов
			AccState list = new AccState(Fd_objectType, Fd_classification, Fd_methodology, Fd_Rel_Id);
			
			//DOC
			Document doc = new Document(Fd_objectType, Fd_classification, Fd_methodology, rn);
			doc.ExtToolbar = new ExtToolBar(Fd_objectType, BaseToolbarAdapter.Visible.View);
			doc.Data = list.Data;
			doc.Schema = list.Schema;
			// A URL-escaped vn value replaces the schema's TITLE property; when vn is empty, the
			// schema's own title is kept.
			doc.Schema.Settings.Properties["TITLE"] = Utils.IsStringEmpty(viewName) ? doc.Schema.Settings.Title : Uri.UnescapeDataString(viewName);

			list.Document = doc;
			list.DocumentModel = doc.GetDocumentModel();
			// Called only after both Document and DocumentModel have been set on the list, so the
			// toolbar correction has both of them to work from.
			list.CorrectGridsToolBars();

			// Later pages read the document back by this same key; FormSave does this with its rn
			// parameter.
			WBCache.Set(doc, "document" + rn);

			ClientScript.RegisterArrayDeclaration("documentModel", JavaScriptSerializer.Serialize(list.DocumentModel));

			pageTitle.Text = doc.Schema.Settings.Title;
		}

		#region Web Form Designer generated code
		override	protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
	}
}
