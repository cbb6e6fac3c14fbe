using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Webservice.Lib;
using System.Collections.Generic;
using System.Text;

namespace WebBudget
{
	public partial class Navigator
	{
		/// <summary>
		/// JSON-список вложенных узлов узла навигатора.
		/// Идентификатор узла - "REL_ID,LINK" (nodeJSON), корень - "root" (и любой другой без номера);
		/// раскрытыми отдаются узлы, которые раскрывает процедура, и узлы со ссылками из списка expanded запроса
		/// </summary>
		/// <param name="node">Идентификатор раскрываемого узла</param>
		private string GetJsonData(string node)
		{
			int relID, cc;
			object rel = int.TryParse((node ?? "").Split(',')[0], out relID) ? (object)relID : null;
			object cid = int.TryParse(Request.QueryString["cc"], out cc) ? (object)cc : null;

			List<NavigatorNode> nodes = DomainProxy<List<NavigatorNode>>.ExecuteCommand(
				new DomainCommand<List<NavigatorNode>>(new NavigatorAdapter().GetChildNodes),
				CommandArgumentsBuilder.Create(rel, cid));

			string expandedNodes = Request.Form["expanded"];
			StringBuilder sb = new StringBuilder("[");
			if (nodes.Count == 0)
			{
				sb.Append(nodeJSON(null, expandedNodes, false));
			}
			for (int i = 0; i < nodes.Count; i++)
			{
				sb.Append(nodeJSON(nodes[i], expandedNodes, nodes[i].Expand));
				sb.Append(i < nodes.Count - 1 ? "," : "");
			}
			sb.Append("]");

			return sb.ToString();
		}
	}
}
