using System;
using Allabex.Core.Logging;

namespace Allabex.WCF.Common.Functions
{
    /// <summary>
    /// Журнал общих функций: пишет в основной журнал ядра.
    /// </summary>
    public static class Logger
    {
        public static void Error(string message, Exception exception)
        {
            Loggers.Main.Error(message, exception);
        }
    }
}
