/*
 * Builds a correspondent tree as JSON-like text with single-quoted fields from the GET_CORR_TREE
 * result. It nests rows by LINK_SELF and removes rows from the table as it emits them.
 */
using System;
using System.Data;

namespace WebBudget
{
    [Serializable]
    public class CorrTree
	{
        public static string GetJSONData()
        {
            // UseSetUser is switched off only for this query and restored right after it.
            bool useSetUser = UserID.Current.UseSetUser;
            UserID.Current.UseSetUser = false;

            DataTable dtNodes = SqlCommon.ExecuteDataTable("exec GET_CORR_TREE");

            UserID.Current.UseSetUser = useSetUser;
            UserID.Current = UserID.Current;
            
            string retStr;
            if (dtNodes.Rows.Count > 0)
                retStr = string.Format("[{0}]", GetJSONDataRoots(dtNodes));
            else
                retStr = "[]";

            // Carriage returns become spaces, and line feeds and NUL characters are dropped, so
            // the result stays on one line.
            return retStr.Replace("\r", " ").Replace("\n", "").Replace("\0", "");
        }

        public static string GetJSONDataRoots(DataTable dtNodes)
        {
            string retStr = string.Empty;
            // Each GetJSONData call removes its row and its whole subtree, so i is stepped back to
            // keep reading row 0 until the table is empty; the first remaining row always becomes
            // a top-level entry.
            for (int i = 0; i < dtNodes.Rows.Count; i++)
            {
                retStr += string.Format("{0},", GetJSONData(dtNodes, dtNodes.Rows[i]));
                i--;
            }
            retStr = retStr.TrimEnd(',');

            return retStr;
        }

		/// <summary>
		/// Emits a leaf when no row has LINK_SELF equal to this row's LINK, otherwise the node with
		/// its children built recursively. For example, rows LINK 1 and LINK 2 with LINK_SELF 1
		/// give ot1 with children [ot2]. Single quotes in NAME become double quotes so they cannot
		/// close the text field.
		/// </summary>
		public static string GetJSONData(DataTable dt, DataRow row)
        {
            const string iconCls = "nav_ic_empty";

            DataRow[] rows = dt.Select(string.Format("[LINK_SELF]={0}", row["LINK"]));
            string text = row["NAME"].ToString().Replace("'", "\"");

            if (rows.Length == 0)
            {
                string retStr = string.Format("{{'id':'ot{0}','text':'{1}','leaf':1,'expanded':true,'x_uid':'{2}','iconCls':'{3}'}}",
                    row["LINK"], text, row["UID"], iconCls);
                dt.Rows.Remove(row);

                return retStr;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < rows.Length; i++)
              sb.Append(GetJSONData(dt, rows[i]) + (i == rows.Length - 1 ? "" : ","));

            string retStr1 = string.Format("{{'id':'ot{0}','text':'{1}','leaf':0,'expanded':true,'x_uid':'{2}','iconCls':'{3}','children':[{4}]}}",
                row["LINK"], text, row["UID"], iconCls, sb.ToString());
            dt.Rows.Remove(row);

            return retStr1;
        }
    }
}
