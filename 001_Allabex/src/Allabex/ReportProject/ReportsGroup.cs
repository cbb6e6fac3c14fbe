using System;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Группировка и сортировка отчета модели веб-клиента на полях Allabex.Reports.ReportsGroup.
    /// </summary>
    [Serializable]
    public class ReportsGroup : Allabex.Reports.ReportsGroup
    {
        public ReportsGroup()
        {
        }

        /// <summary>
        /// Setting Link also sets the selected group, so Link = 5 makes m_group_selected 5 too.
        /// </summary>
        public new int Link { get { return m_link; } set { m_link = value; m_group_selected = value; } }
        public new string Name { get { return m_name; } set { m_name = value; } }
        public int LinkSave { get; set; }
        public int LinkState { get; set; }
        public int LinkVariant { get; set; }
        public bool IsBase { get; set; }
        public bool IsSystem { get; set; }
        public string VariantName { get; set; }
        public string Owner { get; set; }
        public bool IsChanged { get; set; }
    }

    /// <summary>
    /// Вариант отчета.
    /// </summary>
    [Serializable]
    public class ReportVariant : Allabex.Reports.ReportVariant
    {
        public ReportVariant(string link, string name, string user) : base(link, name, user)
        {
        }
    }

    /// <summary>
    /// Запрос, входящий в отчет (объединение запросов).
    /// </summary>
    [Serializable]
    public class ReportSquery
    {
        public int Link { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public bool Check { get; set; }
        public string SelectedLinks { get; set; }
        /// <summary>
        /// False for null or "", true for any other string.
        /// </summary>
        public bool IsSelectedLinks { get { return !string.IsNullOrEmpty(SelectedLinks); } }
    }
}
