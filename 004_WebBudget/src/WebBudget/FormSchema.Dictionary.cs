namespace WebBudget
{
    using Allabex.Meta.DomainObjects;
    using System.Data;

    public partial class FormSchema
    {
        /// <summary>
        /// Настройки объекта (Name - его наименование).
        /// </summary>
        public DocumentSettingsOutcome Properties
        {
            get { return Settings; }
        }

        /// <summary>
        /// Поля, выводимые в справочнике (FIELD_DATA, TITLE).
        /// </summary>
        public DataTable SelectFields
        {
            get { return EditFields; }
        }
    }
}
