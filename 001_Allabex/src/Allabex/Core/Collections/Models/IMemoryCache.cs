namespace Allabex.Core.Collections.Models
{
    /// <summary>
    /// Кэш приложения в памяти.
    /// </summary>
    public interface IMemoryCache
    {
        object this[string key] { get; set; }
        object Remove(string key);
    }
}
