using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace WebBudget
{
	/// <summary>
	/// Работа с записями справочников
	/// </summary>
	public class DictionaryManager
	{
		/// <summary>
		/// Записи справочника (процедура dbo.LIST); вызывающий объект передаётся в @cDocCode.
		/// Список пользователей (GETUSERLIST) - процедура dbo.web_get_users_list (NAME, FIO).
		/// </summary>
		public static DataTable LoadDictionary(DictionaryParametrs dictionaryParametrs)
		{
			SqlCommand command = new SqlCommand("dbo.web_get_users_list") { CommandType = CommandType.StoredProcedure };
			if (dictionaryParametrs.Mode != DictionaryParametrs.MODE.GETUSERLIST)
			{
				command.CommandText = "dbo.LIST";
				command.Parameters.AddWithValue("@cObjCode", dictionaryParametrs.DictionaryCode);
				command.Parameters.AddWithValue("@cDocCode", Utils.IsStringEmpty(dictionaryParametrs.CallerCode) ? dictionaryParametrs.DictionaryCode : dictionaryParametrs.CallerCode);
			}
			using (SqlConnection connection = SqlCommon.NewSqlConnection(Utils.IsStringEmpty(dictionaryParametrs.ConnString) ? UserID.ConnString : dictionaryParametrs.ConnString))
			{
				DataSet ds = SqlCommon.ExecuteDataSet(connection, command);
				return ds.Tables.Count == 0 ? null : ds.Tables[0];
			}
		}

		/// <summary>
		/// Записи справочника, отобранные условием клиента (ClientFilter); без условия - все.
		/// </summary>
		public static DataTable FilterRecords(DictionaryParametrs dictionaryParametrs, DataTable records)
		{
			if (records == null || Utils.IsStringEmpty(dictionaryParametrs.ClientFilter))
				return records;
			return new DataView(records, dictionaryParametrs.ClientFilter, "", DataViewRowState.CurrentRows).ToTable();
		}

		/// <summary>
		/// Загрузить записи справочника в кеш (заново, если справочник не кешируется или обновляется).
		/// Справочник с множественным выбором получает колонку "checked": отмечены записи, закрытый код
		/// которых есть в SelectedLinks.
		/// </summary>
		public static void PrepareDictionary(DictionaryParametrs dictionaryParametrs)
		{
			if (!dictionaryParametrs.Caching || dictionaryParametrs.Status == DictionaryParametrs.STATUS.REFRESH || WBCache.Get(CacheKey(dictionaryParametrs)) == null)
				WBCache.Set(LoadDictionary(dictionaryParametrs), CacheKey(dictionaryParametrs));
			DataTable records = WBCache.Get(CacheKey(dictionaryParametrs)) as DataTable;
			if (records == null || !dictionaryParametrs.IsMultiSelect || !records.Columns.Contains(dictionaryParametrs.CloseCode))
				return;
			if (!records.Columns.Contains("checked"))
				records.Columns.Add("checked", typeof(bool));
			string links = "," + (dictionaryParametrs.SelectedLinks ?? "").Replace(" ", "") + ",";
			foreach (DataRow row in records.Rows)
				row["checked"] = links.Contains("," + row[dictionaryParametrs.CloseCode] + ",");
		}

		/// <summary>
		/// Записи справочника из кеша (загружаются при первом обращении), отобранные условием клиента.
		/// </summary>
		public static DataTable DictionarySource(DictionaryParametrs dictionaryParametrs)
		{
			if (WBCache.Get(CacheKey(dictionaryParametrs)) == null)
				PrepareDictionary(dictionaryParametrs);
			return FilterRecords(dictionaryParametrs, WBCache.Get(CacheKey(dictionaryParametrs)) as DataTable);
		}

		public static DataTable DictionarySource(string dictionaryCode)
		{
			return DictionarySource(DictionaryParametrs.Current(dictionaryCode));
		}

		/// <summary>
		/// Записи справочника с отбором клиента (ClientFilter) и пользователя (SqlFilterString), с сортировкой (SqlSortString).
		/// </summary>
		public static DataView DictionaryFilteredSource(DictionaryParametrs dictionaryParametrs)
		{
			DataTable records = DictionarySource(dictionaryParametrs);
			return records == null ? null : new DataView(records, dictionaryParametrs.SqlFilterString, dictionaryParametrs.SqlSortString, DataViewRowState.CurrentRows);
		}

		/// <summary>
		/// Сортировка: сохраненная пользователем, иначе по открытому коду.
		/// </summary>
		public static void Sort(DictionaryParametrs dictionaryParametrs)
		{
			string sortSettings = dictionaryParametrs.SortSettings;
			dictionaryParametrs.SqlSortString = !Utils.IsStringEmpty(sortSettings) ? sortSettings
				: Utils.IsStringEmpty(dictionaryParametrs.OpenCode) ? "" : string.Format("[{0}]", dictionaryParametrs.OpenCode);
		}

		/// <summary>
		/// Отбор записей справочника по условию клиента (проверяется на записях до сохранения).
		/// </summary>
		public static void FilterDictionary(DictionaryParametrs dictionaryParametrs, string filter)
		{
			new DataView(DictionarySource(dictionaryParametrs), filter, "", DataViewRowState.CurrentRows);
			dictionaryParametrs.SqlFilterString = filter;
			dictionaryParametrs.Save();
		}

		/// <summary>
		/// Быстрый поиск: записи, в одном из полей которых встречается текст (пустой текст снимает отбор).
		/// </summary>
		public static void FastFind(DictionaryParametrs dictionaryParametrs, string searchText)
		{
			StringBuilder filter = new StringBuilder();
			if (!Utils.IsStringEmpty(searchText))
			{
				string text = searchText.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
				foreach (DataColumn column in DictionarySource(dictionaryParametrs).Columns)
					filter.AppendFormat("{0}Convert([{1}], 'System.String') LIKE '%{2}%'", filter.Length == 0 ? "" : " OR ", column.ColumnName, text);
			}
			dictionaryParametrs.SqlFilterString = filter.ToString();
			dictionaryParametrs.Save();
		}

		/// <summary>
		/// Отбор документов (FINDDOC): записи объекта поиска по условию InDocFilterCondition.
		/// </summary>
		public static DataSet LoadDocFilteredFromDataBase(DictionaryParametrs dictionaryParametrs)
		{
			DataSet ds = new DataSet();
			DataTable records = LoadDictionary(dictionaryParametrs);
			if (records == null)
				return ds;
			DataView view = new DataView(records, dictionaryParametrs.InDocFilterCondition, "", DataViewRowState.CurrentRows);
			ds.Tables.Add(view.ToTable());
			return ds;
		}

		/// <summary>
		/// Число записей справочника (с отбором пользователя).
		/// </summary>
		public static int TotalCountRecords(string dictionaryCode)
		{
			DataView records = DictionaryFilteredSource(DictionaryParametrs.Current(dictionaryCode));
			return records == null ? 0 : records.Count;
		}

		/// <summary>
		/// Число страниц справочника по 20 записей (страница таблицы справочника); без записей - одна.
		/// </summary>
		public static string GetPagesCount(string dictionaryCode)
		{
			int count = TotalCountRecords(dictionaryCode);
			return (count == 0 ? 1 : (count + 19) / 20).ToString();
		}

		private static string CacheKey(DictionaryParametrs dictionaryParametrs)
		{
			return "DD_" + dictionaryParametrs.DictionaryCode + (dictionaryParametrs.Mode == DictionaryParametrs.MODE.GETUSERLIST ? "_USERS" : "");
		}
	}
}
