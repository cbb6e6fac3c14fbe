namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Панели инструментов объектов (см. BaseToolbarAdapter).
    /// </summary>
    public class ToolbarAdapter : BaseToolbarAdapter
    {
    }
}
