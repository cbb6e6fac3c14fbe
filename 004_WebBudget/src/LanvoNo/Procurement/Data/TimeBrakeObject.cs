/*
 * Loads the timer state of one order through GZW_E_SET_GET_TB_PARAMS and exposes the first result
 * row as read-only strings. These cover the order's name, numbers and dates, the timer's state,
 * period, notes and messages, and its activity flags. The constructor runs LoadData and then
 * FillRequisites, and only for a positive link; any other link leaves every property null. Every
 * value is kept as the column's text, so callers parse dates and flags themselves.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

using WebBudget;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	public class TimeBrakeObject
	{
		private int m_link;

		private DataTable m_headInfoTable;

		//Поля org_order
		private string m_ordName;
		private string m_ordNumber;
		private string m_ordRegNumber;
		private string m_ordStartDate;
		private string m_ordStopDate;

		//Поля таймера
		private string m_stateCode;
		private string m_stateName;
		private string m_dateBegin;
		private string m_dateEnd;
		private string m_note;
		private string m_nextDateEnd;
		private string m_nextNote;
		private string m_tbMsgHead;
		private string m_tbMsgBody;

		//Мод доступа
		private string m_isOrdActive;
		private string m_isTbHead;
		private string m_isTbAuto;

		public string StateCode
		{ get { return m_stateCode; } }

		public string StateName
		{ get { return m_stateName; } }

		public string DateBegin
		{ get { return m_dateBegin; } }

		public string DateEnd
		{ get { return m_dateEnd; } }

		public string NextDateEnd
		{ get { return m_nextDateEnd; } }

		public string Note
		{ get { return m_note; } }

		public string NextNote
		{ get { return m_nextNote; } }

		public string OrdName
		{ get { return m_ordName; } }

		public string OrdNumber
		{ get { return m_ordNumber; } }

		public string OrdRegNumber
		{ get { return m_ordRegNumber; } }

		public string OrdStartDate
		{ get { return m_ordStartDate; } }

		public string OrdStopDate
		{ get { return m_ordStopDate; } }

		public string MsgHead
		{ get { return m_tbMsgHead; } }

		public string MsgBody
		{ get { return m_tbMsgBody; } }

		public string IsOrdActive
		{ get { return m_isOrdActive; } }

		public string IsTbHead
		{ get { return m_isTbHead; } }

		public string IsTbAuto
		{ get { return m_isTbAuto; } }

		public TimeBrakeObject(int link)
		{
			if (link > 0)
			{
				m_link = link;
				LoadData();
				FillRequisites();
			}
		}

		private void LoadData()
		{
			try
			{
				SqlParameter paramLink = new SqlParameter("@nLink", m_link);
				paramLink.SqlDbType = SqlDbType.Int;

				// @nMode is given a type but no value; only @nLink carries data from this object.
				SqlParameter paramMode = new SqlParameter("@nMode", SqlDbType.BigInt);
				paramMode.SqlDbType = SqlDbType.Int;

				SqlParameter[] paramArray = {paramLink, paramMode};

				// The parameters are turned into command text and run as CommandType.Text with the
				// current user's connection string and timeout.
				string query = ProcurementUtil.GetQueryFromSqlParameters("GZW_E_SET_GET_TB_PARAMS", paramArray);

				DataSet ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, query, UserID.Current.CommandTimeout, UserID.ConnStartSQL);

				m_headInfoTable = ds.Tables[0];
			}
			catch (SqlException ex)
			{
				// Adds the procedure, message and line of the SQL error to HelpLink as HTML before
				// rethrowing.
				ex.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
				throw ex;
			}
		}

		/// <summary>
		/// Reads row 0 only, so the procedure must return at least one row. DBNull columns become
		/// empty strings through ToString.
		/// </summary>
		private void FillRequisites()
		{
			m_stateName = m_headInfoTable.Rows[0]["TB_STATE"].ToString();
			m_stateCode = m_headInfoTable.Rows[0]["TB_STATE_CODE"].ToString();
			m_dateBegin = m_headInfoTable.Rows[0]["TB_BEGIN"].ToString();
			m_dateEnd = m_headInfoTable.Rows[0]["TB_END"].ToString();
			m_note = m_headInfoTable.Rows[0]["TB_NOTE"].ToString();
			m_nextDateEnd = m_headInfoTable.Rows[0]["TB_NEXT_END"].ToString();
			m_nextNote = m_headInfoTable.Rows[0]["TB_NEXT_NOTE"].ToString();
			m_ordNumber = m_headInfoTable.Rows[0]["NUMBER"].ToString();
			m_ordName = m_headInfoTable.Rows[0]["NAME"].ToString();
			m_ordRegNumber = m_headInfoTable.Rows[0]["REG_NUMBER"].ToString();
			m_ordStartDate = m_headInfoTable.Rows[0]["START_DATE"].ToString();
			m_ordStopDate = m_headInfoTable.Rows[0]["STOP_DATE"].ToString();

			m_tbMsgHead = m_headInfoTable.Rows[0]["TB_STATE_MSG_HEAD"].ToString();
			m_tbMsgBody = m_headInfoTable.Rows[0]["TB_STATE_MSG_BODY"].ToString();
			m_isOrdActive = m_headInfoTable.Rows[0]["ORD_IS_ACTIVE"].ToString();
			m_isTbHead = m_headInfoTable.Rows[0]["TB_HEAD_ACTIVE"].ToString();
			m_isTbAuto = m_headInfoTable.Rows[0]["TB_AUTO_MODE"].ToString();
		}
	}
}
