using System.Data;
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
		/// </summary>
		public static DataTable LoadDictionary(DictionaryParametrs dictionaryParametrs)
		{
			SqlCommand command = new SqlCommand("dbo.LIST") { CommandType = CommandType.StoredProcedure };
			command.Parameters.AddWithValue("@cObjCode", dictionaryParametrs.DictionaryCode);
			command.Parameters.AddWithValue("@cDocCode", Utils.IsStringEmpty(dictionaryParametrs.CallerCode) ? dictionaryParametrs.DictionaryCode : dictionaryParametrs.CallerCode);
			using (SqlConnection connection = SqlCommon.NewSqlConnection(Utils.IsStringEmpty(dictionaryParametrs.ConnString) ? UserID.ConnString : dictionaryParametrs.ConnString))
			{
				DataSet ds = SqlCommon.ExecuteDataSet(connection, command);
				return ds.Tables.Count == 0 ? null : ds.Tables[0];
			}
		}
	}
}
