namespace Allabex.Core.DomainObjects.Abstract
{
    /// <summary>
    /// Группы элементов дерева настроек отчета.
    /// </summary>
    public enum ReportElementEnum
    {
        Settings,
        SystemSettings,
        Trees,
        Groups,
        Squerys,
        Otbors
    }

    public static class DocumentReportEnum
    {
        /// <summary>
        /// Режим формирования печатной формы.
        /// </summary>
        public enum OperationMode
        {
            Data
        }

        /// <summary>
        /// Вид варианта отчета: отборы, иерархия, группировка.
        /// </summary>
        public enum VariantMode
        {
            Filter,
            Tree,
            Group
        }
    }
}
