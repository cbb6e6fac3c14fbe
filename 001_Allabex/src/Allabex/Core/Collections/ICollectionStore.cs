namespace Allabex.Core.Collections
{
    /// <summary>
    /// Именованное хранилище значений (сессия пользователя).
    /// </summary>
    public interface ICollectionStore
    {
        object this[string name] { get; set; }
        bool Remove(string name);
        bool Contains(string name);
    }
}
