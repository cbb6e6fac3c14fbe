using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebBudget;

namespace WebBudget
{
	public partial class success : System.Web.UI.Page
	{
protected void Page_Load(object sender, System.EventArgs e)
{
this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
	// Returning false stops the button from posting back after it closes the window.
	btClose.Attributes["onclick"]="window.close();return false;";
			
}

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
		///		Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
