using System;

namespace Allabex.Core.Calculator
{
    public static class Utils
    {
        /// <summary>
        /// Целое из значения; пустое или нечисловое значение - 0.
        /// </summary>
        public static int ConvertToInt(object value)
        {
            int result;
            if (value == null || value == DBNull.Value)
                return 0;
            return int.TryParse(Convert.ToString(value).Trim(), out result) ? result : 0;
        }
    }
}
