/*
 * Holds one tree selector of a new-style report: its link, display order, key code, parallel lists
 * of selectable entries and the current selection. The DataRow constructor builds it from
 * settings, and the int constructor gives a key object for lookups by link. The two SetSquery
 * methods replace the selection from saved rows and look up its display name in the lists.
 */
using System;
using System.Data;
using ReportProject;

namespace Allabex.Reports
{
	[Serializable]
	public class ReportTree
	{
		public int		m_link;
		/// <summary>
		/// link_up of the saved variant row. It is zero when the selection was set outside a
		/// variant.
		/// </summary>
		public int 		m_link_for_save;
		public string	m_name;
		public int		m_orders;
		public int		m_link_self;
		public int		m_link_state;
		public string	m_tree_select; //Дерево сценариев
		public string	m_tree_code;  //Ключ контрола для справочника
		/// <summary>
		/// Names and links are parallel: index i in both arrays describes the same entry.
		/// </summary>
		public string[]	m_tree_list_names;
		public string[] m_tree_list_links;
		public int		m_tree_selected;
		public string	m_tree_selected_name;
		public bool		m_enabled = true;

		public bool Enabled
		{
			get{return m_enabled;}
			set{m_enabled = value;}
		}

		public int SelectedLink
		{
			get{return m_tree_selected;}
			set{m_tree_selected = value;}
		}

		public string SelectedName
		{
			get{return m_tree_selected_name;}
			set{m_tree_selected_name = value;}
		}

		public int LinkForSave
		{
			get{return m_link_for_save;}
			set{m_link_for_save = value;}
		}

		//tree - DataRow контрола отчета
		//treeProperties - DataRow свойств
		//userTrees - DataTable с записями дерева сценариев для пользователя
		public ReportTree(DataRow tree, DataRow[] treeProperties, DataTable userTrees)
		{
			// On early return every field keeps its default, including the two list arrays, which
			// stay null.
			if (tree == null || treeProperties == null || treeProperties.Length == 0)
			{
				Logger.Error("Данные по контролу отчета незаполнены!");
				return;
			}

			m_link = Convert.ToInt32(tree["link"]);
			// The selection starts as the tree itself, with its own name.
			m_tree_selected = m_link;
			m_name = tree["name"].ToString();
			m_tree_selected_name = m_name;
			m_orders = Convert.ToInt32(tree["orders"]);
			m_link_self = tree["link_self"] != DBNull.Value ? Convert.ToInt32(tree["link_self"]) : 0;
			m_link_state = tree["link_state"] != DBNull.Value ? Convert.ToInt32(tree["link_state"]) : 0;

			foreach(DataRow rows in treeProperties)
			{
				if (rows["prop_code"].ToString().Trim().ToUpper() == "SQUERY_KEY")
				{
					// For example, a key of "@TREE" with orders 3 gives "TREE3".
					m_tree_code = rows["value"].ToString().Replace("@","") + m_orders;
				}
				if (rows["prop_code"].ToString().Trim().ToUpper() == "SQUERY_TREE_SELECT_RECORDS")
				{
					m_tree_select = rows["value"].ToString();
				}
			}

			// Both arrays are sized to the user's tree rows, so an empty table gives empty lists.
			m_tree_list_names = new string[userTrees.Rows.Count];
			m_tree_list_links = new string[userTrees.Rows.Count];
			for (int i = 0; i < userTrees.Rows.Count; i++)
			{
				m_tree_list_names[i] = userTrees.Rows[i]["name"].ToString();
				m_tree_list_links[i] = userTrees.Rows[i]["link"].ToString();
			}
		}

		/// <summary>
		/// Sets only the link, producing a key for BinarySearch by link.
		/// </summary>
		public ReportTree(int link)
		{
			m_link = link;
		}

		public void SetSqueryProperty(DataRow tree)
		{
			if (tree == null)
			{
				Logger.Error("В варианте данные по контролу отчета незаполнены!");
				return;
			}

			// A null or empty value keeps the current selection, but the save link below is still
			// updated.
			if (tree["value"] != DBNull.Value && tree["value"].ToString() != "")
			{
				m_tree_selected = Convert.ToInt32(tree["value"]);
			}
			m_link_for_save = Convert.ToInt32(tree["link_up"]);

			// Links are compared as strings. The last match wins, and with no match the previous
			// name is kept. For example, links {"10","12"}, names {"A","B"} and value 12 give "B".
			for (int i = 0; i < m_tree_list_links.Length; i++ )
			{
				if (m_tree_list_links[i] == m_tree_selected.ToString())
				{
					m_tree_selected_name = m_tree_list_names[i];
				}
			}
		}

		/// <summary>
		/// Like SetSqueryProperty, but the selection is taken from link_state and the save link is
		/// cleared to 0.
		/// </summary>
		public void SetSqueryPropertyNoVariant(DataRow tree)
		{
			if (tree == null)
			{
				Logger.Error("В варианте данные по контролу отчета незаполнены!");
				return;
			}

			if (tree["link_state"] != DBNull.Value && tree["link_state"].ToString() != "")
			{
				m_tree_selected = Convert.ToInt32(tree["link_state"]);
			}
			m_link_for_save = 0;

			for (int i = 0; i < m_tree_list_links.Length; i++ )
			{
				if (m_tree_list_links[i] == m_tree_selected.ToString())
				{
					m_tree_selected_name = m_tree_list_names[i];
				}
			}
		}

		public int Link()
		{
			return m_link;
		}

		public int Orders()
		{
			return m_orders;
		}

		public int LinkState()
		{
			return m_link_state;
		}

		public string Name()
		{
			return m_name;
		}

		public string Code()
		{
			return m_tree_code;
		}

		public string[] ListNames()
		{
			return m_tree_list_names;
		}

		public string[] ListLinks()
		{
			return m_tree_list_links;
		}
	}
}
