/*
 * Builds the operation tree for an operation code. A domain command loads the rows; the first row
 * is the root, and each row's children are the rows whose LINK_SELF equals its SORT. The same
 * recursive walk either produces nested single-quoted JavaScript node objects or fills the nodes
 * of an Infragistics web tree. When no rows come back, both paths produce a single "operation not
 * found" node.
 */
using System;
using Allabex.Budget.DomainObjects.Adapters.SystemAdapters;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Webservice.Lib;
using System.Dynamic;
using Allabex.Budget.DomainObjects.Adapters;
using System.IO;
using System.Data;
using System.Text;
namespace WebBudget
{
    public class OperationTree
    {
        /// <summary>
        /// Получение Json-строки, по параметру SORT получается код операции, записанный в атрибуте COMMAND_EDITOR
        /// </summary>
        /// <param name="oper">Код операции</param>
        public static string GetJSONData(string oper)
        {
            // Only the first table is used, and its first row is taken as the root of the tree.
            var outcome = DomainProxy<System.Data.DataSet>.ExecuteCommand(new DomainCommand<System.Data.DataSet>(new OperationTreeAdapter().LoadDataSet),CommandArgumentsBuilder.Create(oper));
            DataTable dt = outcome.Tables[0];
            if (dt.Rows.Count > 0)
                return "[" + GetJSONData(dt, dt.Rows[0]).Replace("\r", " ").Replace("\n", "").Replace("\0", "") + "]";
            else
                return "[" + NonExistOperation() + "]";
        }

        /// <summary>
        /// Заполнение дерева uwt узлами операций, начиная с найденной по коду операции строки
        /// </summary>
        public static void Fill(string oper, Infragistics.WebUI.UltraWebNavigator.UltraWebTree uwt)
        {
            var outcome = DomainProxy<System.Data.DataSet>.ExecuteCommand(new DomainCommand<System.Data.DataSet>(new OperationTreeAdapter().LoadDataSet),CommandArgumentsBuilder.Create(oper));
            DataTable dt = outcome.Tables[0];
            // The nodes are cleared first, so repeated calls replace the tree instead of adding to
            // it.
            uwt.Nodes.Clear();
            if (dt.Rows.Count > 0)
                Fill(dt, dt.Rows[0], uwt.Nodes);
            else
                uwt.Nodes.Add(new Infragistics.WebUI.UltraWebNavigator.Node { Text = "Операция не найдена" });
        }

        private static void Fill(DataTable dt, DataRow row, Infragistics.WebUI.UltraWebNavigator.Nodes nodes)
        {
            // The name is HTML-encoded for display, and the operation CODE travels in the node's
            // Tag.
            var node = nodes.Add(new Infragistics.WebUI.UltraWebNavigator.Node { Text = System.Web.HttpUtility.HtmlEncode(row["NAME"]), Tag = row["CODE"] });
            // SORT is put unquoted into the filter expression, so it has to be numeric. The rows
            // must form a tree: a row that is its own ancestor makes the recursion endless.
            foreach (DataRow child in dt.Select(String.Format("[LINK_SELF]={0}", row["SORT"])))
                Fill(dt, child, node.Nodes);
        }

        public static string GetJSONData(DataTable dt, DataRow row)
        {
            string ico = String.Format("nav_ic_{0}", OperationTreeAdapter.GetImage(row["IMAGE_ID"].ToString())).ToLower();
            DataRow[] rows = dt.Select(String.Format("[LINK_SELF]={0}", row["SORT"]));
            // Rows with no children become leaf nodes. The id is "ot" plus SORT, so SORT 12 gives
            // 'ot12'.
            if (rows.Length == 0)
                return String.Format("{{'id':{0},'text':{1},'leaf':1,'iconCls':{2},'expanded':true,'x_code':{3}}}", ToJsString("ot" + row["SORT"]), ToJsString(row["NAME"]), ToJsString(ico), ToJsString(row["CODE"]));
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < rows.Length; i++)
                {
                    // Each child is built by the same recursion, and the children are joined with
                    // commas into the 'children' array.
                    sb.Append(GetJSONData(dt, rows[i]) + (i == rows.Length - 1 ? "" : ","));
                }
                return String.Format("{{'id':{0},'text':{1},'leaf':0,'iconCls':{2},'expanded':true,'x_code':{3},'children':[{4}]}}", ToJsString("ot" + row["SORT"]), ToJsString(row["NAME"]), ToJsString(ico), ToJsString(row["CODE"]), sb);
            }
        }

        /// <summary>
        /// Strips CR, LF and NUL, then escapes the text as a single-quoted JavaScript string.
        /// </summary>
        private static string ToJsString(object value)
        {
            string text = Convert.ToString(value).Replace("\r", " ").Replace("\n", "").Replace("\0", "");
            return Newtonsoft.Json.JsonConvert.ToString(text, '\'');
        }
        /// <summary>
        /// Дерево для не найденного значения
        /// </summary>
        public static string NonExistOperation()
        {
            // A fixed node used when the code matches no operation.
            return "{'id':'otx','text':'Операция не найдена','leaf':1,'iconCls':'nav_ic_info','expanded':true,'x_code':'x'}";
        }
    }
}
