using System;
using System.Data;

namespace WebBudget
{
    /// <summary>
    /// Строка ввода с методом словаря (CONTROL_DICT_METHOD).
    /// </summary>
    [Serializable]
    public class WWebTextBox : ControlTemplate
    {
        public WWebTextBox(DataRow dataRow) : base(dataRow) { }
    }
}
