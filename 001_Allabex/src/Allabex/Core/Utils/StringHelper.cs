namespace Allabex.Core.Utils
{
    public static class StringHelper
    {
        /// <summary>
        /// Строковая константа SQL: 'значение' с удвоенными кавычками, null - NULL.
        /// </summary>
        public static string ToDBAwareString(object value)
        {
            return value == null ? "NULL" : "'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
