/*
 * Label control that only forwards its DataRow to ControlTemplate.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
	[Serializable]
	public class WLabel: ControlTemplate
	{				
		public WLabel(System.Data.DataRow dataRow): base(dataRow)
		{
		}			
	}
}
