/*
 * Code-behind for viewing an existing report; its Page_Load does nothing.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

/// <summary>
/// Посмотреть уже созданный отчет
/// </summary>
public partial class ViewExistReport : System.Web.UI.Page
{
   protected void Page_Load(object sender, EventArgs e)
   {
   }
}
