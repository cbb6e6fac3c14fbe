/*
 * Forwards the request to A_Navigator.aspx and passes the cc query value through unchanged.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Страница перенаправления на A_Navigator.aspx с передачей параметра cc
    /// </summary>
    public class ChoiceComplex : System.Web.UI.Page
    {
        private const string redirectPage = "A_Navigator.aspx";

        protected System.Web.UI.WebControls.Panel pnContainer;
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // A missing cc yields A_Navigator.aspx?cc= with an empty value.
            Response.Redirect(string.Format("{0}?cc={1}", redirectPage, Request.QueryString["cc"]));
        }
    }
}
