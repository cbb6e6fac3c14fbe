using System;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Core.Tree;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Права пользователя на объект (битовая маска).
    /// </summary>
    [Serializable]
    public struct ObjAccessMask
    {
        private readonly int m_value;

        public ObjAccessMask(int value)
        {
            m_value = value;
        }

        public static implicit operator int(ObjAccessMask mask)
        {
            return mask.m_value;
        }

        public static implicit operator ObjAccessMask(int value)
        {
            return new ObjAccessMask(value);
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    /// <summary>
    /// Биты прав панели инструментов.
    /// </summary>
    public static class ToolbarAccessMask
    {
        public const int None = 0;
        public const int Edit = 0x0004;
        public const int Full = 0xFFFF;
    }

    /// <summary>
    /// Дополнительные свойства панели таблицы (добавляются к правам по "или").
    /// </summary>
    public static class GridPanelProperties
    {
        public const int None = 0;
    }

    /// <summary>
    /// Панель инструментов объекта: дерево кнопок и права на объект.
    /// </summary>
    public class ToolbarOutcome
    {
        public ObjAccessMask AccessMask { get; set; }
        public INode<INavigationItem> Tree { get; set; }
    }
}
