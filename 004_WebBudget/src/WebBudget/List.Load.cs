using System;
using System.Data;
using System.Data.SqlClient;

namespace WebBudget
{
	public partial class List
	{
		/// <summary>
		/// Записи списка объекта (процедура dbo.LIST); вызывающий объект передаётся в @cDocCode,
		/// параметры списка (ParamNames/ParamValues) - параметрами процедуры, выбранные записи
		/// (Links) - через dbo.SYS_LINK по @RID.
		/// </summary>
		public virtual DataSet LoadList(ListParameters lp)
		{
			SqlCommand command = new SqlCommand("dbo.LIST") { CommandType = CommandType.StoredProcedure };
			command.Parameters.AddWithValue("@cObjCode", lp.ObjectCode);
			command.Parameters.AddWithValue("@cDocCode", Utils.IsStringEmpty(lp.CallerCode) ? lp.ObjectCode : lp.CallerCode);
			foreach (var parameter in Utils.StringDictionaryBySV(lp.ParamNames, lp.ParamValues))
				command.Parameters.AddWithValue(parameter.Key, parameter.Value);
			if (Utils.IsStringEmpty(lp.Links))
				return SqlCommon.ExecuteDataSet(command);

			string rid = Guid.NewGuid().ToString();
			command.Parameters.AddWithValue("@RID", rid);
			using (SqlConnection connection = SqlCommon.NewSqlConnection())
			{
				foreach (string link in lp.Links.Split(','))
				{
					int value;
					if (!int.TryParse(link, out value)) continue;
					SqlCommand insert = new SqlCommand("INSERT dbo.SYS_LINK (link, rid) VALUES (@link, @rid)");
					insert.Parameters.AddWithValue("@link", value);
					insert.Parameters.AddWithValue("@rid", rid);
					SqlCommon.ExecuteSQLCommand(connection, insert);
				}
				DataSet data = SqlCommon.ExecuteDataSet(connection, command);
				SqlCommand delete = new SqlCommand("dbo.SYS_LINK_DELETE") { CommandType = CommandType.StoredProcedure };
				delete.Parameters.AddWithValue("@RID", rid);
				SqlCommon.ExecuteSQLCommand(connection, delete);
				return data;
			}
		}
	}
}
