/*
 * Holds the link, name and user strings of one saved report variant, with read accessors.
 */
using System;

namespace Allabex.Reports
{
	[Serializable]
	public class ReportVariant
	{
		public string	m_link;
		public string	m_name;
		public string	m_user;

		public ReportVariant(string link, string name, string user)
		{
			m_link = link;
			m_name = name;
			m_user = user;
		}

		public string Link()
		{
			return m_link;
		}

		public string Name()
		{
			return m_name;
		}

		public string User()
		{
			return m_user;
		}
	}
}
