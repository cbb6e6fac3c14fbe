/*
 * Builds and holds the controls of an edit form from a table of field rows. GetControls first
 * expands each packet row into one row per sub-control, creates a control per row and sorts the
 * results: tabs and grid tabs go only into their own lists, while grids and grid columns go into
 * the main list and also into helper lists. After all rows are read, each grid receives the
 * columns whose Alias equals its own. Lookups by object code, client id or grid alias then scan
 * these lists in order.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
	/// <summary>
	/// Коллекция элементов управления.
	/// </summary>
	[Serializable]
	public class FormControls : IEnumerable, IEnumerator
	{
		/// <summary>
		/// Контроллы
		/// </summary>
		private ArrayList m_controls;
		

		/// <summary>
		/// Высота формы
		/// </summary>
		public string FormHeight { get; set; }

		/// <summary>
		/// Ширина формы
		/// </summary>
		public string FormWidth { get; set; }

		/// <summary>
		/// Список связок
		/// </summary>
		private ArrayList m_documentGridsList;

		/// <summary>
		/// Получение списка связок
		/// </summary>
		public ArrayList GridsList
		{
			get { return m_documentGridsList; }
		}

		/// <summary>
		/// Список закладок
		/// </summary>
		private ArrayList m_documentTabsList;

		/// <summary>
		/// Получение списка закладок
		/// </summary>
		public ArrayList TabsList
		{
			get { return m_documentTabsList; }
		}

		/// <summary>
		/// Список закладок связок
		/// </summary>
		private ArrayList m_documentGridTabsList;

		/// <summary>
		/// Получение списка закладок связок
		/// </summary>
		public ArrayList GridTabsList
		{
			get { return m_documentGridTabsList; }
		}

		/// <summary>
		/// Формирование набора элементов управления
		/// </summary>
		public static FormControls GetControls( DataTable editFields, Document document)
		{
			// A null table and an empty table both throw before any work is done.
			if (editFields == null)
				throw new Exception ("Таблица с элементами управления пуста.");
			if (editFields.Rows.Count == 0)
				throw new Exception ("Таблица с элементами управления пуста.");

			editFields = CorectByPactketedControls (editFields);

			FormControls res = new FormControls ();
            res.m_controls = new ArrayList(editFields.Rows.Count * 2);
			res.m_documentGridsList = new ArrayList (2);
			res.m_documentTabsList = new ArrayList (2);
			res.m_documentGridTabsList = new ArrayList (2);

			ArrayList fieldsList = new ArrayList ();

			foreach (DataRow dr in editFields.Rows)
			{
				object control = null;
				try
				{
					control = ControlBuilder.CreateControl (dr);
				}
				catch(Exception xc)
				{
					// A creation error is logged with the row's first column, or "unknown", and
					// rethrown as a new exception that keeps only the message.
					object oName = dr == null || dr.Table.Columns.Count == 0 ? "unknown" : dr[0];
					string res1 = string.Format("Ошибка создания контрола [{0}] :: {1}", oName, xc.Message);
					Logger.Error(res1);
					throw new Exception(res1);
				}
				// Rows that yield no control are skipped without a log entry.
				if (control == null)
					continue;
				if (control is WTab)
					res.m_documentTabsList.Add (control);
				else if (control is WTabGrid)
					res.m_documentGridTabsList.Add (control);
				else
				{
					if (control is WGrid)
						res.m_documentGridsList.Add ((WGrid) control);
					if (control is WGridColumn)
						fieldsList.Add (control);
					res.m_controls.Add (control);
				}
			}

			// Matching runs after the whole loop, so a column row may come before or after its
			// grid row.
			foreach (WGrid grid in res.m_documentGridsList)
			{
				ArrayList myconList = new ArrayList ();
				//в grid.alias лежит obj_code колонки(а не whistory)
				foreach (ControlTemplate ctrl in fieldsList)
					if (Utils.IsStringsEqual (grid.Alias, ctrl.Alias))
						myconList.Add (ctrl);
				grid.GridColumns = myconList;
			}

			return res;
		}

        /// <summary>
        /// Returns a copy of the table where each packetcontrols row is replaced by one row per
        /// sub-control; the packet row itself is not kept, and one without sub-controls disappears.
        /// </summary>
        private static DataTable CorectByPactketedControls(DataTable editFields)
        {
            DataTable res = editFields.Clone();
            foreach (DataRow editField in editFields.Rows)
            {
                if (!Utils.IsStringsEqual(Utils.CellValueToLower(editField, "ASPTYPE"), "packetcontrols"))
                {
                    res.Rows.Add(editField.ItemArray);
                    continue;
                }
                string value = Utils.CellValue(editField, "ATTRIBUTES");
                AttrComplex attrs = ControlAttributes.GetControlComplexAttributes(value);
                if (attrs.Ctrls == null)
                    continue;
                int ctrId = 0;

                // Sub-controls that are null or lack controlname are skipped and do not advance
                // ctrId.
                foreach (AttrProperties apls in attrs.Ctrls)
                {
                    if (apls == null)
                        continue;
                    if (!apls.Contains("controlname"))
                        continue;
                    // Every property of the sub-control becomes a prop element, so the new row
                    // carries its own ATTRIBUTES XML.
                    string xml = "<?xml version=\"1.0\" encoding=\"windows-1251\" ?><Attr><Ctrl>";
                    foreach (AttrProperty apl in apls.Props)
                        xml += string.Format("<prop name=\"{0}\">{1}</prop>", apl.name, apl.Value);
                    xml += "</Ctrl></Attr>";
                    res.Rows.Add(editField.ItemArray);
                    DataRow newField = res.Rows[res.Rows.Count - 1];
                    newField["ASPTYPE"] = apls["controlname"];
                    newField["ATTRIBUTES"] = xml;
                    // Codes are numbered from 0 per packet row: a packet PAY with three valid
                    // sub-controls gives PAY_0, PAY_1 and PAY_2.
                    newField["OBJ_CODE"] = string.Format("{0}_{1}", editField["OBJ_CODE"], ctrId++);
                    newField["TITLE"] = apls["text"];
                    newField["PARENT_OBJECT"] = editField["PARENT_OBJECT"];
                }
            }
            return res;
        }

		#region	IEnumerable Members

		/// <summary>
		/// foreach over this object uses the list's own enumerator, which yields only main-list
		/// controls, never tabs or grid tabs.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_controls.GetEnumerator ();
		}

		#endregion

		#region IEnumerator Members
		/// <summary>
		/// Next
		/// </summary>
		public bool MoveNext()
		{
			return m_controls.GetEnumerator().MoveNext();
		}
		/// <summary>
		/// Устанавливает указатель
		/// </summary>
		public void Reset()
		{
			m_controls.GetEnumerator().Reset();
		}

		public object Current
		{
			get { return m_controls.GetEnumerator().Current; }
		}

		#endregion

		/// <summary>
		/// Получение элемента по индентификатору.
		/// </summary>
		public object this[string key]
		{
			get
			{
				foreach (object c in m_controls)
				{
					// Every item is cast to ControlTemplate; the first whose ObjCode equals key is
					// returned, otherwise null.
					if (Utils.IsStringsEqual (((ControlTemplate)c).ObjCode, key))
                        return c;
				}
				return null;
			}
		}

		/// <summary>
		/// Получения элемента по индексу.
		/// </summary>
		public object this[int idx]
		{
			get
			{
				if (m_controls == null)
					return null;
				// An index at or past the count gives null rather than an exception.
				if (m_controls.Count <= idx)
					return null;
				return m_controls[idx];
			}
		}

		/// <summary>
		/// Возвращает контрол по его id на форме
		/// </summary>
		public object ControlByClientID (string clientID)
		{
			foreach (object c in m_controls)
			{
				if (Utils.IsStringsEqual (((ControlTemplate)c).ControlNameFieldData, clientID))
					return c;
			}
			return null;
		}

		/// <summary>
		/// Возвращает связку по номеру вкладки
		/// </summary>
		public WGrid GridByAlias (string alias)
		{
			// A non-numeric alias is compared with each grid's ObjCode, a numeric one with its
			// Alias; for example "12" checks Alias and "DOCS" checks ObjCode.
			bool hasWhistory = !Utils.IsNumber(alias);
			
			foreach (WGrid grid in this.GridsList)
			{
				string sgAlias = hasWhistory ? grid.ObjCode : grid.Alias;
				if ( Utils.IsStringsEqual (sgAlias, alias) )
					return grid;
			}
			return null;
		}
	}
}
