using System;
using System.Data;
using System.Web.UI;

namespace WebBudget
{
	/// <summary>
	/// Контрол - закладка в JS - DynamicPopUp.
	/// </summary>
	[Serializable]
	public class WTab : ControlTemplate
	{
		/// <summary>
		/// FormControls keeps WTab rows in TabsList, out of the main control list.
		/// </summary>
		public WTab(DataRow dataRow): base(dataRow) {}
	}
}
