/*
 * Parses a report's settings DataSet into lists of control objects, then lays saved variant values
 * and per-user values over them. The constructor chooses between the old QUERY layout and the new
 * SQUERY layout. It fills the lists of common controls, filters (otbors), groups and trees, loads
 * the variants and sorts for display. To find a single control by link, ApplyVariant and
 * SetUserValue re-sort its list by link so BinarySearch works, update the control, and then
 * restore display order. The array accessors give the lists to callers as typed arrays.
 */
using System;
using System.Data;
using System.Collections;
using ReportProject;

namespace Allabex.Reports
{
	[Serializable]
	public class ReportControls
	{
		/// <summary>
		/// Header fields are filled from the report's class row. When several rows qualify, the
		/// last one read wins.
		/// </summary>
		public int				m_link;
		public string			m_obj_code;
        public string			m_code;
		public string			m_title = "";
		public string			m_activeVariant = "";
        /// <summary>
        /// True when any settings row has class_code SQUERY_CLASS or SQUERY_UNION_CLASS, which
        /// selects new-style parsing. ApplyVariant and SetUserValue return at once when it is
        /// false.
        /// </summary>
        public bool             m_type;
        /// <summary>
        /// True only for SQUERY_UNION_CLASS, and passed to every filter control that is built.
        /// </summary>
        public bool             m_union;
        /// <summary>
        /// Set when the SQUERY_USE_VARIANT property equals "1" after trimming.
        /// </summary>
        public bool             m_useVariant = false;

		/// <summary>
		/// Link of the user's filter, from the SQUERY_USER_FILTER property or else from the user's
		/// SQUERY_FILTER row. When it is empty, SetUserValue applies every user filter row.
		/// </summary>
		public string			m_userFilter = "";

		/// <summary>
		/// m_user is inserted into Select expressions to match the users column. The three dates
		/// are handed to each common control.
		/// </summary>
		string					m_user;
		string					m_dateBegin;
		string					m_dateEnd;
		string					m_dateCalc;

		/// <summary>
		/// Common controls, filters and trees are kept in display order by Sort, except while a
		/// lookup by link is running.
		/// </summary>
		protected ArrayList				m_commonControls = new ArrayList();
        protected ArrayList				m_otbors = new ArrayList();
		protected ArrayList				m_groups = new ArrayList();
		protected ArrayList				m_trees = new ArrayList();
		protected ArrayList				m_variants = new ArrayList();

		public ReportControls(DataSet reportSettings, string user, string dateBegin, string dateEnd, string dateCalc)
		{
			Logger.Debug("Начало разбора настроек отчета");
			
			m_user = user;
			m_dateBegin = dateBegin;
			m_dateEnd = dateEnd;
			m_dateCalc = dateCalc;
			// With no settings rows the object stays empty: m_type is false, the lists are empty,
			// no variants are loaded and no sort is run.
			if (reportSettings == null || reportSettings.Tables.Count == 0 
				|| reportSettings.Tables[0] == null || reportSettings.Tables[0].Rows.Count == 0) return;

            bool reportType;
            // Any single matching row makes the whole report new-style.
            DataRow[] newReports = reportSettings.Tables[0].Select("class_code = 'SQUERY_CLASS' or class_code = 'SQUERY_UNION_CLASS'");
            reportType = newReports.Length > 0;
            m_type = reportType;

            DataRow[] newReportsUnion = reportSettings.Tables[0].Select("class_code = 'SQUERY_UNION_CLASS'");
            m_union = newReportsUnion.Length > 0;

            if (reportType)
			{
				SetSqueryControls(reportSettings);
			}
			else
			{
				SetQueryControls(reportSettings);
			}
            
            //добавление вариантов
			if (reportSettings.Tables["variants"] != null)
			{
				addVariants(reportSettings.Tables["variants"]);
			}
			// Parsing appends in row order, so display order is imposed only here.
			Sort();

			Logger.Debug("Завершение разбора настроек отчета");
		}

		public void addVariants(DataTable dataTable)
		{
			// Always replaces the whole variant list, unlike AddVariant, which can append.
			m_variants.Clear();
			foreach (DataRow row in dataTable.Rows)
			{
				m_variants.Add(new ReportVariant(row["link"].ToString(), row["VAR_NAME"].ToString(), row["USER_NAME"].ToString()));
			}
		}

