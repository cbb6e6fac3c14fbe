/*
 * Turns the rows of an alias settings table into a list of table aliases sorted by their result
 * order. Each alias carries its key field, its table data and an optional link to a parent alias.
 * Column values are read leniently: a missing column gives an empty string or 0 instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Allabex.Meta.DomainObjects
{
    /// <summary>
    /// Псевдонимы таблиц документа: порядок таблицы в результате, ключевое поле, связь с
    /// родительской таблицей. Строится по таблице псевдонимов настройки объекта
    /// (calias, orders, nosynk, key_field, tab_name, link_table, key_up, rel_alias, rel_key_field,
    /// rownumber, type).
    /// </summary>
    [Serializable]
    public class ObjectAliases
    {
        [Serializable]
        public class Relation
        {
            public string ParentTableName { get; set; }
            public string ParentColumnName { get; set; }
            public string ChildColumnName { get; set; }
        }

        [Serializable]
        public class Alias
        {
            public string Name { get; set; }
            public int Order { get; set; }
            public bool NoSync { get; set; }
            public string KeyField { get; set; }
            public string TableName { get; set; }
            public string TableLink { get; set; }
            public Relation Relation { get; set; }
            public int RowNumber { get; set; }
            public int TableType { get; set; }
        }

        /// <summary>
        /// Дополнительная таблица результата без псевдонима.
        /// </summary>
        [Serializable]
        public class Table
        {
            public int Order { get; set; }
            public string KeyField { get; set; }
        }

        public List<Alias> Aliases { get; set; }
        public List<Table> Tables { get; set; }

        public Alias GetAliasByOrder(int order)
        {
            // Returns the first alias with the given order, or null when none matches or the list
            // is unset.
            return Aliases == null ? null : Aliases.Find(a => a.Order == order);
        }

        /// <summary>
        /// Псевдонимы по строкам таблицы псевдонимов.
        /// </summary>
        public static ObjectAliases FromTable(DataTable table)
        {
            // Tables starts empty, and FromTable adds nothing to it.
            var result = new ObjectAliases { Aliases = new List<Alias>(), Tables = new List<Table>() };
            foreach (DataRow row in table.Rows)
            {
                var alias = new Alias
                {
                    Name = Text(row, "calias"),
                    Order = Number(row, "orders"),
                    NoSync = Number(row, "nosynk") != 0,
                    KeyField = Text(row, "key_field"),
                    TableName = Text(row, "tab_name"),
                    TableLink = Text(row, "link_table"),
                    RowNumber = Number(row, "rownumber"),
                    TableType = Number(row, "type")
                };
                // A relation is created only when rel_alias is non-empty after trimming; its child
                // column comes from key_up.
                if (Text(row, "rel_alias").Length > 0)
                {
                    alias.Relation = new Relation
                    {
                        ParentTableName = Text(row, "rel_alias"),
                        ParentColumnName = Text(row, "rel_key_field"),
                        ChildColumnName = Text(row, "key_up")
                    };
                }
                result.Aliases.Add(alias);
            }
            // Sorting by Order puts aliases in result-table order, e.g. orders 3, 1, 2 become 1,
            // 2, 3; List.Sort is not stable, so aliases with equal orders may change places.
            result.Aliases.Sort((a, b) => a.Order.CompareTo(b.Order));
            return result;
        }

        private static string Text(DataRow row, string column)
        {
            // A missing column or a NULL cell gives an empty string; other values are trimmed.
            return row.Table.Columns.Contains(column) ? Convert.ToString(row[column]).Trim() : string.Empty;
        }

        private static int Number(DataRow row, string column)
        {
            int value;
            // Text that is empty or not an integer, such as "x", counts as 0, so NoSync is true
            // only for a nonzero number.
            return int.TryParse(Text(row, column), out value) ? value : 0;
        }
    }
}
