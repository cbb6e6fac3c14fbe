using System;
using System.Collections;

namespace Allabex.ReportProject
{
    /// <summary>
    /// Настройки отчета модели веб-клиента на полях Allabex.Reports.ReportControls: настройки,
    /// системные настройки, отборы, иерархии, группировки, запросы и варианты.
    /// </summary>
    [Serializable]
    public class ReportControls : Allabex.Reports.ReportControls
    {
        private readonly ArrayList m_systemControls;
        private readonly ArrayList m_squerys = new ArrayList();

        public ReportControls(ArrayList common, ArrayList sys, ArrayList otbors, ArrayList trees, ArrayList groups, ArrayList variants,
            ArrayList variantRelations, string saveUser, int link, string objCode, string activeVariant, bool isAdmin)
            : base(null, saveUser, null, null, null)
        {
            m_commonControls = common;
            m_systemControls = sys;
            m_otbors = otbors;
            m_trees = trees;
            m_groups = groups;
            m_variants = variants;
            SaveUser = saveUser;
            m_link = link;
            m_obj_code = objCode;
            m_activeVariant = activeVariant;
            IsAdmin = isAdmin;
        }

        /// <summary>
        /// Пользователь, для которого сохраняются настройки.
        /// </summary>
        public string SaveUser { get; set; }
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Активный вариант - базовый (общий) вариант отчета.
        /// </summary>
        public bool IsBase { get; set; }
        public bool IsSystem { get; set; }
        public bool IsOwner { get; set; }

        /// <summary>
        /// Краткая форма: сохраненные настройки, иерархии, группировки и запросы не показываются.
        /// </summary>
        public bool ShotForm { get; set; }

        public new string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string GetActiveVariant()
        {
            return m_activeVariant;
        }

        public Array SystemControls()
        {
            return m_systemControls.ToArray(typeof(ReportSystemControls));
        }

        public Array Squerys()
        {
            return m_squerys.ToArray(typeof(ReportSquery));
        }
    }
}
