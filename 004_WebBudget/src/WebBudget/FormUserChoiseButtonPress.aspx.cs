/*
 * A modal choice window: the two button captions and the HTML-encoded message come from posted
 * form fields, and a click sends back 1 or 2 through window.returnValue and then closes the
 * window.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	/// <summary>
	/// Окно выбора из двух кнопок: Да и Нет
	/// </summary>
	public class FormUserChoiseButtonPress : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbMess;

		protected System.Web.UI.WebControls.Button bt1;

		protected System.Web.UI.WebControls.Button bt2;

		protected System.Web.UI.HtmlControls.HtmlForm form1;

		/// <summary>
		/// Загружает данные на страницу 
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Both clicks return false, so the page never posts back; the caller reads only the
			// returned number.
			bt1.Attributes["onclick"]="window.returnValue=1;window.close();return false;";
			bt2.Attributes["onclick"]="window.returnValue=2;window.close();return false;";

			bt1.Text= Request.Form["button1"];
			bt2.Text= Request.Form["button2"];

			lbMess.Text= HttpUtility.HtmlEncode(Request.Form["headerText"]);
		}
	}
}
