/*
 * Loads one level of child nodes for a navigator node by calling the Navigator procedure and
 * mapping each row of its first table to a NavigatorNode. The nodes keep the row order of the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.Nodes;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Навигатор (процедура Navigator): вложенные узлы узла по порядку (REL_ID, NAME, IS_FOLD,
    /// IMAGE_N, EXPAND, LINK, NODE_TYPE, LINK_VAR, OBJ_CODE).
    /// </summary>
    public class NavigatorAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: REL_ID узла (null - корень), код комплекса (null - все).
        /// </summary>
        public List<NavigatorNode> GetChildNodes(CommandArguments arguments)
        {
            // A null node argument or null code argument is sent as SQL NULL through Parameter.
            // The two constant parameters are sent unchanged on every call.
            DataSet ds = ExecuteProcedure(arguments, "Navigator",
                Parameter("@nRel_id", Argument(arguments, 0)),
                Parameter("@nCut", 1),
                Parameter("@nLevelRet", 1),
                Parameter("@nCID", Argument(arguments, 1)));
            var nodes = new List<NavigatorNode>();
            // If the procedure returns no result set, the method returns an empty list instead of
            // throwing.
            if (ds.Tables.Count == 0) return nodes;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                nodes.Add(new NavigatorNode
                {
                    RelID = Convert.ToInt32(row["REL_ID"]),
                    Name = Convert.ToString(row["NAME"]),
                    Image = Convert.ToString(row["IMAGE_N"]).Trim(),
                    IsFold = Convert.ToString(row["IS_FOLD"]) == "1",
                    Expand = Convert.ToString(row["EXPAND"]) == "1",
                    Link = Convert.ToString(row["LINK"]),
                    NodeSType = Convert.ToString(row["NODE_TYPE"]),
                    Link_Var = Convert.ToString(row["LINK_VAR"]),
                    Code = Convert.ToString(row["OBJ_CODE"]).Trim()
                });
            }
            return nodes;
        }
    }
}
