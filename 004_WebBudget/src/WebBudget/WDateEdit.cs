/*
 * Calendar control type that adds nothing to ControlTemplate, passing its data row straight to the
 * base constructor.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	/// <summary>
	/// Контрол - Календарь.
	/// </summary>
	[Serializable]
	public class WDateEdit : ControlTemplate
	{
		public WDateEdit (DataRow dataRow): base(dataRow) {	}
	}
}
