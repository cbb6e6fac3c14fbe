/*
 * Builds ordered trees in which each node knows its parent, its left sibling and its direct
 * children. Node<T>.AddChild is the only shown way to grow a tree: it links the new node to the
 * current last child as Previous and to itself as Parent, then appends it, so Previous and IsLast
 * follow insertion order. NodeChildren keeps its count, last-child lookup and adding internal to
 * the assembly.
 */
using System.Collections.Generic;

namespace Allabex.Core.Tree
{
    /// <summary>
    /// Узел дерева с данными, соседом слева и прямыми потомками.
    /// </summary>
    public interface INode<T>
    {
        T Data { get; }
        INode<T> Previous { get; }
        bool HasChild { get; }
        NodeChildren<T> DirectChildren { get; }
        bool IsRoot { get; }
        bool IsLast { get; }
    }

    /// <summary>
    /// Прямые потомки узла по порядку.
    /// </summary>
    public class NodeChildren<T>
    {
        private readonly List<INode<T>> m_nodes = new List<INode<T>>();

        public IEnumerable<INode<T>> Nodes
        {
            get { return m_nodes; }
        }

        internal int Count
        {
            get { return m_nodes.Count; }
        }

        internal INode<T> Last
        {
            // Null on an empty list, which AddChild then stores as Previous of a first child.
            get { return m_nodes.Count == 0 ? null : m_nodes[m_nodes.Count - 1]; }
        }

        internal void Add(INode<T> node)
        {
            m_nodes.Add(node);
        }
    }

    public class Node<T> : INode<T>
    {
        private readonly NodeChildren<T> m_children = new NodeChildren<T>();

        public Node(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
        public INode<T> Previous { get; private set; }
        public Node<T> Parent { get; private set; }

        /// <summary>
        /// Узел - корень дерева (без родителя).
        /// </summary>
        public bool IsRoot
        {
            get { return Parent == null; }
        }

        /// <summary>
        /// Узел - последний из потомков своего родителя.
        /// </summary>
        public bool IsLast
        {
            // A root counts as last; with children A then B added, A.IsLast is false and B.IsLast
            // is true.
            get { return Parent == null || Parent.m_children.Last == this; }
        }

        public bool HasChild
        {
            get { return m_children.Count > 0; }
        }

        public NodeChildren<T> DirectChildren
        {
            get { return m_children; }
        }

        /// <summary>
        /// Добавляет потомка в конец списка потомков.
        /// </summary>
        public Node<T> AddChild(T data)
        {
            // Last is read before Add, otherwise the new child would be its own Previous.
            var child = new Node<T>(data) { Previous = m_children.Last, Parent = this };
            m_children.Add(child);
            return child;
        }
    }
}
