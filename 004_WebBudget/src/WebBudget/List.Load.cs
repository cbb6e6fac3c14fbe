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

			Guid rid = Guid.NewGuid();
			command.Parameters.AddWithValue("@RID", rid.ToString());
			return SqlScriptUtils.ExecuteDSbySQLCommandWithSysLink(rid, lp.Links, command);
		}
	}
}
