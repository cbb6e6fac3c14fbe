using System;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;

namespace Allabex.Webservice.Lib
{
    /// <summary>
    /// Generic wrapper over the non-generic proxy, so the result type is named once on the class.
    /// </summary>
    public static class DomainProxy<T>
    {
        public static T ExecuteCommand(DomainCommand<T> command, CommandArguments arguments)
        {
            return Allabex.Webservice.DomainProxy.ExecuteCommand(command, arguments);
        }

        /// <summary>
        /// Wraps a plain delegate in a DomainCommand so it gets the same connection check and error
        /// logging.
        /// </summary>
        public static T ExecuteCommand(Func<CommandArguments, T> method, CommandArguments arguments)
        {
            return Allabex.Webservice.DomainProxy.ExecuteCommand(new DomainCommand<T>(method), arguments);
        }
    }
}
