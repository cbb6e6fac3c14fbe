namespace Allabex.Core.Properties
{
    /// <summary>
    /// Тексты сообщений ядра.
    /// </summary>
    public static class Resources
    {
        public const string HttpContextCantBeNull = "Контекст HTTP-запроса отсутствует (HttpContext.Current = null).";
    }
}
