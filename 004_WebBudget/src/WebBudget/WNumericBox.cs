/*
 * Control template built from a schema data row, adding nothing to ControlTemplate.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebBudget
{
	[Serializable]
	public class WNumericBox:ControlTemplate
	{
		public WNumericBox(System.Data.DataRow dataRow) : base(dataRow)
		{
		}
	}
}
