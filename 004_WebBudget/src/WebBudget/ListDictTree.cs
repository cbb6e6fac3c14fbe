/*
 * Shows a directory list as a tree, giving the grid's tree column and check column the first two
 * places. Each tree level is fetched on its own call: GetJSONTreeData(id) selects the rows whose
 * parent column holds that id and writes them as a JSON-like array of node objects. Root nodes are
 * those whose parent column is null or holds the id literally. Which column is the key and which
 * is the parent is settled in the constructor from the list parameters.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace WebBudget
{
    /// <summary>
    /// Представляет дерево справочника.
    /// </summary>
    public class ListDictTree : DictionaryList
    {
        /// <summary>
        /// Json-данные для списка 
        /// </summary>
        public string TreeJsonData { get; set; }

        /// <summary>
        /// Определяет ключевые колонки дерева и порядок колонок грида.
        /// </summary>
        public ListDictTree(ListParameters lp)
            : base(lp)
        {
            // RelKey defaults to "link". RelUp defaults to LINK_SELF when the source table has
            // that column and to SORT otherwise; values that are given are lowercased and trimmed.
            lp.RelKey = !Utils.IsStringEmpty(lp.RelKey) ? lp.RelKey.ToLower().Trim() : "link";
            lp.RelUp = !Utils.IsStringEmpty(lp.RelUp) ? lp.RelUp.ToLower().Trim() : SourceDT.Columns.Contains("LINK_SELF")
                           ? "LINK_SELF"
                           : "SORT";

            // The tree column goes first and the checkbox column second.
            GridModel.ExtColumnModelOBJ.MoveExtColumn(ListParams.ColumnTree, 0);
            GridModel.ExtColumnModelOBJ.MoveExtColumn("checked", 1);
        }
        #region Реализация интерфейса IDictList

        /// <summary>
        /// Получаем json-данные корневых узлов дерева
        /// </summary>
        public override string GetJSONTreeData()
        {
            // An empty id means the root level.
            return GetJSONTreeData(string.Empty);
        }
        /// <summary>
        /// Получаем json-данные дочерних узлов записи с указанным id
        /// </summary>
        public override string GetJSONTreeData(string id)
        {
            // An empty id, or any id containing "node", is treated as the root and becomes NULL.
            id = Utils.IsStringEmpty(id) ? "NULL" : id;
            id = id.IndexOf("node") > -1 ? "NULL" : id;
            // For the root, rows whose parent column is null are also selected.
            string sOrNull = id != "NULL" ? "" : string.Format(" OR [{0}] is Null", ListParams.RelUp);
            DataTable dt = FilteredSource.ToTable();
            // With RelUp link_self and id 12 the filter is [link_self]=12. For a non-numeric id it
            // is [link_self]='ab' with quotes doubled.
            DataRow[] rows = dt.Select(string.Format("[{0}]={1}{2}", ListParams.RelUp, FilterLiteral(id), sOrNull));
            var answer = new StringBuilder("[");
            for (int i = 0; i < rows.Length; i++)
            {
                DataRow row = rows[i];
                answer.Append("{");
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    answer.AppendFormat("'{0}':'{1}',", JsQuote(dt.Columns[j].ColumnName.ToLower()), JsQuote(row[dt.Columns[j]]));
                }
                answer.AppendFormat("'id':'{0}',", JsQuote(row[ListParams.RelKey]));
                // The source must have a "childrens" column. A value of 1 makes the row an
                // expandable folder, and anything else makes it a leaf document.
                answer.Append(Utils.IsStringsEqual(row["childrens"], 1) ? "'leaf':0," : "'leaf':1,");
                answer.Append(Utils.IsStringsEqual(row["childrens"], 1) ? "'iconCls':'nav_ic_folder'}" : "'iconCls':'nav_ic_document'}");
                // The array is closed after the last row. With no rows, the code after the loop
                // produces "[]".
                answer.Append(i == rows.Length - 1 ? "]" : ",");
            }
            if (rows.Length == 0)
                answer.Append("]");
            // Carriage returns become spaces while line feeds and NUL characters are dropped, so
            // the result stays on one line.
            return answer.ToString().Replace("\r", " ").Replace("\n", "").Replace("\0", "");
        }

        /// <summary>
        /// Представляет значение узла литералом выражения фильтра
        /// </summary>
        private static string FilterLiteral(string value)
        {
            decimal number;
            // NULL and numbers in invariant format, such as "-1.5", are used bare. Anything else,
            // including "1,5", is quoted.
            if (string.Equals(value, "NULL", StringComparison.OrdinalIgnoreCase)
                || decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                return value;
            return "'" + value.Replace("'", "''") + "'";
        }
        #endregion
    }
}
