using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Allabex.Meta.DomainObjects;

namespace WebBudget
{
  public partial class FormData
  {
    private Hashtable m_fieldsTypes = new Hashtable();
    private Hashtable m_fieldsVarCharSizes = new Hashtable();

    /// <summary>
    /// Типы полей, полученных запросом (имя поля - тип).
    /// </summary>
    public Hashtable FieldsTypes
    {
      get { return m_fieldsTypes; }
    }

    /// <summary>
    /// Размеры строковых полей, полученных запросом (имя поля - размер).
    /// </summary>
    public Hashtable FieldsVarCharSizes
    {
      get { return m_fieldsVarCharSizes; }
    }

    /// <summary>
    /// Скрипты заполнения временных таблиц формы (#&lt;псевдоним&gt;) строками таблиц данных.
    /// </summary>
    public StringCollection SQLScriptsInsert
    {
      get
      {
        var scripts = new StringCollection();
        if (ObjectAliases == null) return scripts;
        DataSet values = Values;
        foreach (ObjectAliases.Alias alias in ObjectAliases.Aliases) {
          if (alias.Order < 1 || alias.Order >= values.Tables.Count) continue;
          foreach (string script in SQLScriptsInsertForOneTable(values.Tables[alias.Order], alias.Name))
            scripts.Add(script);
        }
        return scripts;
      }
    }

    /// <summary>
    /// Скрипты заполнения временной таблицы #&lt;имя таблицы&gt; строками таблицы данных.
    /// </summary>
    public StringCollection SQLScriptsInsertForOneTable(DataTable table)
    {
      return SQLScriptsInsertForOneTable(table, table.TableName);
    }

    private StringCollection SQLScriptsInsertForOneTable(DataTable table, string alias)
    {
      var scripts = new StringCollection();
      string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => string.Format("[{0}]", c.ColumnName)));
      foreach (DataRow row in table.Rows) {
        if (row.RowState == DataRowState.Deleted) continue;
        string values = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => SqlLiteral(row[c])));
        scripts.Add(string.Format("insert into #{0} ({1}) values ({2})", alias.ToLower().Trim(), columns, values));
      }
      return scripts;
    }

    private static string SqlLiteral(object value)
    {
      if (value == null || value == DBNull.Value) return "null";
      if (value is bool) return (bool)value ? "1" : "0";
      if (value is DateTime) return string.Format("'{0:yyyyMMdd HH:mm:ss}'", value);
      if (value is decimal || value is double || value is float || value is int || value is long || value is short || value is byte)
        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
      return string.Format("'{0}'", value.ToString().Replace("'", "''"));
    }

    /// <summary>
    /// Содержимое элемента формы в данные: значение в ключевое поле, текст в поле данных
    /// (без ключевого поля - значение в поле данных).
    /// </summary>
    public void SetContent(ControlContent content, ControlTemplate control)
    {
      if (content == null) return;
      if (Utils.IsStringEmpty(control.FieldKey)) {
        SetValue(content.Value, control.FieldData, control.Alias);
        return;
      }
      SetValue(content.Value, control.FieldKey, control.Alias);
      SetValue(content.Text, control.FieldData, control.Alias);
    }
  }
}
