using System.Data;
using System.Data.SqlClient;

namespace WebBudget
{
	public partial class List
	{
		/// <summary>
		/// Записи списка объекта (процедура dbo.LIST); вызывающий объект передаётся в @cDocCode.
		/// </summary>
		public virtual DataSet LoadList(ListParameters lp)
		{
			SqlCommand command = new SqlCommand("dbo.LIST") { CommandType = CommandType.StoredProcedure };
			command.Parameters.AddWithValue("@cObjCode", lp.ObjectCode);
			command.Parameters.AddWithValue("@cDocCode", Utils.IsStringEmpty(lp.CallerCode) ? lp.ObjectCode : lp.CallerCode);
			return SqlCommon.ExecuteDataSet(command);
		}
	}
}
