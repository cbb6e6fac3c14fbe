/*
 * Serves the budget classification form through AjaxPro. Page load only registers the client
 * proxies, and the client then calls the public GetModel with parameter arrays. That call wraps
 * the arrays in ParamsClient and builds a BudgetClassification from them. The private overload
 * then turns the classification into a DocumentModel and caches the backing Document.
 */
using System;
using System.Collections;
using System.Web.SessionState;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxPro;
using Microsoft.ApplicationBlocks.Data;

namespace WebBudget
{
	public class A_FormBK : System.Web.UI.Page
	{

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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

		protected System.Web.UI.HtmlControls.HtmlForm Form1;


		protected void Page_Load(object sender, EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormBK));
			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormEdit));
			AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormAjaxes));
		}


		/// <summary>
		/// Fills a Document with fixed values: code "form_bk_mode", link "0", mode "null" and
		/// random number "1". Every call therefore caches under the same key, "document1", and
		/// returns a model with RN "1".
		/// </summary>
		static DocumentModel GetModel(BudgetClassification bk)
		{
			Document doc = new Document ("form_bk_mode", "0", "null", "1");

			doc.Data = bk.Data;
			doc.Code = "form_bk_mode";
			doc.Link = "0";
			doc.RandomNumber = "1";
			doc.Mode = "null";
			doc.Schema = bk.Schema;

			DocumentModel ret = new DocumentModel();
			ret.Code = doc.Code;
			ret.Link = "0";
			ret.RN = "1";
			ret.Controls = doc.GetControlsInfo();
			ret.Data = doc.GetClientData();
			ret.tbItems = null;
			// The column-enable info reaches the client through CustomObject, while the toolbar
			// items are sent as null.
			ret.CustomObject = bk.ColumnsEnableInfo;
			
			WBCache.Set(doc, "document" + doc.RandomNumber);

			return ret;
		}

		/// <summary>
		/// Client-callable entry point. Its ArrayList[] signature keeps it apart from the private
		/// overload that takes a BudgetClassification.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static DocumentModel GetModel(ArrayList [] parameters)
		{
            ParamsClient par = new ParamsClient(parameters);

            BudgetClassification bk = new BudgetClassification(par);

            DocumentModel model = GetModel(bk);          

            return model;
		}

	}
}
