/*
 * A form control made from a data row; it adds nothing to what ControlTemplate does.
 */
using System;
using System.Data;

namespace WebBudget
{
    /// <summary>
    /// Вертикальная линия.
    /// </summary>
    [Serializable]
    public class WLineVR : ControlTemplate
    {
        public WLineVR(DataRow dataRow) : base(dataRow) { }
    }
}
