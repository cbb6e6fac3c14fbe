namespace Allabex.Core.Repmaker
{
    /// <summary>
    /// Перечисления генератора отчётов.
    /// </summary>
    public static class RepmakerEnum
    {
        /// <summary>Источник шаблона.</summary>
        public enum TemplateType
        {
            DataBase,
            LocalFile
        }
    }
}
