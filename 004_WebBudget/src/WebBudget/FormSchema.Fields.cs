namespace WebBudget
{
    using Allabex.Core.Data;
    using Allabex.Core.DomainObjects;
    using Allabex.Meta.DomainObjects;
    using Allabex.Meta.DomainObjects.Adapters;
    using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
    using Allabex.Webservice.Lib;
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    public partial class FormSchema
    {
        /// <summary>
        /// Строки полей объекта (колонки SchemaDataTableShablon) первой таблицей.
        /// </summary>
        public DataSet Fields { get; set; }

        public DataTable EditFields
        {
            get { return (Fields == null || Fields.Tables.Count == 0) ? null : Fields.Tables[0]; }
        }

        /// <summary>
        /// Свойства объекта (без учёта регистра имён).
        /// </summary>
        public Hashtable SchemaProperties
        {
            get { return Settings == null ? new Hashtable() : Settings.Properties; }
        }

        /// <summary>
        /// Схема списка объекта (поля, видимые в списке: VISIBLE&amp;1 = 1); linkVar - запись-вариант.
        /// </summary>
        public static FormSchema GetDocumentListSchema(string objectCode, string linkVar)
        {
            string code = Utils.IsStringEmpty(linkVar) ? objectCode : string.Format("{0} {1}", objectCode, linkVar);
            DataTable fields = LoadFields(UserID.ConnString, code, "VISIBLE&1 = 1").Tables[0];
            DocumentListSchemaOutcome outcome = new DocumentListSchemaOutcome();
            BuildListSchema(outcome, fields);
            return new FormSchema
            {
                Controls = outcome.ControlSchemas,
                Settings = GetDocumentSettings(objectCode),
                Code = objectCode
            };
        }

        /// <summary>
        /// Схема списка движения по счёту: колонки списка объекта; группировка (isGrp) и показатель
        /// (field) отбирают строки движения, а не колонки.
        /// </summary>
        public static FormSchema GetAccStateMoveScheme(string objectCode, string linkVar, bool isGrp, string field)
        {
            return GetDocumentListSchema(objectCode, linkVar);
        }

        public static FormSchema GetSchema(string objectCode)
        {
            return GetSchema(objectCode, UserID.ConnString);
        }

        /// <summary>
        /// Схема объекта в виде строк полей и свойств из базы данных connString.
        /// </summary>
        public static FormSchema GetSchema(string objectCode, string connString)
        {
            DocumentSchemaIdentifier identifier = new DocumentSchemaIdentifier(objectCode);
            LoadCommandArguments arguments = new LoadCommandArguments(null, null, identifier)
            {
                ConnectionSettings = new ConnectionSettings { ConnectionString = connString, CommandTimeout = UserID.CmdTimeout, StartSql = UserID.ConnStartSQL }
            };
            return new FormSchema
            {
                Code = objectCode,
                Fields = LoadFields(connString, objectCode, string.Empty),
                Settings = DomainProxy<DocumentSettingsOutcome>.ExecuteCommand(new DomainCommand<DocumentSettingsOutcome>(new DocumentSettingsAdapter().LoadOutcome), arguments)
            };
        }

        /// <summary>
        /// Новое значение свойства схемы объекта objectCode (в базу его пишет вызывающий).
        /// </summary>
        public static void SaveSchemaProperty(string objectCode, FormSchema schema, string propertyName, string value)
        {
            if (schema == null || schema.Settings == null)
                throw new Exception(string.Format("Не определена схема объекта [{0}]", objectCode));
            schema.Settings.Properties[propertyName] = value;
        }

        /// <summary>
        /// Поля объекта (процедура WEB_GET_DOC_FIELD_COLUMNS) с отбором where.
        /// </summary>
        private static DataSet LoadFields(string connString, string objectCode, string where)
        {
            string properties = string.Join(", ", SchemaDataTableShablon.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            SqlCommand command = new SqlCommand("WEB_GET_DOC_FIELD_COLUMNS") { CommandType = CommandType.StoredProcedure };
            command.Parameters.AddWithValue("@obj_code", objectCode);
            command.Parameters.AddWithValue("@prop_list", properties);
            command.Parameters.AddWithValue("@cClass", string.Empty);
            command.Parameters.AddWithValue("@cWhere", where);
            DataSet fields;
            using (SqlConnection connection = SqlCommon.NewSqlConnection(connString))
            {
                fields = SqlCommon.ExecuteDataSet(connection, command);
            }
            // Колонки, которых нет в ответе, добавляются пустыми: таблица имеет все колонки SchemaDataTableShablon
            foreach (DataColumn column in SchemaDataTableShablon.Columns)
                if (fields.Tables.Count > 0 && !fields.Tables[0].Columns.Contains(column.ColumnName))
                    fields.Tables[0].Columns.Add(column.ColumnName);
            return fields;
        }
    }
}
