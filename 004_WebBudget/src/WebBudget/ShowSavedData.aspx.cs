using System;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	public class ShowSavedData : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.TextBox TextBox1;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e) {
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			
			DataSet ds = WBCache.Get("ds") as DataSet;
			StringCollection sc = WBCache.Get("insert") as StringCollection;
			
			if (ds != null) {
				// Only the second table is shown, so the cached set needs at least two tables.
				DataGrid1.DataSource = ds.Tables[1];
				DataGrid1.DataBind();
			}

			// Each cached statement goes on its own line and is appended to any text already
			// present.
			if (sc != null) foreach (string s in sc) TextBox1.Text += s + "\r\n";
		}

		protected System.Web.UI.HtmlControls.HtmlForm Form1;

	}
}
