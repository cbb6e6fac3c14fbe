using System;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Доменная команда: метод адаптера, выполняемый с аргументами команды.
    /// </summary>
    public class DomainCommand<T>
    {
        private readonly Func<CommandArguments, T> m_method;

        public DomainCommand(Func<CommandArguments, T> method)
        {
            m_method = method;
        }

        public T Execute(CommandArguments arguments)
        {
            return m_method(arguments);
        }
    }
}
