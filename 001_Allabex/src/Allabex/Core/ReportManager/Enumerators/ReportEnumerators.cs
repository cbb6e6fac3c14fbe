namespace Allabex.Core.ReportManager.Enumerators
{
    /// <summary>
    /// Формат файла отчета (настройка NASTR_SERVER_REPORT_MODE: 0 - HTML, 1 - Excel). Excel1997 -
    /// книга Excel (XML Spreadsheet), Excel2007 - она же, Word2007 - документ HTML для Word; PDF не
    /// формируется.
    /// </summary>
    public enum ReportFormatEnum
    {
        Html = 0,
        Excel = 1,
        Excel1997 = Excel,
        Excel2007 = 2,
        Word2007 = 3,
        PDF = 5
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
        EXCEPTION,
        /// <summary>
        /// Файлы сформированы с ошибками заполнения шаблона.
        /// </summary>
        GenerationErrors,
        None = NONE,
        Error = ERROR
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
