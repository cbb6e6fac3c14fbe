using System;
using System.Data;

namespace Allabex.Cell
{
    /// <summary>
    /// Оболочка табличного документа, в который выводится печатная форма: листы - таблицы
    /// набора данных.
    /// </summary>
    [Serializable]
    public class CellShell
    {
        public CellShell()
        {
            Sheets = new DataSet("cell");
        }

        public DataSet Sheets { get; private set; }
    }
}
