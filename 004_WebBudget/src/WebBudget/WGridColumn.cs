using System;
using System.Data;
using System.Web.UI;

namespace WebBudget
{
	/// <summary>
	/// Колонки в том или ином Grid.
	/// Класс создан для создания контролов в БД.
	/// </summary>
	[Serializable]
	public class WGridColumn : ControlTemplate
	{
		/// <summary>
		/// Draw is empty because the owning WGrid renders its columns.
		/// </summary>
		public WGridColumn(DataRow dataRow): base(dataRow) {}

		/// <summary>
		/// Колонку рисует её таблица (WGrid)
		/// </summary>
		public override void Draw(Control container) {}

		/// <summary>
		/// Скрывает контрол колонки на странице (виджет поиска по колонке)
		/// </summary>
		public void HideExtraControls()
		{
			// Does nothing while the page control has not been created.
			if (ThisControl != null)
				ThisControl.Visible = false;
		}
	}
}
