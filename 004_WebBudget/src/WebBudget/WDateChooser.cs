/*
 * Date-chooser control that passes its DataRow straight to ControlTemplate and adds no behaviour.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
	/// <summary>
	/// WDateChooser
	/// </summary>
	[Serializable]
	public class WDateChooser: ControlTemplate
	{				
		public WDateChooser(System.Data.DataRow dataRow): base(dataRow)
		{
		}			
	}
}
