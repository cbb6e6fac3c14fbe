namespace Allabex.Core.Data
{
    public static class Utilities
    {
        /// <summary>
        /// Строка как значение в тексте SQL: NULL или N'...' с удвоенными кавычками.
        /// </summary>
        public static string ToDbAwareString(string value)
        {
            return value == null ? "NULL" : string.Format("N'{0}'", value.Replace("'", "''"));
        }
    }
}
