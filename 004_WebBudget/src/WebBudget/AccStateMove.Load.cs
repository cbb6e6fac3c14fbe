using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace WebBudget
{
    public partial class AccStateMove
    {
        /// <summary>
        /// Движение по счетам, отобранным в форме состояния счетов (скрипты отбора и RID - в кеше,
        /// см. AccState.AccStateRecalcPreScripts): процедура dbo.ACC_STATE_MOVE.
        /// </summary>
        private DataSet LoadListAccMove(ListParameters listParameters)
        {
            SqlCommand command = new SqlCommand("dbo.ACC_STATE_MOVE") { CommandType = CommandType.StoredProcedure };
            command.Parameters.AddWithValue("@ObjCode", listParameters.ObjectCode);
            command.Parameters.AddWithValue("@LinkVar", (object)listParameters.LinkVar ?? System.DBNull.Value);
            command.Parameters.AddWithValue("@Grp", listParameters.IsGrp ? 1 : 0);
            command.Parameters.AddWithValue("@Field", (object)listParameters.Field ?? System.DBNull.Value);
            command.Parameters.AddWithValue("@RID", (object)(WBCache.Get("AccStateMoveRID") as string) ?? System.DBNull.Value);
            StringCollection preScripts = WBCache.Get("AccStateMovePreQuery") as StringCollection ?? new StringCollection();
            return SqlCommon.ExecuteDataSet(command, preScripts);
        }

        /// <summary>
        /// Контроль движения по счёту (режим "accstmovectrl_..." с параметрами вызова в строке
        /// режима): процедура dbo.ACC_STATE_MOVE_CTRL.
        /// </summary>
        private DataSet LoadListMoveCtrl(ListParameters listParameters)
        {
            SqlCommand command = new SqlCommand("dbo.ACC_STATE_MOVE_CTRL") { CommandType = CommandType.StoredProcedure };
            command.Parameters.AddWithValue("@ObjCode", listParameters.ObjectCode);
            command.Parameters.AddWithValue("@cMode", listParameters.Mode);
            return SqlCommon.ExecuteDataSet(command);
        }
    }
}
