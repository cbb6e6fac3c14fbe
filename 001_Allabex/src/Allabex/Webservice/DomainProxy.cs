using System;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;

namespace Allabex.Webservice
{
    /// <summary>
    /// Выполняет доменные команды на подключении текущего пользователя.
    /// </summary>
    public static class DomainProxy
    {
        /// <summary>
        /// Runs the command on the current user's connection. A null arguments value is replaced by
        /// CommandArgumentsBuilder.Create(), and that result must also carry ConnectionSettings, or
        /// the call throws.
        /// </summary>
        public static T ExecuteCommand<T>(DomainCommand<T> command, CommandArguments arguments)
        {
            arguments = arguments ?? CommandArgumentsBuilder.Create();
            if (arguments.ConnectionSettings == null)
                throw new InvalidOperationException("#msg#Внимание! Произошел сброс сессии. Подключитесь к Бюджет-WEB заново.");
            try
            {
                return command.Execute(arguments);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка выполнения доменной команды", ex);
                // The failure is logged, then rethrown with a bare throw so callers keep the
                // original exception and stack trace.
                throw;
            }
        }
    }
}
