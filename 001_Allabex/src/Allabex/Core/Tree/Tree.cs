namespace Allabex.Core.Tree
{
    /// <summary>
    /// Дерево с корневым узлом.
    /// </summary>
    public class Tree<T>
    {
        public Tree(INode<T> root)
        {
            Root = root;
        }

        public INode<T> Root { get; private set; }
    }
}
