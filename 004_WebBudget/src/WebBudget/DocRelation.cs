namespace WebBudget
{
    using Allabex.Budget.DomainObjects.Adapters;
    using Allabex.Core.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    public class DocRelation
    {
        public static string GetJSONDataRoots(DataTable dtNodes)
        {
            string str = string.Empty;
            int num = 0;
            while (num < dtNodes.Rows.Count)
            {
                str = str + string.Format("{0},", GetJSONData(dtNodes, dtNodes.Rows[num]));
                num = (num + 1) - 1;
            }
            return str.TrimEnd(new char[] { ',' });
        }

        public static string GetJSONData(DataTable dt, DataRow row)
        {
            string str = string.Format("nav_ic_{0}", DocumentRelationAdapter.GetImage(row["IMAGE_ID"].ToString(), !(row["DELETED"] is DBNull))).ToLower();
            DataRow[] rowArray = dt.Select(string.Format("[LINK_SELF]={0}", row["SORT"]));
            if (rowArray.Length == 0)
            {
                string str2 = string.Format("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_link':'{4}'}}", new object[] { row["SORT"], row["NAME"], str, row["CODE"], row["LINK"] });
                dt.Rows.Remove(row);
                return str2;
            }
            StringBuilder builder = new StringBuilder();
            int index = 0;
            for (index = 0; index < rowArray.Length; index++)
            {
                builder.Append(GetJSONData(dt, rowArray[index]) + ((index == (rowArray.Length - 1)) ? "" : ","));
            }
            string str3 = string.Format("{{'id':'ot{0}','text':'{1}','leaf':0,'iconCls':'{2}','expanded':true,'x_code':'{3}','x_link':'{4}','children':[{5}]}}", new object[] { row["SORT"], row["NAME"], str, row["CODE"], row["LINK"], builder });
            dt.Rows.Remove(row);
            return str3;
        }
    }
}
