namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Адаптеры доменных объектов по типу.
    /// </summary>
    public static class DomainObjectAdapterProvider
    {
        public static T GetProvider<T>() where T : DomainObjectAdapter, new()
        {
            return new T();
        }
    }
}
