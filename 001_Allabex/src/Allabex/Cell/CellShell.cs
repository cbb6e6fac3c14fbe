using System;

namespace Allabex.Cell
{
    /// <summary>
    /// Оболочка табличного документа, в который выводится печатная форма.
    /// </summary>
    [Serializable]
    public class CellShell
    {
    }
}
