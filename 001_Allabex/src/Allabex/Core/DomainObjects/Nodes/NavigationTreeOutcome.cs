using System;
using Allabex.Core.Tree;

namespace Allabex.Core.DomainObjects.Nodes
{
    /// <summary>
    /// Дерево навигации (иерархический отбор отчета).
    /// </summary>
    [Serializable]
    public class NavigationTreeOutcome
    {
        public Tree<INavigationItem> Tree { get; set; }
    }
}
