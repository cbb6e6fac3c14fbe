namespace Allabex.Core.Identifiers
{
    /// <summary>
    /// Идентификатор запрашиваемого результата доменной команды (что загрузить).
    /// </summary>
    public interface IOutcomeIdentifier
    {
    }
}
