/*
 * Exposes report settings of the web client model over the base control's fields, with a subclass
 * for system settings. The constructor writes each argument into an inherited field of
 * Allabex.Reports.ReportCommonControl. The properties declared with new hide the base members and
 * return those fields read-only. IsSysControl tells the two classes apart.
 */
using System;
using System.Collections.Generic;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Настройка отчета (контрол) модели веб-клиента: поля Allabex.Reports.ReportCommonControl,
    /// открытые свойствами.
    /// </summary>
    [Serializable]
    public class ReportCommonControl : Allabex.Reports.ReportCommonControl
    {
        public ReportCommonControl(int link, string name, string code, int orders, string controlType, string source,
            string value, int selectedLink, bool save, bool enabled, bool isChanged) : base(link)
        {
            // The base constructor receives only the link. The other values are assigned to
            // inherited fields after it returns, overwriting whatever it left there.
            m_link = link;
            m_name = name;
            m_nastr_code = code;
            m_orders = orders;
            m_nastr_control = controlType;
            m_nastr_source = source;
            // value and enabled are stored in base fields, but this class declares no property
            // that exposes them.
            m_nastr_value = value;
            m_selected_link = selectedLink;
            m_nastr_save = save;
            m_enabled = enabled;
            IsChanged = isChanged;
            fill = true;
        }

        /// <summary>
        /// These members are declared with new, so code holding the object as the base type sees
        /// the base members instead.
        /// </summary>
        public new int Link { get { return m_link; } }
        public new string Name { get { return m_name; } }
        public new string Code { get { return m_nastr_code; } }
        public new int Orders { get { return m_orders; } }
        public new string ControlType { get { return m_nastr_control; } }
        public new string Source { get { return m_nastr_source; } }
        public new int SelectedLink { get { return m_selected_link; } }
        public new bool Save { get { return m_nastr_save; } }
        /// <summary>
        /// Unlike the other properties, IsChanged is writable, so the change mark can be updated
        /// after construction.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Системная настройка (ReportSystemControls).
        /// </summary>
        public virtual bool IsSysControl { get { return false; } }
    }

    /// <summary>
    /// Системная настройка отчета: настройка пользователя User; DisablePosition - недоступные
    /// позиции списка значений.
    /// </summary>
    [Serializable]
    public class ReportSystemControls : ReportCommonControl
    {
        public ReportSystemControls(int link, string name, string code, int orders, string controlType, string source,
            string value, int selectedLink, bool save, bool enabled, bool isChanged, int? user)
            : base(link, name, code, orders, controlType, source, value, selectedLink, save, enabled, isChanged)
        {
            // User may be null. DisablePosition starts as an empty list, so positions can be added
            // without a null check.
            User = user;
            DisablePosition = new List<int>();
        }

        public int? User { get; set; }
        public List<int> DisablePosition { get; set; }
        /// <summary>
        /// Overrides the base value of false, so a system setting is recognised even through a
        /// ReportCommonControl reference.
        /// </summary>
        public override bool IsSysControl { get { return true; } }
    }
}
