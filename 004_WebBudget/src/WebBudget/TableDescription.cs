namespace WebBudget
{
    /// <summary>
    /// Описание таблицы выгрузки: имя таблицы и SQL-типы её полей по порядку колонок.
    /// </summary>
    public class TableDescription
    {
        public string tableName;
        public string[] tableFields;

        public TableDescription(string tableName, string[] tableFields)
        {
            this.tableName = tableName;
            this.tableFields = tableFields;
        }
    }
}
