using Allabex.Core.Data;
using System;
using Allabex.Core.Identifiers;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Режим кэширования результата команды.
    /// </summary>
    public enum CACHE_MODE
    {
        CACHE,
        NO_CACHE
    }

    /// <summary>
    /// Аргументы команды загрузки: идентификатор результата, отбор и параметры кэширования.
    /// </summary>
    public class LoadCommandArguments : CommandArguments
    {
        public LoadCommandArguments(object filter, object[] arguments, IOutcomeIdentifier identifier)
        {
            Filter = filter;
            Arguments = arguments ?? new object[0];
            Identifier = identifier;
        }

        public object Filter { get; private set; }
        public IOutcomeIdentifier Identifier { get; private set; }

        public string CacheID { get; set; }
        public CACHE_MODE CacheMode { get; set; }

        /// <summary>
        /// Вернуть признак "не изменилось", если результат не новее ModificationTime.
        /// </summary>
        public bool NeedVerification { get; set; }
        public DateTime ModificationTime { get; set; }
    }
}