		/// <summary>
		/// Adds variants from dt, replacing the list first when clear is true, and returns the link
		/// of dt's first row. It returns null for an empty table (after clearing, if asked) and on
		/// any exception, which is only logged.
		/// </summary>
		public string AddVariant(DataTable dt, bool clear)
		{
			try
			{
				if (clear)
					m_variants.Clear();
				if (dt.Rows.Count == 0) return null;
				foreach (DataRow row in dt.Rows)
				{
					m_variants.Add(new ReportVariant(row["link"].ToString(), row["VAR_NAME"].ToString(), row["USER_NAME"].ToString()));
				}
				return dt.Rows[0]["link"].ToString();
			}
			catch (Exception exc)
			{
				Logger.Debug(string.Format("Ошибка при добавлении варианта. {0}", exc.Message));
			}

			return null;
		}

		/// <summary>
		/// Removes only the first variant whose link string matches. If none matches, the list is
		/// unchanged.
		/// </summary>
		public void DeleteVariant(string link)
		{
			if (m_variants == null) return;
			try
			{
				for (int i = 0; i < m_variants.Count; i++)
				{
					ReportVariant variant = (ReportVariant)m_variants[i];
					if (variant.Link() == link)
					{
						m_variants.RemoveAt(i);
						return;
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Debug(string.Format("Ошибка при удалении варианта. {0}", exc.Message));
			}
		}

		/// <summary>
		/// Common controls are ordered by their Code string, filters and trees by Orders. Groups
		/// and variants keep insertion order.
		/// </summary>
		public void Sort() //сортировка данных основного справочника
		{
			Logger.Debug("Сортируем настройки отчета");
			m_commonControls.Sort(new ReportControlsSorter());
			m_otbors.Sort(new ReportControlsSorter());
			m_trees.Sort(new ReportControlsSorter());
			Logger.Debug("Завершение сортировки настроек отчета");
		}

		/// <summary>
		/// Same as Sort, except that common controls are also ordered by Orders.
		/// </summary>
		public void SortByOrders() //сортировка данных основного справочника по полю Orders
		{
			Logger.Debug("Сортируем настройки отчета");
			m_commonControls.Sort(new ReportControlsSorterOrders());
			m_otbors.Sort(new ReportControlsSorterOrders());
			m_trees.Sort(new ReportControlsSorterOrders());
			Logger.Debug("Завершение сортировки настроек отчета");
		}

		private void SetQueryControls(DataSet reportSettings) //загрузка данных по старому отчету
		{
			Logger.Debug("Начало построения настроек отчета старого типа");

			// Only filters that belong to the first QUERY_FILTER object are loaded. Without such
			// an object, no filters are created.
			DataRow[] filter = reportSettings.Tables[0].Select("obj_code='QUERY_FILTER'");
			foreach (DataRow rows in reportSettings.Tables[0].Rows)
			{
				if (rows["class_code"].ToString().Trim().ToUpper() == "QUERY_CLASS")
				{
					m_title = rows["name"].ToString().Trim();
					m_link = Convert.ToInt32(rows["link"].ToString().Trim());
					m_obj_code = rows["obj_code"].ToString().Trim();
					m_code = rows["code"].ToString().Trim();
				}
				if (rows["obj_code"].ToString().Trim().ToUpper().StartsWith("NASTR_QUERY_"))
				{
					// A control's settings are the Tables[1] rows whose link_up equals the control
					// row's link.
					DataRow[] rowsSetting = reportSettings.Tables[1].Select(string.Format("link_up={0}", rows["link"]));
					m_commonControls.Add(new ReportCommonControl(rows, rowsSetting, false, m_dateBegin, m_dateEnd, m_dateCalc));
				}
				if (filter.Length > 0)
				{
					if (rows["obj_code"].ToString().Trim().ToUpper().StartsWith("OTBOR_QUERY_") && rows["link_self"].ToString() == filter[0]["link"].ToString())
					{
						DataRow[] rowsSetting = reportSettings.Tables[1].Select(string.Format("link_up={0}", rows["link"]));
						DataRow[] rowDictParam = reportSettings.Tables["DictParam"].Select(string.Format("link='{0}'", rows["link"]));
						// Filter values come from a table named "O" plus the row's link; for
						// example, link 42 reads table O42. The first DictParam row with that link
						// is used and must exist.
						m_otbors.Add(new ReportOtbor(rows, rowsSetting, false, reportSettings.Tables["O" + rows["link"]], rowDictParam[0], m_union));
					}
				}				
			}

			Logger.Debug("Завершение построения настроек отчета старого типа");
		}

		private void SetSqueryControls(DataSet reportSettings) //загрузка данных по новому отчету
		{
			Logger.Debug("Начало построения настроек отчета нового типа");

			// All three properties are looked up in Tables[1], and only the first match of each is
			// used.
			DataRow[] useVariant = reportSettings.Tables[1].Select("prop_code='SQUERY_USE_VARIANT'");
			DataRow[] variant = reportSettings.Tables[1].Select("prop_code='SQUERY_USER_VARIANT'");
			DataRow[] filter = reportSettings.Tables[1].Select("prop_code='SQUERY_USER_FILTER'");

			if (useVariant.Length > 0)
			{
				m_useVariant = (useVariant[0]["value"].ToString().Trim() == "1");
			}

			if (variant.Length > 0)
			{
				m_activeVariant = variant[0]["value"].ToString().Trim();
			}

			if (filter.Length > 0)
			{
				m_userFilter = filter[0]["value"].ToString().Trim();
			}
			else
			{
				// Fallback when there is no filter property: the link of the current user's
				// SQUERY_FILTER object row.
				filter = reportSettings.Tables[0].Select("obj_code='SQUERY_FILTER' and users=" + m_user);
				if (filter.Length > 0)
				{
					m_userFilter = filter[0]["link"].ToString().Trim();
				}
			}

			foreach (DataRow rows in reportSettings.Tables[0].Rows)
			{
				if (rows["class_code"].ToString().Trim().ToUpper() == "SQUERY_CLASS" || rows["class_code"].ToString().Trim().ToUpper() == "SQUERY_UNION_CLASS")
				{
					m_title = rows["name"].ToString().Trim();
					m_obj_code = rows["obj_code"].ToString().Trim();
					m_code = rows["code"].ToString().Trim();
					m_link = Convert.ToInt32(rows["link"].ToString().Trim());
				}
				// Both kinds of settings rows become common controls, flagged true for the new
				// layout.
				if (rows["obj_code"].ToString().Trim().ToUpper() == "SQUERY_NASTR" || rows["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_NASTR")
				{
					DataRow[] rowsSetting = reportSettings.Tables[1].Select(string.Format("link_up={0}", rows["link"]));
					m_commonControls.Add(new ReportCommonControl(rows, rowsSetting, true, m_dateBegin, m_dateEnd, m_dateCalc));
				}
				if (rows["obj_code"].ToString().Trim().ToUpper() == "SQUERY_OTBOR")
				{
					DataRow[] rowsSetting = reportSettings.Tables[1].Select(string.Format("link_up={0}", rows["link"]));
					DataRow[] rowDictParam = reportSettings.Tables["DictParam"].Select(string.Format("link='{0}'", rows["link"]));
					// Same as the old layout: the values table is "O" plus the link, and a
					// DictParam row with that link is required.
					m_otbors.Add(new ReportOtbor(rows, rowsSetting, true, reportSettings.Tables["O" + rows["link"]], rowDictParam[0], m_union));
				}
				if (rows["obj_code"].ToString().Trim().ToUpper() == "SQUERY_GROUP")
				{
					m_groups.Add(new ReportsGroup(rows));
				}
				if (rows["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_TREE")
				{
					DataRow[] rowsSetting = reportSettings.Tables[1].Select(string.Format("link_up={0}", rows["link"]));
					// A tree's selectable entries come from a table named "T" plus its link.
					m_trees.Add(new ReportTree(rows, rowsSetting, reportSettings.Tables["T" + rows["link"]]));
				}
			}
			Logger.Debug("Завершение построения настроек отчета нового типа");
		}

		/// <summary>
		/// Applies a saved variant. The owner's values are always set; when the current user is not
		/// the owner, the controls are then locked and the user's own filter values are laid on
		/// top.
		/// </summary>
		public void ApplyVariant(DataSet variantSettings, string user) //применение варианта
		{
			Logger.Debug("Применение варианта настроек и отборов отчета");
			if (!m_type) return;
			//находим хозяина варианта
			DataRow[] rowsVariant = variantSettings.Tables[0].Select("obj_code='SQUERY_USER_VARIANT'");
			// The owner is read from the first SQUERY_USER_VARIANT row, so the variant set must
			// contain one.
			string variantOwner = rowsVariant[0]["users"].ToString();
			// This runs first so that setUserValues can override the Enabled flags it sets.
			setOwnerValues(variantSettings, variantOwner);

			if (variantOwner != user)//если пользователь - не хозяин варианта
			{
				Logger.Debug("Пользователь - не хозяин варианта");
				setUserValues(variantSettings, user);
			}
			Logger.Debug("Завершение применения варианта настроек и отборов отчета");
		}

		/// <summary>
		/// Locks controls for a non-owner. Common controls with Save() true are disabled and the
		/// rest enabled. All groups and trees are disabled. Then each of the user's own saved
		/// filter rows is applied.
		/// </summary>
		private void setUserValues(DataSet variantSettings, string user) //заполнение полей для пользователя не хозяина варианта
		{
			Logger.Debug("Установка пользовательских значений настроек и отборов отчета для варианта");
			//Фиксируем контролы для пользователя не хозяина варианта
			foreach (ReportCommonControl control in m_commonControls)
			{
				if (control.Save())
				{
					control.Enabled = false;
				}
				else
				{
					control.Enabled = true;
				}
			}

			foreach (ReportsGroup control in m_groups)
			{
				control.Enabled = false;
			}

			foreach (ReportTree control in m_trees)
			{
				control.Enabled = false;
			}

			foreach (ReportOtbor control in m_otbors)
			{
				// A filter is locked when the owner chose values (SelectedLinks is not empty) and
				// Own is zero or less. Otherwise the user may change it.
				if (control.SelectedLinks != "" && control.Own <= 0)
				{
					control.Enabled = false;
				}
				else
				{
					control.Enabled = true;
				}
			}

			//заполняем данные для пользователя не хозяина варианта
			foreach (DataRow row in variantSettings.Tables[0].Rows)
			{
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_OTBOR" && row["users"].ToString().Trim() == user)
				{
					// BinarySearch needs the list ordered by the same link comparer used for the
					// search, so the list is sorted by link first and restored to display order
					// afterward. The row's link_state gives the target control's link.
					m_otbors.Sort(new ReportControlsLinkSorter());
					int index = m_otbors.BinarySearch(new ReportOtbor(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
					DataRow[] rowProperties = variantSettings.Tables[1].Select(string.Format("link_up={0}", row["link"]));
					// The user's values are skipped when there are no property rows or no "O"
					// table for the row.
					if (rowProperties.Length > 0 && variantSettings.Tables["O" + row["link"]] != null)
					{
						((ReportOtbor)m_otbors[index]).SetSqueryProperty(row, rowProperties, variantSettings.Tables["O" + row["link"]]);
					}
					m_otbors.Sort(new ReportControlsSorter());
				}
			}
			Logger.Debug("Завершение установки пользовательских значений настроек и отборов отчета для варианта");
		}

		/// <summary>
		/// Copies the owner's saved values for common controls, filters, the group and trees into
		/// the matching controls, and enables each one it sets. Rows belonging to other users are
		/// ignored.
		/// </summary>
		private void setOwnerValues(DataSet variantSettings, string user) //заполнение полей для хозяина варианта
		{
			Logger.Debug("Установка значений хозяина варианта");
			foreach (DataRow row in variantSettings.Tables[0].Rows)
			{
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_NASTR" && row["users"].ToString().Trim() == user)
				{
					m_commonControls.Sort(new ReportControlsLinkSorter());
					int index = m_commonControls.BinarySearch(new ReportCommonControl(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
					DataRow[] rowProperties = variantSettings.Tables[1].Select(string.Format("link_up={0}", row["link"]));
					((ReportCommonControl)m_commonControls[index]).SetSqueryProperty(rowProperties, true);
					((ReportCommonControl)m_commonControls[index]).Enabled = true;
					m_commonControls.Sort(new ReportControlsSorter());
				}
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_OTBOR" && row["users"].ToString().Trim() == user)
				{
					m_otbors.Sort(new ReportControlsLinkSorter());
					int index = m_otbors.BinarySearch(new ReportOtbor(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
					// Properties saved for this user are preferred. If there are none, all
					// properties under the row are used.
					DataRow[] rowProperties = variantSettings.Tables[1].Select(string.Format("link_up={0} and users={1}", row["link"], user));
					if (rowProperties.Length == 0)
					{
						rowProperties = variantSettings.Tables[1].Select(string.Format("link_up={0}", row["link"]));
					}

					((ReportOtbor)m_otbors[index]).SetSqueryProperty(row, rowProperties, variantSettings.Tables["O" + row["link"]]);
					((ReportOtbor)m_otbors[index]).Enabled = true;
					m_otbors.Sort(new ReportControlsSorter());
				}
				// Group values always go to the first group, so at least one group must have been
				// parsed.
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_USER_GROUP" && row["users"].ToString().Trim() == user)
				{
					DataRow[] rowsProperties = variantSettings.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_TREE_LINK'", row["link"]));
					((ReportsGroup)m_groups[0]).SetSqueryProperty(row, rowsProperties);
					((ReportsGroup)m_groups[0]).Enabled = true;
				}
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_TREE_LINK" && row["users"].ToString().Trim() == user)
				{
					// Only the first property row under the tree row is passed to the tree.
					DataRow[] rowsProperty = variantSettings.Tables[1].Select(string.Format("link_up={0}", row["link"]));
					m_trees.Sort(new ReportControlsLinkSorter());
					int index = m_trees.BinarySearch(new ReportTree(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
					((ReportTree)m_trees[index]).SetSqueryProperty(rowsProperty[0]);
					((ReportTree)m_trees[index]).Enabled = true;
					m_trees.Sort(new ReportControlsSorter());
				}
			}
			Logger.Debug("Завершение установки значений хозяина варианта");
		}
        
		/// <summary>
		/// Applies the current user's values saved outside any variant. Unlike ApplyVariant, it
		/// never changes Enabled flags.
		/// </summary>
		public void SetUserValue(DataSet reportSettings) //заполнение полей отчета для пользователя
		{
			Logger.Debug("Установка значений пользователя");
			if (!m_type) return;
			foreach (DataRow row in reportSettings.Tables[0].Rows)
			{				
				// Common controls are found by the row's own link, not link_state. Only the
				// properties saved for m_user are applied.
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_NASTR")
				{
					m_commonControls.Sort(new ReportControlsLinkSorter());
					int index = m_commonControls.BinarySearch(new ReportCommonControl(Convert.ToInt32(row["link"])), new ReportControlsLinkSorter());
					DataRow[] rowsProperties = reportSettings.Tables[1].Select(string.Format("link_up={0} and users={1}", row["link"], m_user));
					((ReportCommonControl)m_commonControls[index]).SetSqueryProperty(rowsProperties, true);
					m_commonControls.Sort(new ReportControlsSorter());
				}
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_OTBOR" && row["users"].ToString().Trim() == m_user)
				{
					// A user filter row is applied when no user filter is chosen, or when its
					// link_self matches the chosen filter.
					if ((m_userFilter != "" && m_userFilter == row["link_self"].ToString().Trim()) || m_userFilter == "")
					{
						m_otbors.Sort(new ReportControlsLinkSorter());
						int index = m_otbors.BinarySearch(new ReportOtbor(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
						DataRow[] rowProperties = reportSettings.Tables[1].Select(string.Format("link_up={0}", row["link"]));
						((ReportOtbor)m_otbors[index]).SetSqueryProperty(row, rowProperties, reportSettings.Tables["O" + row["link"]]);
						m_otbors.Sort(new ReportControlsSorter());
					}
				}
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_USER_GROUP" && row["users"].ToString().Trim() == m_user)
				{
					DataRow[] rowsProperties = reportSettings.Tables[1].Select(string.Format("link_up={0} and prop_code='SQUERY_TREE_LINK'", row["link"]));
					((ReportsGroup)m_groups[0]).SetSqueryProperty(row, rowsProperties);
				}
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_USER_TREE_LINK" && row["users"].ToString().Trim() == m_user)
				{
					m_trees.Sort(new ReportControlsLinkSorter());
					int index = m_trees.BinarySearch(new ReportTree(Convert.ToInt32(row["link_state"])), new ReportControlsLinkSorter());
					((ReportTree)m_trees[index]).SetSqueryProperty(row);
					m_trees.Sort(new ReportControlsSorter());
				}
				// Trees saved outside a variant are found by link_self and take their selection
				// from link_state, with no save link.
				if (row["obj_code"].ToString().Trim().ToUpper() == "SQUERY_LINK_USER_TREE" && row["users"].ToString().Trim() == m_user)
				{
					m_trees.Sort(new ReportControlsLinkSorter());
					int index = m_trees.BinarySearch(new ReportTree(Convert.ToInt32(row["link_self"])), new ReportControlsLinkSorter());
					((ReportTree)m_trees[index]).SetSqueryPropertyNoVariant(row);
					m_trees.Sort(new ReportControlsSorter());
				}
			}
			Logger.Debug("Завершение установки значений пользователя");
		}

		/// <summary>
		/// Returns a copy as an array typed to the control class. An empty list gives a zero-length
		/// Array[] instead.
		/// </summary>
		public Array CommonControls()
		{
			if (m_commonControls.Count > 0)
			{
				return (Array)m_commonControls.ToArray(Type.GetType("Allabex.Reports.ReportCommonControl"));
			}
			return new Array[]{};
		}

		public Array Groups()
		{
			if (m_groups.Count > 0)
			{
				return (Array)m_groups.ToArray(Type.GetType("Allabex.Reports.ReportsGroup"));
			}
			return new Array[]{};
		}

		public Array Otbors()
		{
			if (m_otbors.Count > 0)
			{
				return (Array)m_otbors.ToArray(Type.GetType("Allabex.Reports.ReportOtbor"));
			}
			return new Array[]{};
		}

		public Array Trees()
		{
			if (m_trees.Count > 0)
			{
				return (Array)m_trees.ToArray(Type.GetType("Allabex.Reports.ReportTree"));
			}
			return new Array[]{};
		}

		public Array Variants()
		{
			if (m_variants.Count > 0)
			{
				return (Array)m_variants.ToArray(Type.GetType("Allabex.Reports.ReportVariant"));
			}
			return new Array[]{};
		}
		
         public string Title()
		{
			return m_title;
		}

		public int Link()
		{
			return m_link;
		}

		public bool ReportType()
		{
			return m_type;
		}

        public bool UseVariant()
        {
        	return m_useVariant;
        }

		public string getActiveVariant()
		{
			return m_activeVariant;
		}

		public string getUserFilter()
		{
			return m_userFilter;
		}

		/// <summary>
		/// Code returns the object code, while SqueryCode below returns the row's code column.
		/// </summary>
		public string Code()
		{
			return m_obj_code;
		}

		public string SqueryCode()
		{
			return m_code;
		}

		public void setActiveVariant(string val)
		{
			m_activeVariant = val;
		}

		public string UserID()
		{
			return m_user;
		}

		/// <summary>
		/// Dispatches on x's runtime type alone, so both arguments are assumed to share it. Orders
		/// are compared by subtraction: Orders 3 and 7 give -4, so 3 comes first. Any other type
		/// compares equal.
		/// </summary>
		public class ReportControlsSorter : IComparer
		{
			int IComparer.Compare(Object x, Object y)
			{
				if (x.GetType() == Type.GetType("Allabex.Reports.ReportCommonControl"))
				{ return String.Compare(((ReportCommonControl)x).Code(), ((ReportCommonControl)y).Code()); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportOtbor"))
				{ return ((ReportOtbor)x).Orders() - ((ReportOtbor)y).Orders(); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportTree"))
				{ return ((ReportTree)x).Orders() - ((ReportTree)y).Orders(); }
				return 0;
			}
		}

		public class ReportControlsSorterOrders : IComparer
		{
			int IComparer.Compare(Object x, Object y)
			{
				if (x.GetType() == Type.GetType("Allabex.Reports.ReportCommonControl"))
				{ return ((ReportCommonControl)x).Orders() - ((ReportCommonControl)y).Orders(); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportOtbor"))
				{ return ((ReportOtbor)x).Orders() - ((ReportOtbor)y).Orders(); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportTree"))
				{ return ((ReportTree)x).Orders() - ((ReportTree)y).Orders(); }
				return 0;
			}
		}

		/// <summary>
		/// Orders by integer link. The lookups use this comparer together with key objects built
		/// from the controls' int-only constructors.
		/// </summary>
		public class ReportControlsLinkSorter : IComparer
		{
			int IComparer.Compare(Object x, Object y)
			{
				if (x.GetType() == Type.GetType("Allabex.Reports.ReportCommonControl"))
				{ return ((ReportCommonControl)x).Link() - ((ReportCommonControl)y).Link(); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportOtbor"))
				{ return ((ReportOtbor)x).Link() - ((ReportOtbor)y).Link(); }
				else if (x.GetType() == Type.GetType("Allabex.Reports.ReportTree"))
				{ return ((ReportTree)x).Link() - ((ReportTree)y).Link(); }
				return 0;
			}
		}
	}
}
