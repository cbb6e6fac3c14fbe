namespace Allabex.Core.ReportManager.Enumerators
{
    /// <summary>
    /// Формат файла отчета (настройка NASTR_SERVER_REPORT_MODE: 0 - HTML, 1 - Excel).
    /// </summary>
    public enum ReportFormatEnum
    {
        Html = 0,
        Excel = 1
    }

    /// <summary>
    /// Итог формирования отчета.
    /// </summary>
    public enum GenerateStatusEnum
    {
        NONE,
        SUCCESSFUL,
        WARNING,
        ERROR,
        EXCEPTION
    }

    /// <summary>
    /// Итог проверки входных данных задания печати.
    /// </summary>
    public enum GenerateErrorStatusEnum
    {
        SUCCESSFUL,
        ERROR
    }
}
