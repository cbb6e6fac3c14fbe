/*
 * Document list that renders its source table as nested tree-node literals for a client tree.
 * Parent and child rows are linked by two configurable columns. The constructor defaults the key
 * column to "link", and the parent column to LINK_SELF when present, else SORT. Rendering starts
 * from the first row and recurses through the children of each node.
 */
using System;
using System.Data;

namespace WebBudget
{
    public class ListDocTree : DocumentList
    {
        public string TreeJsonData { get; set; }

        public ListDocTree(ListParameters lp) : base(lp)
        {
            // A given RelKey or RelUp is lowercased and trimmed, while the defaults LINK_SELF and
            // SORT are kept upper-case.
            lp.RelKey = !Utils.IsStringEmpty(lp.RelKey) ? lp.RelKey.ToLower().Trim() : "link";
            lp.RelUp = !Utils.IsStringEmpty(lp.RelUp) ? lp.RelUp.ToLower().Trim() : SourceDT.Columns.Contains("LINK_SELF") ? "LINK_SELF" : "SORT";
        }

        public override string GetJSONTreeData()
        {
            if (SourceDT.Rows.Count > 0)
            {
                // Only the first row is used as the root. Carriage returns become spaces, and line
                // feeds and NUL characters are removed.
                return String.Format("[{0}]", GetJSONData(SourceDT, SourceDT.Rows[0]).Replace("\r"," ").Replace("\n","").Replace("\0","") );
            }
            return String.Format("[{0}]", NonExistNodes());
        }

        public string GetJSONData(DataTable dt, DataRow row)
        {
            string iconCls = "";

            string key = ListParams.RelKey;
            string upKey = ListParams.RelUp;

            // Children are the rows whose parent column equals this row's key. The value is
            // inserted unquoted, for example "[LINK_SELF]=42".
            DataRow[] rows = dt.Select(String.Format("[{0}]={1}", upKey, row[key]));

            if (rows.Length == 0)
            {
                // A row with no children becomes a leaf. The output is single-quoted object
                // literals, and the id is the key prefixed with "ot".
                return string.Format("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_bflags':0,'x_link':'{0}','checked':false}}",
                    row[key], JsQuote(row["NAME"]), iconCls, JsQuote(row["CODE"]));
            }
            
            string strChilds = string.Empty;
            for (int i = 0; i < rows.Length; i++)
            {
                strChilds += GetJSONData(dt, rows[i]) + (i == rows.Length - 1 ? "" : ",");
            }
            return String.Format("{{'id':'ot{0}','text':'{1}','leaf':0,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_bflags':0,'x_link':'{0}','checked':false,'children':[{4}]}}",
                row[key], JsQuote(row["NAME"]), iconCls, JsQuote(row["CODE"]), strChilds);
        }

        /// <summary>
        /// Placeholder node returned when the source table has no rows.
        /// </summary>
        public string NonExistNodes()
        {
            return "{'id':'otx','text':'-','leaf':1,'iconCls':'nav_ic_info','expanded':true,'x_code':'x'}";
        }
    }
}
