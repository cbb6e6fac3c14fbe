/*
 * Gives public pages a shared helper that turns the "link" request parameter into an integer.
 */
using System;
using System.Resources;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace LanvoNo.Procurement.UI.Pages
{
	public abstract class BasicPublicPage : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl y;
		protected System.Web.UI.HtmlControls.HtmlGenericControl baseHref;

		protected int GetLinkFromPageParameter()
		{
			int res = 0;

			string strLink = Request.Params["link"];

			// Missing, empty or "new" in any letter case gives 0; otherwise non-digits are
			// dropped, so "id-42x" gives 42, a value with no digits gives 0, and too many digits
			// throw from Int32.Parse.
			if( strLink != string.Empty && strLink != null && strLink.ToLower() != "new" )
			{
				strLink = new Regex( @"(\D)" ).Replace( strLink, "");

				if( strLink != string.Empty && strLink != null )
				{
					res = Int32.Parse( strLink );
				}
			}

			return res;
		}
	}
}
