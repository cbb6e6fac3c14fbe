/*
 * Builds one create-table script per document alias, with each column's schema turned into a SQL
 * Server type name.
 */
using System.Collections.Specialized;
using System.Linq;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;

namespace WebBudget
{
  public partial class FormData
  {
    /// <summary>
    /// Скрипты создания временных таблиц формы: по таблице #&lt;псевдоним&gt; на каждый псевдоним
    /// документа, с колонками таблицы данных по порядку псевдонима.
    /// </summary>
    public StringCollection SQLScriptsCreate
    {
      get
      {
        var scripts = new StringCollection();
        if (ObjectAliases == null || Columns == null) return scripts;
        foreach (ObjectAliases.Alias alias in ObjectAliases.Aliases) {
          // Order is 1-based here, so Order 1 reads Columns[0]; an alias out of that range gets no
          // table.
          if (alias.Order < 1 || alias.Order > Columns.Count) continue;
          var fields = Columns[alias.Order - 1].Select(c => string.Format("[{0}] {1}", c.ColumnName, SqlTypeName(c)));
          scripts.Add(string.Format("create table #{0} ({1})", alias.Name.ToLower().Trim(), string.Join(", ", fields)));
        }
        return scripts;
      }
    }

    private static string SqlTypeName(ColumnSchema column)
    {
      // A column with no type name is treated as varchar.
      string name = Utils.IsStringEmpty(column.DataTypeName) ? "varchar" : column.DataTypeName.ToLower();
      switch (name) {
        case "char":
        case "varchar":
        case "nchar":
        case "nvarchar":
        case "binary":
        case "varbinary":
          // A size from 1 to 8000 is written out, so varchar with size 50 gives varchar(50); size
          // 0, a negative size or a size above 8000 gives varchar(max).
          return column.ColumnSize > 0 && column.ColumnSize <= 8000 ? string.Format("{0}({1})", name, column.ColumnSize) : string.Format("{0}(max)", name);
        case "decimal":
        case "numeric":
          // Precision and scale are written as stored, so 18 and 2 give decimal(18, 2).
          return string.Format("{0}({1}, {2})", name, column.NumericPrecision, column.NumericScale);
        default:
          return name;
      }
    }
  }
}
