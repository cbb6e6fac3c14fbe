/*
 * Holds a report's grouping control: its link, name and selected link, plus an Enabled flag. The
 * DataRow constructor sets fill to true only when given a row. SetSqueryProperty replaces the
 * selection from saved property rows.
 */
using System;
using System.Data;
using ReportProject;

namespace Allabex.Reports
{
	[Serializable]
	public class ReportsGroup
	{
		public int		m_link;
		public bool		fill = false;
		public string	m_name;
		public string	m_group_links;
		public int		m_group_selected;
		public bool		m_enabled = true;

		public bool Enabled
		{
			get{return m_enabled;}
			set{m_enabled = value;}
		}

		protected ReportsGroup()
		{
		}

		public ReportsGroup(DataRow group)
		{
			if (group == null)
			{
				Logger.Error("Данные по контролу отчета незаполнены!");
				return;
			}

			m_link = Convert.ToInt32(group["link"]);
			m_group_selected = m_link;
			m_name = group["name"].ToString();
			fill = true;
		}

		public void SetSqueryProperty(DataRow group, DataRow[] drr)
		{
			if (group == null)
			{
				Logger.Error("В варианте данные по контролу отчета незаполнены!");
				return;
			}
			// The first property row's non-empty value wins. Otherwise the selection falls back to
			// the passed row's link.
			if (drr.Length > 0 && drr[0]["value"] != DBNull.Value && drr[0]["value"].ToString() != "")
			{
				m_group_selected = Convert.ToInt32(drr[0]["value"]);
			}
			else
			{
				m_group_selected = Convert.ToInt32(group["link"]);
			}
		}

		public string Name()
		{
			return m_name;
		}

		public int Link()
		{
			return m_link;
		}

		public int SelectedLink()
		{
			return m_group_selected;
		}
	}
}
