using System.Data;

namespace WebBudget
{
  public partial class FormData
  {
    private DataSet m_values;

    /// <summary>
    /// Таблицы данных документа (по умолчанию - данные, полученные для редактирования).
    /// </summary>
    public DataSet Values
    {
      get { return m_values ?? (DocEditOutcome == null ? null : DocEditOutcome.Data); }
      set
      {
        m_values = value;
        // Данные без результата редактирования (таблица 0 - псевдонимы, далее таблицы по порядку
        // псевдонимов): результат получает копию каждой таблицы, добавленной после псевдонимов
        // Данные с результатом редактирования заменяют его таблицы (CurrentTable читает их)
        if (value != null && DocEditOutcome != null) DocEditOutcome.Data = value;
        if (value == null || DocEditOutcome != null) return;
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
