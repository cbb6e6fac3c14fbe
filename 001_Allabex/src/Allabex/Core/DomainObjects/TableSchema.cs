/*
 * Turns the schema table returned by DataReader.GetSchemaTable into serializable objects. Each
 * schema row becomes a ColumnSchema, each schema table a TableSchema, and a DataSet of schema
 * tables a TableSchemaCollection in table order. Missing or null schema fields get defaults
 * instead of throwing, so schemas that omit some columns still load. Columns are then looked up by
 * name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Описание колонки результата запроса (по строке таблицы схемы DataReader.GetSchemaTable).
    /// </summary>
    [Serializable]
    public class ColumnSchema
    {
        public ColumnSchema(string columnName, int columnOrdinal, int columnSize, int numericPrecision, int numericScale, int providerType, Type dataType, string dataTypeName)
        {
            ColumnName = columnName;
            ColumnOrdinal = columnOrdinal;
            ColumnSize = columnSize;
            NumericPrecision = numericPrecision;
            NumericScale = numericScale;
            ProviderType = providerType;
            DataType = dataType;
            DataTypeName = dataTypeName;
        }

        public string ColumnName { get; private set; }
        public int ColumnOrdinal { get; private set; }
        public int ColumnSize { get; private set; }
        public int NumericPrecision { get; private set; }
        public int NumericScale { get; private set; }
        public int ProviderType { get; private set; }
        public Type DataType { get; private set; }
        public string DataTypeName { get; private set; }

        /// <summary>
        /// Reads one schema row. ColumnName goes through Convert.ToString, so a DBNull name becomes
        /// an empty string. DataType falls back to typeof(string) when the column is absent or does
        /// not hold a Type, and DataTypeName falls back to an empty string when absent.
        /// </summary>
        internal static ColumnSchema FromSchemaRow(DataRow row)
        {
            return new ColumnSchema(
                Convert.ToString(row["ColumnName"]),
                ToInt(row, "ColumnOrdinal"),
                ToInt(row, "ColumnSize"),
                ToInt(row, "NumericPrecision"),
                ToInt(row, "NumericScale"),
                ToInt(row, "ProviderType"),
                row.Table.Columns.Contains("DataType") && row["DataType"] is Type ? (Type)row["DataType"] : typeof(string),
                row.Table.Columns.Contains("DataTypeName") ? Convert.ToString(row["DataTypeName"]) : string.Empty);
        }

        /// <summary>
        /// Returns 0 when the schema table lacks the column or the cell is DBNull, for example
        /// NumericScale on a row whose provider left it empty.
        /// </summary>
        private static int ToInt(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToInt32(row[column]) : 0;
        }
    }

    /// <summary>
    /// Колонки одной таблицы результата; поиск по имени без учёта регистра.
    /// </summary>
    [Serializable]
    public class TableSchema : List<ColumnSchema>
    {
        public TableSchema()
        {
        }

        /// <summary>
        /// Схема по таблице схемы DataReader (строка на колонку).
        /// </summary>
        public TableSchema(DataTable schemaTable)
        {
            // One ColumnSchema per schema row, kept in row order.
            foreach (DataRow row in schemaTable.Rows)
                Add(ColumnSchema.FromSchemaRow(row));
        }

        /// <summary>
        /// Колонка по имени или null.
        /// </summary>
        public ColumnSchema this[string columnName]
        {
            // A linear search returns the first column whose name matches ordinal-ignore-case.
            // With duplicate names such as Id and ID, only the earlier one is reachable; null is
            // returned when nothing matches.
            get { return Find(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)); }
        }

        public bool Contains(string columnName)
        {
            return this[columnName] != null;
        }

        /// <summary>
        /// Returns a new List holding the same ColumnSchema references, so adding to or removing
        /// from it leaves this schema unchanged.
        /// </summary>
        public List<ColumnSchema> ToList()
        {
            return new List<ColumnSchema>(this);
        }
    }

    /// <summary>
    /// Схемы всех таблиц результата по порядку таблиц.
    /// </summary>
    [Serializable]
    public class TableSchemaCollection : List<TableSchema>
    {
        public TableSchemaCollection()
        {
        }

        /// <summary>
        /// Схемы по набору таблиц схем (таблица на таблицу результата).
        /// </summary>
        public TableSchemaCollection(DataSet schemaTables)
        {
            // One TableSchema per table of the DataSet, so index i matches result table i.
            foreach (DataTable table in schemaTables.Tables)
                Add(new TableSchema(table));
        }
    }
}
