using System.Collections.Generic;

namespace Allabex.Meta.ReportGenerator.Service
{
    /// <summary>
    /// Длительная команда печати отчёта на сервисе отчётов.
    /// </summary>
    public class MetaPrintQueryLongCommand
    {
        /// <summary>
        /// Версии сервиса отчётов, с которыми работает комплекс.
        /// </summary>
        public static List<string> GetServiceVersion()
        {
            return new List<string> { "13.1" };
        }

        /// <summary>
        /// Формирует отчет по заданию печати (аргументы - печатная форма и ReportOutcome).
        /// </summary>
        public object ReportGenerate(Allabex.Core.Data.CommandArguments arguments)
        {
            return new Allabex.Meta.DomainObjects.Adapters.PrintAdapter().LoadReport(arguments);
        }
    }
}
