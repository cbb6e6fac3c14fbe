/*
 * A form control made from a data row; it adds no behaviour of its own to ControlTemplate.
 */
using System;
using System.Data;

namespace WebBudget
{
    /// <summary>
    /// Кнопка.
    /// </summary>
    [Serializable]
    public class WButton : ControlTemplate
    {
        public WButton(DataRow dataRow) : base(dataRow) { }
    }
}
