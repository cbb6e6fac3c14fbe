using System;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Иерархический отбор отчета модели веб-клиента на полях Allabex.Reports.ReportTree.
    /// </summary>
    [Serializable]
    public class ReportTree : Allabex.Reports.ReportTree
    {
        public ReportTree(int link, int linkState, string code, string name, int orders, int selectedLink, string selectedName,
            int linkForSave, string elements, int? userId, bool isSystem, bool isBase) : base(link)
        {
            // The link goes to the base constructor. The remaining base fields are filled directly
            // and shown read-only through the new properties.
            m_link_state = linkState;
            m_tree_code = code;
            m_name = name;
            m_orders = orders;
            m_tree_selected = selectedLink;
            m_tree_selected_name = selectedName;
            m_link_for_save = linkForSave;
            // Elements, UserID, IsSystem and IsBase are extra state kept only in this class.
            Elements = elements;
            UserID = userId;
            IsSystem = isSystem;
            IsBase = isBase;
        }

        public new int Link { get { return m_link; } }
        public new int LinkState { get { return m_link_state; } }
        public new string Name { get { return m_name; } }
        public new string Code { get { return m_tree_code; } }
        public new int Orders { get { return m_orders; } }
        public string Elements { get; set; }
        public int? UserID { get; set; }
        public bool IsSystem { get; set; }
        public bool IsBase { get; set; }
    }
}
