using System.Data;

namespace WebBudget
{
  public partial class FormData
  {
    private DataSet m_values;

    /// <summary>
    /// Таблицы данных документа: таблица 0 - псевдонимы, далее таблицы данных по порядку псевдонимов.
    /// </summary>
    public DataSet Values
    {
      get
      {
        if (m_values != null || DocEditOutcome == null || DocEditOutcome.Data == null) return m_values;
        // Набор собирается из данных редактирования (копии их таблиц): значение, записанное в строку
        // таблицы набора, записывается и в ту же строку таблицы данных редактирования
        var values = new DataSet();
        values.Tables.Add(AliasTable == null ? new DataTable("alias") : AliasTable.Copy());
        foreach (DataTable table in DocEditOutcome.Data.Tables)
        {
          DataTable source = table, copy = table.Copy();
          copy.ColumnChanged += (sender, e) =>
          {
            int index = copy.Rows.IndexOf(e.Row);
            if (index >= 0 && index < source.Rows.Count) source.Rows[index][e.Column.ColumnName] = e.ProposedValue;
          };
          values.Tables.Add(copy);
        }
        return values;
      }
      set
      {
        // При данных редактирования таблицы набора после псевдонимов заменяют их таблицы (CurrentTable читает их)
        if (value != null && DocEditOutcome != null)
        {
          var data = new DataSet();
          for (int i = 1; i < value.Tables.Count; i++) data.Tables.Add(value.Tables[i].Copy());
          DocEditOutcome.Data = data;
          m_values = null;
          return;
        }
        m_values = value;
        // Набор без данных редактирования хранится, а результат получает копию каждой таблицы,
        // добавленной в него после псевдонимов
        if (value == null) return;
        DocEditOutcome = new Allabex.Meta.DomainObjects.DocumentEditOutcome { Data = new DataSet() };
        DocEditIdentifier = DocEditIdentifier ?? new Allabex.Meta.DomainObjects.OutcomeIdentifiers.DocumentEditIdentifier();
        value.Tables.CollectionChanged += (sender, e) =>
        {
          if (e.Action == System.ComponentModel.CollectionChangeAction.Add && value.Tables.IndexOf((DataTable)e.Element) > 0)
            DocEditOutcome.Data.Tables.Add(((DataTable)e.Element).Copy());
        };
      }
    }

    /// <summary>
    /// Номер формы документа (скрытое поле nFormDoc протокола контроля).
    /// </summary>
    public int nFormDoc { get; set; }

    /// <summary>
    /// Сведения о полях запроса, по которому получены данные.
    /// </summary>
    public FieldsSQLInfo FieldsSQLInfo { get; set; }

    /// <summary>
    /// Свойство псевдонима таблицы (колонка таблицы псевдонимов, например KEY_FIELD).
    /// </summary>
    public string PropertyValueFromAlias(string alias, string property)
    {
      if (AliasTable == null || !AliasTable.Columns.Contains(property)) return string.Empty;
      foreach (DataRow row in AliasTable.Rows)
      {
        if (Utils.IsStringsEqual(row["calias"], alias) || Utils.IsStringsEqual(row["orders"], alias))
          return row[property].ToString().Trim();
      }
      return string.Empty;
    }
  }
}
