/*
 * Builds the structure of related documents for one document from the web_get_doc_relation
 * procedure, either as an UltraWebTree or as a nested, single-quoted JSON-like string. In both
 * forms a row's children are the rows whose LINK_SELF equals its SORT, so SORT acts as the row's
 * id within the result. Fill also records the first root's name for the current request in
 * NameDocument. The string path consumes its DataTable: each serialized row is removed, and that
 * removal is what moves GetJSONDataRoots forward.
 */
namespace WebBudget
{
    using Allabex.Budget.DomainObjects.Adapters;
    using Allabex.Core.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Web;
    using Infragistics.WebUI.UltraWebNavigator;

    public class DocRelation
    {
        /// <summary>
        /// Наименование документа, структура которого построена в текущем запросе (Fill)
        /// </summary>
        public static string NameDocument
        {
            // The value is kept in HttpContext.Items, so it lasts only for the current request and
            // is null until Fill runs.
            get { return HttpContext.Current.Items["DocRelation.NameDocument"] as string; }
            private set { HttpContext.Current.Items["DocRelation.NameDocument"] = value; }
        }

        /// <summary>
        /// Заполняет дерево структуры документа: связанные документы (процедура web_get_doc_relation,
        /// строки SORT, LINK_SELF, NAME, CODE, LINK, IMAGE_ID, DELETED); корень - сам документ
        /// </summary>
        public static void Fill(string link, string code, UltraWebTree tree)
        {
            SqlCommand command = new SqlCommand("web_get_doc_relation") { CommandType = CommandType.StoredProcedure };
            int nLink;
            // A link that is not an integer is sent as NULL instead of failing.
            command.Parameters.AddWithValue("@nLink", int.TryParse(link, out nLink) ? (object)nLink : DBNull.Value);
            command.Parameters.AddWithValue("@cObjCode", code ?? string.Empty);

            DataTable dtNodes = SqlCommon.ExecuteDataSet(command).Tables[0];
            tree.Nodes.Clear();
            NameDocument = string.Empty;
            // Roots have no LINK_SELF and are added in SORT order; the first one with a name sets
            // NameDocument.
            foreach (DataRow row in dtNodes.Select("LINK_SELF IS NULL", "SORT"))
            {
                if (Utils.IsStringEmpty(NameDocument)) NameDocument = row["NAME"].ToString();
                tree.Nodes.Add(GetNode(dtNodes, row));
            }
        }

        private static Node GetNode(DataTable dt, DataRow row)
        {
            Node node = new Node();
            node.Text = row["NAME"].ToString();
            // Tag joins code and link with a bar, e.g. "DOC|125".
            node.Tag = string.Format("{0}|{1}", row["CODE"], row["LINK"]);
            // A row with SORT 3 collects the rows with LINK_SELF 3, each built recursively in SORT
            // order.
            foreach (DataRow child in dt.Select(string.Format("[LINK_SELF]={0}", row["SORT"]), "SORT"))
            {
                node.Nodes.Add(GetNode(dt, child));
            }
            return node;
        }

        public static string GetJSONDataRoots(DataTable dtNodes)
        {
            string str = string.Empty;
            int num = 0;
            // The index stays at 0: each GetJSONData call removes the row it writes and all of its
            // descendants, so the first row keeps changing and the loop ends when the table is
            // empty.
            while (num < dtNodes.Rows.Count)
            {
                str = str + string.Format("{0},", GetJSONData(dtNodes, dtNodes.Rows[num]));
                num = (num + 1) - 1;
            }
            return str.TrimEnd(new char[] { ',' });
        }

        private static string Esc(object value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in Convert.ToString(value))
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string GetJSONData(DataTable dt, DataRow row)
        {
            // A non-null DELETED marks the row as deleted for the image lookup, and the prefixed
            // image name is lowercased into the icon class.
            string str = string.Format("nav_ic_{0}", DocumentRelationAdapter.GetImage(row["IMAGE_ID"].ToString(), !(row["DELETED"] is DBNull))).ToLower();
            DataRow[] rowArray = dt.Select(string.Format("[LINK_SELF]={0}", row["SORT"]));
            // A row with no children is written as a leaf, with no children array.
            if (rowArray.Length == 0)
            {
                string str2 = string.Format("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_link':'{4}'}}", new object[] { Esc(row["SORT"]), Esc(row["NAME"]), Esc(str), Esc(row["CODE"]), Esc(row["LINK"]) });
                // Removing the row keeps GetJSONDataRoots from writing it again.
                dt.Rows.Remove(row);
                return str2;
            }
            StringBuilder builder = new StringBuilder();
            int index = 0;
            for (index = 0; index < rowArray.Length; index++)
            {
                // Child objects are joined with commas, with none after the last one.
                builder.Append(GetJSONData(dt, rowArray[index]) + ((index == (rowArray.Length - 1)) ? "" : ","));
            }
            string str3 = string.Format("{{'id':'ot{0}','text':'{1}','leaf':0,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_link':'{4}','children':[{5}]}}", new object[] { Esc(row["SORT"]), Esc(row["NAME"]), Esc(str), Esc(row["CODE"]), Esc(row["LINK"]), builder });
            dt.Rows.Remove(row);
            return str3;
        }
    }
}
