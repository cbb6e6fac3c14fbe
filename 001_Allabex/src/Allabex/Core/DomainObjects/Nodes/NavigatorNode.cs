namespace Allabex.Core.DomainObjects.Nodes
{
    /// <summary>
    /// Узел навигатора (процедура Navigator): папка или ссылка на объект комплекса.
    /// </summary>
    public class NavigatorNode : INavigationItem
    {
        public int RelID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }

        /// <summary>
        /// Узел - папка (имеет вложенные узлы).
        /// </summary>
        public bool IsFold { get; set; }

        /// <summary>
        /// Узел открывается раскрытым.
        /// </summary>
        public bool Expand { get; set; }
        public string Link { get; set; }
        public string NodeSType { get; set; }
        public string Link_Var { get; set; }

        /// <summary>
        /// Код объекта узла.
        /// </summary>
        public string Code { get; set; }
        public UINodeStyle NodeStyle { get; set; }

        /// <summary>
        /// Узел отмечен (иерархический отбор отчета): 1.
        /// </summary>
        public int Access { get; set; }
    }
}
