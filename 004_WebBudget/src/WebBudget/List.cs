/*
 * Loads a list's rows into a DataTable, derives column titles, screen types and masks from the
 * form schema, and turns stored filter and sort strings into a DataView row filter and sort that
 * feed an Ext grid model. A subclass constructor calls PrepareListColumns, then DefineListData,
 * then GetGridModel, because the later steps read the column dictionaries filled first. Filters
 * use the text form col#value;col#value and sorts col:dir|col:dir. The built list is cached in
 * process under list plus the CacheID, and Get rebuilds it by ModeList on a miss.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;

namespace WebBudget
{
	public partial class List
	{
		public ListParameters ListParams { get; set; }
		public FormSchema Schema { get; set; }
		public TableSchema DataSchema { get; set; }
		public DataSet SourceDS { get; set; }
		public DataTable SourceDT { get; set; }
		/// <summary>
		/// Created lazily by FilteredSource over SourceDT; its RowFilter and Sort follow
		/// ListParams.SqlFilterValue and SqlOrderValue.
		/// </summary>
		public DataView FilteredAndSortSource { get; set; }
		public string GridFilterID { get; set; }
		public string GridSettID { get; set; }
		public string GridSettings { get; set; }
		public ExtJSPattern.ExtGridModel GridModel { get; set; }
		private StringDictionary ColumnAspType { get; set; }
		private StringDictionary ColumnInputMask { get; set; }
		private StringDictionary FilterColumns { get; set; }
		/// <summary>
		/// Maps a column name to a Hashtable of image entries parsed from an image column's
		/// dictionary code.
		/// </summary>
		private OrderedDictionary ColumnDictionary { get; set; }
		public StringDictionary ColumnNames { get; set; }
		/// <summary>
		/// Maps each num-like column to the name of its added long helper column, for example
		/// num_doc to ColumnForSort_num_doc.
		/// </summary>
		public StringDictionary ColumnsNameForOrder { get; set; }
		/// <summary>
		/// Lowercase column names in the order their controls first appear in the schema.
		/// </summary>
		public ArrayList ColumnNamesInDefaultOrder { get; set; }

		public List()
		{
		}

		public List(ListParameters listParameters)
		{
			ListParams = listParameters;
		}

		public virtual DataView DefineListData()
		{
			DataSet data = LoadList(ListParams);
			SourceDS = data;
			// Only the first table of the loaded set is used as the list source.
			SourceDT = data.Tables[0];
			GridSettID = Utils.GridID(SourceDT);
			this.GridSettings = ExtJSPattern.ExtGridModel.GetColumnsSettings(GridSettID);
			// In DL mode the filter key is built with an empty string instead of the CacheID;
			// other modes key the filter by CacheID.
			GridFilterID = Utils.GridID(SourceDT, ListParams.ModeList == ListParameters.MODELIST.DL ? string.Empty : ListParams.CacheID);
			// While fast find is on, the typed search text stays in StrFilterValue; otherwise the
			// saved column filter for this key replaces it.
			ListParams.StrFilterValue = ListParams.FastFindON ? ListParams.StrFilterValue : ExtJSPattern.ExtGridModel.GetFilterSettings(GridFilterID);
			// Report filter values are converted to the column filter format, so a:1/b:2 becomes
			// a#1;b#2 before being appended.
			ListParams.StrFilterValue += Utils.IsStringEmpty(ListParams.StrFilterRepValue) ? string.Empty : ListParams.StrFilterRepValue.Replace(":", "#").Replace("/", ";");
			ListParams.StrOrderValue = ExtJSPattern.ExtGridModel.GetSortSettings(GridSettID);
			// Columns are dropped before the helper sort columns are added, so those untitled
			// helpers survive. PrepareRawDocListForOrder must run before Sort because Sort reads
			// ColumnsNameForOrder.
			RemoveRawUnusedColumns();
			DoFilter();
			PrepareRawDocListForOrder();
			Sort();
			return FilteredSource;
		}

		/// <summary>
		/// Drops source columns that have no schema title, except the fixed names and the
		/// close-code columns listed below. It does nothing when RemoveUnusedColumns is false.
		/// ColumnNames must already be filled by PrepareListColumns, since GetColumnTitle reads it.
		/// </summary>
		public void RemoveRawUnusedColumns()
		{
			if (!ListParams.RemoveUnusedColumns)
			{
				return;
			}
			// Names are collected first and removed after the loop, because removing from Columns
			// while enumerating it throws.
			ArrayList unusedColumns = new ArrayList();
			foreach (DataColumn column in SourceDT.Columns)
			{
				if (string.Compare(column.ColumnName, CloseCode, true) != 0
					&& string.Compare(column.ColumnName, "close_code_unique", true) != 0
					&& string.Compare(column.ColumnName, "link", true) != 0
					&& string.Compare(column.ColumnName, "vipdate", true) != 0
					&& string.Compare(column.ColumnName, "obj_code", true) != 0
					&& string.Compare(column.ColumnName, CloseCodeUnique, true) != 0
					&& GetColumnTitle(column.ColumnName).Length == 0)
				{
					unusedColumns.Add(column.ColumnName);
				}
			}
			foreach (string columnName in unusedColumns)
			{
				SourceDT.Columns.Remove(columnName);
			}
		}

		/// <summary>
		/// Fills the column dictionaries from the schema controls, keyed by lowercase column name;
		/// StringDictionary keys are case-insensitive anyway. When Schema.Controls is null nothing
		/// is filled, so on a first call the dictionaries stay null for the getters below.
		/// </summary>
		public void PrepareListColumns()
		{
			if (Schema.Controls == null)
			{
				return;
			}
			ColumnNames = ColumnNames ?? new StringDictionary();
			ColumnAspType = ColumnAspType ?? new StringDictionary();
			ColumnInputMask = ColumnInputMask ?? new StringDictionary();
			ColumnDictionary = ColumnDictionary ?? new OrderedDictionary();
			ColumnNamesInDefaultOrder = ColumnNamesInDefaultOrder ?? new ArrayList();
			foreach (ControlSchema2 control in Schema.Controls.Values)
			{
				string columnName = control.ColumnName.ToLower();
				string title = control.Title;
				string aspType = control.AspType;
				string dictionaryCode = control.DictionaryCode;
				string inputMask = control.InputMask;
				// A control with no column name or no title aborts the whole preparation with an
				// exception naming its object code.
				if (columnName.Length == 0)
				{
					throw new Exception(string.Format("Отсутствует FIELD_DATA для объекта {0}", control.ObjectCode));
				}
				if (title.Length == 0)
				{
					throw new Exception(string.Format("Отсутствует TITLE для объекта {0}", control.ObjectCode));
				}
				// When two controls share a column, only the first control's title, type and mask
				// are kept.
				if (ColumnNames.ContainsKey(columnName))
				{
					continue;
				}
				ColumnNamesInDefaultOrder.Add(columnName);
				ColumnNames.Add(columnName, title);
				ColumnAspType.Add(columnName, aspType);
				if (!Utils.IsStringEmpty(inputMask))
				{
					// Both x and X become A in the mask, so xx-99 is stored as AA-99.
					ColumnInputMask.Add(columnName, inputMask.Replace("x", "A").Replace("X", "A"));
				}
				if (!Utils.IsStringEmpty(dictionaryCode) && Utils.IsStringsEqual(aspType, "image"))
				{
					dictionaryCode = dictionaryCode.ToLower();
					Hashtable images = new Hashtable();
					dictionaryCode = dictionaryCode.Replace("\\", "");
					dictionaryCode = dictionaryCode.Replace("\"", "");
					foreach (string entry in dictionaryCode.Split('@'))
					{
						if (Utils.IsStringEmpty(entry))
						{
							continue;
						}
						string[] parts = entry.Split('#');
						if (parts.Length == 2)
						{
							images.Add(parts[1], parts[0]);
						}
					}
					ColumnDictionary.Add(columnName, images);
				}
			}
		}

		/// <summary>
		/// Builds the grid model from the current filtered view and decorates each column from the
		/// dictionaries filled by PrepareListColumns. The type rules run in sequence, so a later
		/// matching rule overrides the renderer and alignment set by an earlier one.
		/// </summary>
		public ExtJSPattern.ExtGridModel GetGridModel()
		{
			GridModel = new ExtJSPattern.ExtGridModel(FilteredSource);
			foreach (ExtJSPattern.ExtColumn column in GridModel.ExtColumnModel)
			{
				string dataIndex = column.dataIndex;
				string aspType = GetColumnAspType(dataIndex).ToLower();
				column.aspType = aspType;
				column.header = GetColumnTitle(dataIndex);
				column.inputMask = GetInputMask(dataIndex);
				column.editable = Utils.IsStringsEqual(dataIndex, "checked");
				column.menuDisabled = false;
				if (Utils.IsStringsEqual(aspType, "checkbox") || Utils.IsStringsEqual(aspType, "gc_checkbox") || Utils.IsStringsEqual(dataIndex, "checked"))
				{
					column.crenderer = "extColumn_checkboximage";
					column.imgData = "images/unchecked.gif,images/checked.gif,images/middle.gif";
					column.align = "center";
					column.hideable = false;
				}
				// DateTime data whose screen type is not datetime is shown with the date-only
				// d.m.Y format.
				if (GetColumnDataType(dataIndex) == typeof(DateTime) && aspType != "datetime")
				{
					column.crenderer = "extColumn_datetime";
					column.format = "d.m.Y";
					column.align = "right";
				}
				if (aspType == "gc_moneybox")
				{
					column.crenderer = "extColumn_moneybox";
					column.align = "right";
				}
				// Columns with no schema title, such as link or the ColumnForSort_ helpers, stay
				// in the data but are hidden and cannot be unhidden by the user.
				if (!ColumnNames.ContainsKey(dataIndex))
				{
					column.hidden = true;
					column.hideable = false;
				}
			}
			// The proxy URL carries CacheID, the same key that Save and Get use for this list.
			GridModel.ProxyURL = "Handlers/HandlersGrid.ashx?ac=getdata&rn=" + ListParams.CacheID;
			// Saved column settings win; defaults from the schema's tab order are generated only
			// when none were loaded.
			this.GridSettings = Utils.IsStringEmpty(this.GridSettings) ? WGrid.GetGridSetting(GridModel.AdjustTabOrderBySchema(Schema), null) : this.GridSettings;
			GridModel.SetColumnsSettings(this.GridSettings, WebBudget.GridSettings.MODE.XML, DataSchema);
			GridModel.SettsID = GridSettID;
			GridModel.StrFilterValue = ListParams.StrFilterValue;
			GridModel.ListParamsCacheID = ListParams.CacheID;
			return GridModel;
		}

		/// <summary>
		/// Stores a new filter, rebuilds SqlFilterValue and persists it; a null or empty set clears
		/// the filter. In fast find mode an empty string is saved as the filter settings instead of
		/// the search text.
		/// </summary>
		public void SetFilter(string sets, bool isFF)
		{
			ListParams.StrFilterValue = Utils.IsStringEmpty(sets) ? string.Empty : sets;
			ListParams.FastFindON = isFF;
			DoFilter();
			ExtJSPattern.ExtGridModel.SaveFilterSettings(GridFilterID, isFF ? string.Empty : sets);
			ListParams.Save();
		}

		/// <summary>
		/// Stores the sort string, rebuilds SqlOrderValue through Sort, then persists the sort
		/// settings and ListParams.
		/// </summary>
		public void SetSort(string sets)
		{
			ListParams.StrOrderValue = sets;
			Sort();
			ExtJSPattern.ExtGridModel.SaveSortSettings(GridSettID, sets);
			ListParams.Save();
		}

		/// <summary>
		/// Returns the shared view with ListParams' filter and sort applied, reapplying them only
		/// when they differ from what the view already holds.
		/// </summary>
		public DataView FilteredSource
		{
			get
			{
				FilteredAndSortSource = FilteredAndSortSource ?? new DataView(SourceDT);
				if (Utils.IsStringsEqual(FilteredAndSortSource.RowFilter, ListParams.SqlFilterValue) && Utils.IsStringsEqual(FilteredAndSortSource.Sort, ListParams.SqlOrderValue))
				{
					return FilteredAndSortSource;
				}
				try
				{
					// A bad expression is logged and cleared in ListParams rather than thrown. The
					// view keeps its old filter until the next access sees the difference and
					// applies the empty one.
					FilteredAndSortSource.RowFilter = ListParams.SqlFilterValue;
				}
				catch (Exception)
				{
					Logger.Error(string.Format("Фильтр сброшен!!! Неверная строка фильтрации [{0}]", ListParams.SqlFilterValue));
					ListParams.SqlFilterValue = "";
				}
				try
				{
					// Sort errors are handled the same way as filter errors.
					FilteredAndSortSource.Sort = ListParams.SqlOrderValue;
				}
				catch (Exception)
				{
					Logger.Error(string.Format("Сортировка сброшена!!! Неверная строка настроек [{0}]", ListParams.SqlOrderValue));
					ListParams.SqlOrderValue = "";
				}
				return FilteredAndSortSource;
			}
		}

		/// <summary>
		/// Parses StrFilterValue into column-to-value pairs, so name#abc;sum# gives only name to
		/// abc. Items without exactly one # or with an empty value are skipped, and a column
		/// repeated in the string makes StringDictionary.Add throw.
		/// </summary>
		public StringDictionary GetFilterColumns()
		{
			FilterColumns = FilterColumns ?? new StringDictionary();
			FilterColumns.Clear();
			string filterValue = ListParams.StrFilterValue;
			if (Utils.IsStringEmpty(filterValue))
			{
				return FilterColumns;
			}
			foreach (string item in filterValue.Split(';'))
			{
				string[] parts = item.Split('#');
				if (parts.Length == 2 && !Utils.IsStringEmpty(parts[1]))
				{
					FilterColumns.Add(parts[0], parts[1]);
				}
			}
			return FilterColumns;
		}

		/// <summary>
		/// Builds SqlFilterValue with one condition per filtered column, joined by AND; fast find
		/// mode uses DoFastFindFilter instead. Only string, DateTime and decimal columns produce
		/// conditions, so filters on other types, or on absent columns whose type is null, are
		/// ignored.
		/// </summary>
		public void DoFilter()
		{
			if (ListParams.FastFindON)
			{
				DoFastFindFilter();
				return;
			}
			StringBuilder filter = new StringBuilder();
			StringDictionary filterColumns = GetFilterColumns();
			foreach (DictionaryEntry entry in filterColumns)
			{
				Type dataType = GetColumnDataType(entry.Key.ToString());
				if (dataType == typeof(string))
				{
					// _empty_ matches missing values: null or empty text for strings, null for
					// dates, and null or zero for decimals.
					if (entry.Value.ToString() == "_empty_")
					{
						filter.AppendFormat("({0} is null OR {0} = '') AND ", entry.Key);
					}
					else
					{
						string value = entry.Value.ToString();
						// A value with no % at either end becomes a contains match, so abc turns
						// into like '%abc%'; a value starting or ending with % is used as typed.
						if (value.TrimEnd('%') == value && value.TrimStart('%') == value)
						{
							value = "%" + value + "%";
						}
						filter.AppendFormat("{0} like '{1}' AND ", entry.Key, EscapeFilterValue(value));
					}
				}
				if (dataType == typeof(DateTime))
				{
					if (entry.Value.ToString() == "_empty_")
					{
						filter.AppendFormat("({0} is null) AND ", entry.Key);
					}
					else
					{
						filter.AppendFormat("{0} = '{1}' AND ", entry.Key, EscapeFilterValue(entry.Value.ToString()));
					}
				}
				if (dataType == typeof(decimal))
				{
					if (entry.Value.ToString() == "_empty_")
					{
						filter.AppendFormat("({0} is null OR {0} = '0') AND ", entry.Key);
					}
					else
					{
						filter.AppendFormat("{0} = '{1}' AND ", entry.Key, EscapeFilterValue(entry.Value.ToString()));
					}
				}
			}
			// Drops the final five-character AND separator left by the loop.
			ListParams.SqlFilterValue = filter.Length == 0 ? "" : filter.ToString().Substring(0, filter.Length - 5);
			// ClientFilter is appended as it stands, with no connector added.
			ListParams.SqlFilterValue += Utils.IsStringEmpty(ListParams.ClientFilter) ? "" : ListParams.ClientFilter;
		}

		/// <summary>
		/// Doubles single quotes for a quoted filter literal, so it's becomes it''s; null is
		/// returned unchanged.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Экранирует значение для строки в одинарных кавычках
		/// </summary>
		protected static string JsQuote(object value)
		{
			// Backslashes are doubled before quotes are escaped, so a\b'c becomes a\\b\'c without
			// the new escapes being doubled again; null becomes an empty string.
			return Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Builds a search filter from space-separated words: within one column every word must
		/// match, and the columns are joined with OR. A row therefore matches when any single
		/// column matches all the words. Only columns that have a schema control are searched,
		/// row_id is skipped, and empty search text yields an empty filter.
		/// </summary>
		public void DoFastFindFilter()
		{
			string findValue = ListParams.StrFilterValue;
			string[] words = findValue.Split(' ');
			StringBuilder filter = new StringBuilder("");
			if (!Utils.IsStringEmpty(ListParams.StrFilterValue))
			{
				foreach (DataColumn column in SourceDT.Columns)
				{
					if (Utils.IsStringsEqual(column.ColumnName, "row_id"))
					{
						continue;
					}
					if (!Schema.Controls.Values.Cast<ControlSchema2>().Any(cs => cs.ColumnName.ToLower() == column.ColumnName.ToLower()))
					{
						continue;
					}
					string condition = string.Empty;
					foreach (string word in words)
					{
						if (Utils.IsStringEmpty(word))
						{
							continue;
						}
						// The numeric test is made on the whole search text, not on the word, so
						// numeric columns are searched only when Utils.IsNumber accepts the entire
						// input.
						if (Utils.IsNumber(findValue))
						{
							if (column.DataType == typeof(short) || column.DataType == typeof(int) || column.DataType == typeof(long) || column.DataType == typeof(byte))
							{
								// Integer columns compare with the part before any comma or dot,
								// so 12,5 searches for 12.
								string integerPart = word.Split(',')[0].Split('.')[0];
								if (!Utils.IsStringEmpty(integerPart))
								{
									condition += string.Format("([{0}] = {1}) AND ", column.ColumnName, integerPart);
								}
							}
						}
						if (Utils.IsNumber(findValue))
						{
							if (column.DataType == typeof(decimal) || column.DataType == typeof(double))
							{
								// Decimal and double columns take the word with its comma turned
								// into a dot, so 12,5 becomes 12.5.
								condition += string.Format("([{0}] = {1}) AND ", column.ColumnName, word.Replace(",", "."));
							}
						}
						if (column.DataType == typeof(string))
						{
							condition += string.Format("([{0}] like '%{1}%') AND ", column.ColumnName, EscapeFilterValue(word));
						}
						// A word that cannot be converted to a date adds no condition for a date
						// column.
						if (column.DataType == typeof(DateTime))
						{
							try
							{
								condition += string.Format("([{0}] = '{1}') AND ", column.ColumnName, Convert.ToDateTime(word));
							}
							catch (Exception)
							{
							}
						}
					}
					// A column with no usable word becomes FALSE, which keeps the OR chain valid;
					// otherwise the trailing AND is trimmed. For the word ab on a string column
					// name, this gives (([name] like '%ab%')) OR.
					condition = Utils.IsStringEmpty(condition) ? "FALSE" : condition.Substring(0, condition.Length - 5);
					filter.AppendFormat("({0}) OR ", condition);
				}
			}
			// Trims the final four-character OR separator.
			ListParams.SqlFilterValue = Utils.IsStringEmpty(filter) ? "" : filter.ToString().Substring(0, filter.Length - 4);
		}

		/// <summary>
		/// For each column whose lowercase name starts with num or contains _num, adds a long
		/// column ColumnForSort_ plus the name, holding the value's leading number. This lets Sort
		/// put 9 before 10, where text order would not. Any exception is logged at info level and
		/// swallowed, which can leave some helper columns added but unfilled.
		/// </summary>
		public void PrepareRawDocListForOrder()
		{
			try
			{
				ColumnsNameForOrder = ColumnsNameForOrder ?? new StringDictionary();
				ColumnsNameForOrder.Clear();
				foreach (DataColumn column in SourceDT.Columns)
				{
					string columnName = column.ColumnName.ToLower();
					if (columnName.IndexOf("num") == 0 || columnName.IndexOf("_num") != -1)
					{
						ColumnsNameForOrder.Add(columnName, "ColumnForSort_" + columnName);
					}
				}
				if (ColumnsNameForOrder.Count == 0)
				{
					return;
				}
				foreach (string sortColumnName in ColumnsNameForOrder.Values)
				{
					SourceDT.Columns.Add(sortColumnName, typeof(long));
				}
				foreach (DataRow row in SourceDT.Rows)
				{
					foreach (string columnName in ColumnsNameForOrder.Keys)
					{
						string sortColumnName = ColumnsNameForOrder[columnName];
						if (SourceDT.Columns.Contains(sortColumnName))
						{
							row[sortColumnName] = IntValue(row[columnName]);
						}
					}
				}
			}
			catch (Exception)
			{
				Logger.Info("Ошибка при приготовлении источника данных к сортировке (поиск,добавление и заполнение колонок с именем num* и *_num*)");
			}
		}

		/// <summary>
		/// Returns the leading digit run of the trimmed text: 12b gives 12, a12 gives 0 because the
		/// digits do not start the string, and null or DBNull (empty text) give 0. A run too long
		/// for a long throws OverflowException, which PrepareRawDocListForOrder catches.
		/// </summary>
		private long IntValue(object oValue)
		{
			if (oValue == null)
			{
				return 0L;
			}
			string value = oValue.ToString().Trim();
			Regex digits = new Regex("\\d{1,}");
			Match match = digits.Match(value);
			if (match.Success && !Utils.IsStringEmpty(match.Value) && value.IndexOf(match.Value) == 0)
			{
				return Convert.ToInt64(match.Value);
			}
			return 0L;
		}

		/// <summary>
		/// Turns StrOrderValue into SqlOrderValue, so num_doc:4|name:3 gives ColumnForSort_num_doc
		/// desc,num_doc desc,name. Direction 3 adds no suffix and 4 adds desc; 5, any other code
		/// and items without a colon are skipped. Num-like columns sort by their helper first, so
		/// ColumnsNameForOrder must be set beforehand.
		/// </summary>
		public void Sort()
		{
			if (ListParams.StrOrderValue == null)
			{
				return;
			}
			string order = string.Empty;
			foreach (string item in ListParams.StrOrderValue.Split('|'))
			{
				if (Utils.IsStringEmpty(item) || item.IndexOf(":") == -1)
				{
					continue;
				}
				string columnName = item.Split(':')[0].Trim().ToLower();
				string direction = item.Split(':')[1].Trim();
				if (Utils.IsStringsEqual(direction, "5"))
				{
					continue;
				}
				string suffix = Utils.IsStringsEqual(direction, "3") ? "" : null;
				suffix = Utils.IsStringsEqual(direction, "4") ? " desc" : suffix;
				if (suffix != null)
				{
					order += ColumnsNameForOrder.ContainsKey(columnName) ? string.Format("{0}{1},", ColumnsNameForOrder[columnName], suffix) : "";
					order += string.Format("{0}{1},", columnName, suffix);
				}
			}
			order = order.Length > 0 ? order.Substring(0, order.Length - 1) : order;
			// When nothing usable remains, SqlOrderValue keeps its previous value instead of being
			// cleared.
			if (Utils.IsStringEmpty(order))
			{
				return;
			}
			ListParams.SqlOrderValue = order;
		}

		public int CurrentTotalRecords
		{
			get
			{
				if (FilteredSource != null)
				{
					return FilteredSource.Count;
				}
				return 0;
			}
		}

		public string Title
		{
			get { return Schema.Settings.Title; }
		}

		public string OpenCode
		{
			get
			{
				if (Schema.Settings == null)
				{
					return "";
				}
				return Schema.Settings.OpenCode;
			}
		}

		public string CloseCode
		{
			get
			{
				if (Schema.Settings == null)
				{
					// Falls back to link when the schema has no settings.
					return "link";
				}
				return Schema.Settings.CloseCode;
			}
		}

		public string CloseCodeUnique
		{
			get { return Schema.Property("CLOSE_CODE_UNIQUE"); }
		}

		public int LRowCount { get; private set; }

		public int LMaxRowCount { get; private set; }

		/// <summary>
		/// Shows the filtered row count, unless LRowCount is positive and equal to LMaxRowCount;
		/// then it shows LRowCount marked as limited.
		/// </summary>
		public string StatusBarText
		{
			get
			{
				if (LMaxRowCount != LRowCount || LRowCount <= 0)
				{
					return string.Format("Количество записей: {0}", CurrentTotalRecords);
				}
				return string.Format("Количество записей: {0}(ограничено)", LRowCount);
			}
		}

		/// <summary>
		/// Unknown keys give an empty title, which RemoveRawUnusedColumns treats as an unused
		/// column.
		/// </summary>
		public string GetColumnTitle(string key)
		{
			if (!ColumnNames.ContainsKey(key))
			{
				return string.Empty;
			}
			return ColumnNames[key];
		}

		public string GetColumnAspType(string key)
		{
			if (key == null || !ColumnAspType.ContainsKey(key))
			{
				return string.Empty;
			}
			return ColumnAspType[key];
		}

		public string GetInputMask(string key)
		{
			if (key == null || !ColumnInputMask.ContainsKey(key))
			{
				return string.Empty;
			}
			return ColumnInputMask[key];
		}

		/// <summary>
		/// Null for a column not in the source, which makes DoFilter skip that filter entry.
		/// </summary>
		public Type GetColumnDataType(string key)
		{
			if (!SourceDT.Columns.Contains(key))
			{
				return null;
			}
			return SourceDT.Columns[key].DataType;
		}

		public virtual string GetJSONTreeData()
		{
			return "[]";
		}

		public virtual string GetJSONTreeData(string id)
		{
			return "[]";
		}

		/// <summary>
		/// Caches the whole list in process under list plus CacheID, the key Get reads.
		/// </summary>
		public void Save()
		{
			WBCache.Set(this, "list" + ListParams.CacheID, WBCache.MODE.INPROC);
		}

		public static List Get(string lpID)
		{
			return Get(lpID, false);
		}

		/// <summary>
		/// Returns the cached list unless refresh is true or the cache misses; otherwise it
		/// rebuilds the list by ModeList from the stored parameters. RefreshDo carries the refresh
		/// flag while the subclass constructor runs and is reset to false before the rebuilt list
		/// is cached. Missing parameters or an unknown mode throw.
		/// </summary>
		public static List Get(string lpID, bool refresh)
		{
			List list;
			if (!refresh)
			{
				list = WBCache.Get("list" + lpID, WBCache.MODE.INPROC) as List;
				if (list != null)
				{
					return list;
				}
			}
			ListParameters listParameters = ListParameters.Get(lpID);
			if (listParameters == null)
			{
				throw new Exception(string.Format("Не извлечены параметры списка [{0}]", lpID));
			}
			listParameters.RefreshDo = refresh;
			switch (listParameters.ModeList)
			{
				case ListParameters.MODELIST.DL:
					list = new DocumentList(listParameters);
					break;
				case ListParameters.MODELIST.DICT:
					list = new DictionaryList(listParameters);
					break;
				case ListParameters.MODELIST.BO:
					list = new BOList(listParameters);
					break;
				case ListParameters.MODELIST.KBK:
					list = new KBKList(listParameters);
					break;
				case ListParameters.MODELIST.REP:
					list = new ReportSrvList(listParameters);
					break;
				case ListParameters.MODELIST.LDT:
					list = new ListDocTree(listParameters);
					break;
				case ListParameters.MODELIST.LDICTT:
					list = new ListDictTree(listParameters);
					break;
				case ListParameters.MODELIST.PRIMARY:
					list = new PrimaryList(listParameters);
					break;
				default:
					throw new Exception(string.Format("Неизвестный ModeList [{0}]", listParameters.ModeList));
			}
			listParameters.RefreshDo = false;
			list.Save();
			return list;
		}
	}
}
