using Allabex.Core.Data;
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Core.Tree;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Панели инструментов объектов (процедура WEB_GET_TOOLBAR): первая таблица - кнопки по
    /// порядку (code, parent_code, name, image, plugin, style, access, gate_code), вторая -
    /// права пользователя на объект (access_mask).
    /// </summary>
    public class BaseToolbarAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Где показывается панель.
        /// </summary>
        public enum Visible
        {
            View,
            VPARENT,
            /// <summary>
            /// Главное меню с картой (АРМ руководителя) и без нее.
            /// </summary>
            WITH_MAPS,
            NO_MAPS,
            /// <summary>
            /// Только верхняя панель (форма документа).
            /// </summary>
            OnlyTop,
            TOOLBAR,
            /// <summary>
            /// Панель формы редактирования (форма отчета).
            /// </summary>
            Edit,
            /// <summary>
            /// Панель формы отчета: отчет, отчет с вариантами, отчет из документа.
            /// </summary>
            REPORT,
            REP_VARIANT,
            SF_DOC,
            /// <summary>
            /// Панель списка документов.
            /// </summary>
            dl = VPARENT,
            /// <summary>
            /// Панель показывается (главное меню навигатора).
            /// </summary>
            Yes = View
        }

        /// <summary>
        /// Аргументы: код объекта, Visible, запись-вариант (int? или null).
        /// </summary>
        public ToolbarOutcome LoadOutcome(CommandArguments arguments)
        {
            DataSet ds = ExecuteProcedure(arguments, "WEB_GET_TOOLBAR",
                Parameter("@cObjCode", Argument(arguments, 0)),
                Parameter("@nVisible", Argument(arguments, 1) == null ? null : (object)Convert.ToInt32(Argument(arguments, 1))),
                Parameter("@nVarLink", Argument(arguments, 2)));
            int access = ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 ? Convert.ToInt32(ds.Tables[1].Rows[0]["access_mask"]) : 0;
            var root = new Node<INavigationItem>(new ToolbarNode { OriginalCode = Convert.ToString(Argument(arguments, 0)) });
            var nodes = new Dictionary<string, Node<INavigationItem>>(StringComparer.OrdinalIgnoreCase);
            if (ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    int need = row["access"] == DBNull.Value ? 0 : Convert.ToInt32(row["access"]);
                    var item = new ToolbarNode
                    {
                        OriginalCode = Convert.ToString(row["code"]).Trim(),
                        GateCode = Convert.ToString(row["gate_code"]).Trim(),
                        Name = Convert.ToString(row["name"]).Trim(),
                        Image = Convert.ToString(row["image"]).Trim(),
                        PluginNameWeb = Convert.ToString(row["plugin"]),
                        NodeStyle = Style(Convert.ToString(row["style"])),
                        Access = need,
                        Mask = need == 0 || (need & access) != 0 ? AccessMask.Allow : AccessMask.DontCare
                    };
                    Node<INavigationItem> parent;
                    if (!nodes.TryGetValue(Convert.ToString(row["parent_code"]).Trim(), out parent)) parent = root;
                    nodes[item.OriginalCode] = parent.AddChild(item);
                }
            }
            return new ToolbarOutcome { AccessMask = access, Tree = root };
        }

        private static UINodeStyle Style(string style)
        {
            UINodeStyle value;
            return Enum.TryParse(style, true, out value) ? value : UINodeStyle.Button;
        }
    }
}
