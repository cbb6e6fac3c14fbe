using System;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Отбор отчета модели веб-клиента на полях Allabex.Reports.ReportOtbor; Old* - значения до
    /// изменения пользователем.
    /// </summary>
    [Serializable]
    public class ReportOtbor : Allabex.Reports.ReportOtbor
    {
        public ReportOtbor(int link, bool isChanged, string selectedLinks, string oldSelectedLinks, int selectedUserSquery,
            bool excluding, bool oldExcluding, bool check, bool oldCheck, string code, int orders) : base(link)
        {
            IsChanged = isChanged;
            // A null list of selected links is stored as empty, so IsSelectedLinks is false for
            // it.
            m_otbor_links = selectedLinks ?? string.Empty;
            OldSelectedLinks = oldSelectedLinks;
            m_otbor_selected = selectedUserSquery;
            Excluding = excluding;
            OldExcluding = oldExcluding;
            m_otbor_check = check;
            OldCheck = oldCheck;
            m_otbor_code = code;
            m_orders = orders;
            fill = true;
        }

        public new int Link { get { return m_link; } }
        /// <summary>
        /// Name is not a constructor argument, so it is writable here.
        /// </summary>
        public new string Name { get { return m_name; } set { m_name = value; } }
        public new string Code { get { return m_otbor_code; } }
        public new int Orders { get { return m_orders; } }
        public bool IsChanged { get; set; }
        public string OldSelectedLinks { get; set; }
        public bool Excluding { get; set; }
        public bool OldExcluding { get; set; }
        public bool OldCheck { get; set; }

        /// <summary>
        /// Отмечен в базовом варианте отчета.
        /// </summary>
        public bool BaseCheck { get; set; }
        public bool NotVisible { get; set; }

        /// <summary>
        /// В отборе выбраны записи.
        /// </summary>
        public bool IsSelectedLinks { get { return !string.IsNullOrEmpty(SelectedLinks); } }
    }
}
