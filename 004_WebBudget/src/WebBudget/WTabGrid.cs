/*
 * Tab-grid control that only forwards its DataRow to ControlTemplate.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace WebBudget
{
	[Serializable]
	public class WTabGrid: ControlTemplate
	{				
		public WTabGrid(System.Data.DataRow dataRow): base(dataRow)
		{
		}			
	}
}
