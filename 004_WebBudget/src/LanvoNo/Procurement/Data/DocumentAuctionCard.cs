/*
 * Loads one auction lot for a tab in a single stored-procedure call and copies its values into
 * read-only string, number and array fields. A constructor with a positive link stores the link,
 * then runs LoadAuctionData and then FillUsersRequisites. LoadAuctionData fetches up to three
 * result sets: lot and participant rows, a sign string, and signature-check results. It then calls
 * FillAuctionRequisites, which copies the first row of each set into fields. FillUsersRequisites
 * walks every row of the first set into parallel arrays, so that step must run after the data is
 * loaded.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.Procurement.Util;
namespace LanvoNo.Procurement.Data
{
	/// <summary>
	/// запрос по аукциону для вкладки
	/// </summary>
	public class DocumentAuctionCard
	{
		/// <summary>
		/// Lot link passed to the constructor; it stays 0 when the constructor got a non-positive
		/// link, and in that case no query is run.
		/// </summary>
		private int m_link;
		private int m_baseLink;
		private double m_lowLimit;
		private double m_topLimit;
		private string m_lotStateCode = null;
		private string m_lotName = null;
		private string m_lotNumber = null;
		private string m_lotRegNumber = null;
		private string m_summa = null;
		private string m_state;
		private string m_stateCode;
		/// <summary>
		/// The four user arrays are parallel: index i in each refers to the same row of the first
		/// result set, and all have that set's row count.
		/// </summary>
		private int[] m_userLinks = null;
		private string[] m_userNames = null;
		private string[] m_userInns = null;
		private string[] m_userAdrs = null;
		private string m_stopTime = null;
		private string m_outTime = null;
		private string m_notificPubDate = null;
		private string m_failedReason;
		private string m_signString;
		private string m_getBidEcp = null;
		/// <summary>
		/// These alias properties return the same column names that FillUsersRequisites reads from
		/// each participant row.
		/// </summary>
		public string UserNameFieldAlias { get { return "USER_NAME"; }}
		public string UserInnFieldAlias { get { return "USER_INN"; }}
		public string UserAdrFieldAlias { get { return "USER_ADR"; }}
		public int Link
		{
			get
			{
				return m_link;
			}
		}
		private int m_mode = -1;

		//цена по лотам
		private string m_firstPrice = null;
		private string m_firstName = null;
		private string m_firstNum = null;
		private string m_firstDate = null;
		private string m_firstAdr = null;
		//предложения по лотам
		private string m_discountVal = null;
		private string m_discountPerc = null;
		private string m_secondPrice = null;
		private string m_secondName = null;
		private string m_secondDate = null;
		private string m_secondAdr = null;
		private string m_lastPrice = null;
		private string m_lastName = null;
		private string m_lastNum = null;
		private string m_lastDate = null;
		private string m_next_price_item = null;
		private string m_next_price_cent = null;
		private string m_ordStep = null;
		private string m_ordStepPerc = null;
		private string m_beforePrice = null;
		private string m_beforeName = null;
		private string m_beforeNum = null;
		private string m_beforeDate = null;


		//пользовательские характеристики торгов дле текущего пользователя
		private string m_bidUserNumber = null;
		private string m_bidNumber = null;
		private string m_bidLink = null;
		private string m_bidPassed = null;
		private string m_bidOtkaz = null;
		private string m_lotState = null;

		private int m_bid_permit_count = 0;
		public double LowLimit
		{
			get
			{
				return m_lowLimit;
			}
		}

		/// <summary>
		/// Filled only when a second result set exists and has a row, and only if the first set
		/// also had a row; otherwise null.
		/// </summary>
		public string SignString
		{
			get
			{
				return m_signString;

			}
		}

		#region Проверка подписей
		/// <summary>
		/// The signature-check fields come from the first row of the third result set and stay null
		/// when that set is absent or empty.
		/// </summary>
		private string m_checkSignature;
		private string m_checkChain;
		private string m_findSertificate;
		private string m_signReason;
		private string m_signSubjectName;
		private string m_cadesCheck;
		#endregion

		public double TopLimit
		{
			get
			{
				return m_topLimit;
			}
		}
		public string FailedReason
		{
			get
			{
				return m_failedReason;
			}
		}
		private string m_nastrGetBidEcpCode;
		private string m_nastrIsEcp;
		public string NastrGetBidEcpCode
		{
			get
			{
				return m_nastrGetBidEcpCode;
			}
		}
		public string NastrIsEcp
		{
			get
			{
				return m_nastrIsEcp;
			}
		}
		public string OrdStep
		{
			get
			{
				return m_ordStep;
			}
		}

		public string OrdStepPerc
		{
			get
			{
				return m_ordStepPerc;
			}
		}
		/// <summary>
		/// Returns the first result set, which is the same DataTable object as the trade-info
		/// table, so it also carries all the lot columns.
		/// </summary>
		public DataTable LotUsersTable { get { return m_UserTable;} }
		public string StopTime
		{
			get { return m_stopTime;}
		}
		public string PurchaseStateCode
		{
			get
			{
				return m_lotStateCode;
			}
		}
		public string DocumentName
		{
			get
			{
				return m_lotName;
			}
		}

		public string DocumentNumber
		{
			get
			{
				return m_lotNumber;
			}
		}
		public string DocumentRegNumber
		{
			get
			{
				return m_lotRegNumber;
			}
		}
		public string OutTime
		{
			get { return m_outTime;}
		}
		public string NotificPubDate
		{
			get { return m_notificPubDate;}
		}
		public string FirstPrice
		{
			get
			{
				return m_firstPrice;
			}
		}
		public string FirstName
		{
			get
			{
				return m_firstName;
			}
		}
		public string FirstDate
		{
			get
			{
				return m_firstDate;
			}
		}
		public string FirstAdr
		{
			get
			{
				return m_firstAdr;
			}
		}
		public string DiscountVal
		{
			get
			{
				return m_discountVal;
			}
		}
		public string DiscountPerc
		{
			get
			{
				return m_discountPerc;
			}
		}
		public string SecondPrice
		{
			get
			{
				return m_secondPrice;
			}
		}
		public string SecondName
		{
			get
			{
				return m_secondName;
			}
		}
		public string SecondDate
		{
			get
			{
				return m_secondDate;
			}
		}
		public string SecondAdr
		{
			get
			{
				return m_secondAdr;
			}
		}
		public string NextPriceItem
		{
			get
			{
				return m_next_price_item;
			}
		}
		public string NextPriceCent
		{
			get
			{
				return m_next_price_cent;
			}
		}
		public string LastPrice
		{
			get
			{
				return m_lastPrice;
			}
		}
		public string LastName
		{
			get
			{
				return m_lastName;
			}
		}
		public string LastNum
		{
			get
			{
				return m_lastNum;
			}
		}
		public string LastDate
		{
			get
			{
				return m_lastDate;
			}
		}
		public string BeforePrice
		{
			get
			{
				return m_beforePrice;
			}
		}
		public string BeforeName
		{
			get
			{
				return m_beforeName;
			}
		}
		public string BeforeNum
		{
			get
			{
				return m_beforeNum;
			}
		}
		public string BeforeDate
		{
			get
			{
				return m_beforeDate;
			}
		}

		public string FirstNum
        {
            get
            {
                return m_firstNum;
            }
        }
		public int[] UserLinks
		{
			get
			{
				return m_userLinks;
			}
		}
		public string[] UserNames
		{
			get
			{
				return m_userNames;
			}
		}
		public string[] UserINNs
		{
			get
			{
				return m_userInns;
			}
		}
		public string[] UserAdrs
		{
			get
			{
				return m_userAdrs;
			}
		}
		//по торгам
		public string BidNumber
		{
			get
			{
				return m_bidNumber;
			}
		}
		public string BidUserNumber
		{
			get
			{
				return m_bidUserNumber;
			}
		}
		public string BidLink
		{
			get
			{
				return m_bidLink;
			}
		}
		public string BidPassed
		{
			get
			{
				return m_bidPassed;
			}
		}
		public string BidOtkaz
		{
			get
			{
				return m_bidOtkaz;
			}
		}
		/// <summary>
		/// Read from the same LOT_STATE column as State, so both properties always hold the same
		/// text.
		/// </summary>
		public string LotState
		{
			get
			{
				return m_lotState;
			}
		}

		public string CheckSignature
		{
			get
			{
				return m_checkSignature;
			}
		}
		public string FindCertificate
		{
			get
			{
				return m_findSertificate;
			}
		}
		public string CheckChain
		{
			get
			{
				return m_checkChain;
			}
		}
		public string SignReason
		{
			get
			{
				return m_signReason;
			}
		}
		public string SignSubjectName
		{
			get
			{
				return m_signSubjectName;
			}
		}
		public string SignCadesCheck
		{
			get
			{
				return m_cadesCheck;
			}
		}
		public string Summa
		{
			get
			{
				return m_summa;
			}
		}
		public string State
		{
			get
			{
				return m_state;
			}
		}
		public string StateCode
		{
			get
			{
				return m_stateCode;
			}
		}
		public int BaseLink
		{
			get
			{
				return m_baseLink;
			}
		}
		/// <summary>
		/// m_TradeInfoTable and m_UserTable point to the same first result set; the other two
		/// tables stay null when the procedure returns fewer sets.
		/// </summary>
		private DataTable m_TradeInfoTable;
		private DataTable m_UserTable;
		private DataTable m_SignStringTable;
		private DataTable m_SignInfoTable;
		/// <summary>
		/// Заявка на аукцион
		/// </summary>
		/// <param name="link">LINK котировки</param>
		public DocumentAuctionCard(int link)
		{
			// A non-positive link skips all loading, leaving strings null, numbers 0 and arrays
			// null.
			if (link > 0)
			{
				m_link = link;
				// LoadAuctionData has to come first because it assigns m_UserTable, which
				// FillUsersRequisites reads.
				LoadAuctionData();
				FillUsersRequisites();
			}
		}

		/// <summary>
		/// Same loading as the link-only constructor, but it also forwards getBidEcp to the
		/// procedure.
		/// </summary>
		public DocumentAuctionCard(int link, string getBidEcp) 
		{
			if (link > 0)
			{
				m_link = link;
				m_getBidEcp = getBidEcp;
				LoadAuctionData();
				FillUsersRequisites();
			}
		}
		/// <summary>
		/// Заявка на аукцион
		/// </summary>
		/// <param name="link">LINK котировки</param>
		/// <param name="mode">Ситемный цикл</param>
		public DocumentAuctionCard(int link, int mode )
		{
			// Same loading path, with mode replacing the default -1 sent as @nMode.
			if (link > 0)
			{
				m_link = link;
				m_mode = mode;
				LoadAuctionData();
				FillUsersRequisites();
			}
		}
		/// <summary>
		/// Builds the three parameters, runs GZW_E_SELECT_USER_LOTS, keeps the result sets, and
		/// then copies the first-row values into fields.
		/// </summary>
		private void LoadAuctionData()
		{
			SqlParameter spLink = new SqlParameter("@nLotLink", SqlDbType.Int);
			SqlParameter spGetBidECp = new SqlParameter("@cGetBidEcp", SqlDbType.Char, 10);
			SqlParameter spMode = new SqlParameter("@nMode", SqlDbType.Int);// Режим для выключения фильтра
			spMode.Value = m_mode;
			spGetBidECp.Value = m_getBidEcp;
			spLink.Value = m_link;

			SqlParameter[] parameters = {spLink, spGetBidECp, spMode};
			// The procedure call is turned into plain SQL text, which is why the command below
			// uses CommandType.Text.
			string Sql = ProcurementUtil.GetQueryFromSqlParameters("GZW_E_SELECT_USER_LOTS", parameters);
			try
			{
				// Runs on the current user's connection string and command timeout, together with
				// that user's connection start SQL.
				DataSet ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.Text, Sql, WebBudget.UserID.Current.CommandTimeout, WebBudget.UserID.ConnStartSQL);
				m_TradeInfoTable = ds.Tables[0];
				// The rows of the first set are the lot's participants (USER_LINK, USER_NAME,
				// USER_INN and USER_ADR of AuctionObject).
				m_UserTable = ds.Tables[0];
				// The third set is only checked when a second exists; one result set leaves both
				// sign tables null.
				if (ds.Tables.Count > 1)
				{
					m_SignStringTable = ds.Tables[1];
					if (ds.Tables.Count > 2)
					{
						m_SignInfoTable = ds.Tables[2];
					}
				}
			}
			catch (SqlException ex)
			{
				// Adds the procedure name, message and SQL line number to HelpLink and rethrows
				// the error, so FillAuctionRequisites is never reached on a database error.
				ex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", 
					ex.Procedure,
					ex.Message,
					ex.LineNumber);
				throw ex;
			}
			FillAuctionRequisites();
		}
		/// <summary>
		/// Converts USER_LINK with ProcurementUtil.IntFromValue and reads the other user columns as
		/// text. An empty first set gives zero-length arrays rather than null.
		/// </summary>
		private void FillUsersRequisites()
		{
			if (m_UserTable != null)
			{
				int count = m_UserTable.Rows.Count;
				m_userLinks = new int[count];
				m_userInns = new string[count];
				m_userNames = new string[count];
				m_userAdrs = new string[count];
				for(int i = 0; i < count; i++)
				{
					m_userLinks[i] = ProcurementUtil.IntFromValue(m_UserTable.Rows[i]["USER_LINK"]);
					m_userNames[i] = m_UserTable.Rows[i]["USER_NAME"].ToString();
					m_userInns[i] = m_UserTable.Rows[i]["USER_INN"].ToString();
					m_userAdrs[i] = m_UserTable.Rows[i]["USER_ADR"].ToString();
				}
			}
		}
		/// <summary>
		/// Only the first row of each table is used. Any column missing from the result set makes
		/// the DataRow indexer throw, and DBNull values turn into empty strings through ToString.
		/// </summary>
		private void FillAuctionRequisites()
		{
			if (m_TradeInfoTable != null && m_TradeInfoTable.Rows.Count > 0)
			{
				m_outTime = m_TradeInfoTable.Rows[0]["LOT_TIME_OUT"].ToString();
				m_stopTime = m_TradeInfoTable.Rows[0]["LOT_STOP_DATE"].ToString();
				m_notificPubDate = m_TradeInfoTable.Rows[0]["notificPubDate"].ToString();
				m_lotName = m_TradeInfoTable.Rows[0]["LOT_NAME"].ToString();
				m_summa = m_TradeInfoTable.Rows[0]["LOT_BEGIN_PRICE"].ToString();
				// ORD_LINK goes through its string form, so a DBNull becomes an empty string,
				// which Convert.ToInt32 rejects with a FormatException.
				m_baseLink = Convert.ToInt32(m_TradeInfoTable.Rows[0]["ORD_LINK"].ToString());
				m_state = m_TradeInfoTable.Rows[0]["LOT_STATE"].ToString();
				m_stateCode = m_TradeInfoTable.Rows[0]["LOT_STATE_CODE"].ToString();
				m_lotNumber = m_TradeInfoTable.Rows[0]["LOT_NUMBER"].ToString();
				m_lotRegNumber = m_TradeInfoTable.Rows[0]["LOT_REG_NUMBER"].ToString();
				m_firstName = m_TradeInfoTable.Rows[0]["LOT_FIRST_POST"].ToString();
                m_firstNum = m_TradeInfoTable.Rows[0]["LOT_FIRST_POST_NUM"].ToString();
                m_firstAdr = m_TradeInfoTable.Rows[0]["LOT_FIRST_POST_ADR"].ToString();
				m_firstPrice = m_TradeInfoTable.Rows[0]["LOT_FIRST_PRICE"].ToString();
				m_firstDate = m_TradeInfoTable.Rows[0]["LOT_FIRST_DATE"].ToString();
				m_discountVal = m_TradeInfoTable.Rows[0]["DISCOUNT_VAL"].ToString();
				m_discountPerc = m_TradeInfoTable.Rows[0]["DISCOUNT_PERC"].ToString();
				m_lastName = m_TradeInfoTable.Rows[0]["LOT_LAST_POST"].ToString();
                m_lastNum = m_TradeInfoTable.Rows[0]["LOT_LAST_POST_NUM"].ToString();
				m_lastPrice = m_TradeInfoTable.Rows[0]["LOT_LAST_PRICE"].ToString();
				m_lastDate = m_TradeInfoTable.Rows[0]["LOT_LAST_DATE"].ToString();
				m_next_price_item = m_TradeInfoTable.Rows[0]["LOT_NEXT_PRICE_ITEM"].ToString();
				m_next_price_cent = m_TradeInfoTable.Rows[0]["LOT_NEXT_PRICE_CENT"].ToString();
				m_ordStep = m_TradeInfoTable.Rows[0]["ORD_STEP"].ToString();
				m_ordStepPerc = m_TradeInfoTable.Rows[0]["ORD_STEP_PERC"].ToString();
				m_beforeName = m_TradeInfoTable.Rows[0]["LOT_BEFORE_POST"].ToString();
                m_beforeNum = m_TradeInfoTable.Rows[0]["LOT_BEFORE_POST_NUM"].ToString();
				m_beforePrice = m_TradeInfoTable.Rows[0]["LOT_BEFORE_PRICE"].ToString();
				m_beforeDate = m_TradeInfoTable.Rows[0]["LOT_BEFORE_DATE"].ToString();
				// The low and high limits are the only lot values kept as numbers; they go through
				// ProcurementUtil.DoubleFromValue.
				m_lowLimit = ProcurementUtil.DoubleFromValue(m_TradeInfoTable.Rows[0]["LOT_LOW_LIMIT"]);
				m_topLimit = ProcurementUtil.DoubleFromValue(m_TradeInfoTable.Rows[0]["LOT_TOP_LIMIT"]);
				m_bidNumber = m_TradeInfoTable.Rows[0]["BID_NUMBER"].ToString();
				m_bidUserNumber = m_TradeInfoTable.Rows[0]["BID_USER_NUMBER"].ToString();
				m_bidLink = m_TradeInfoTable.Rows[0]["BID_LINK"].ToString();
				m_bidPassed = m_TradeInfoTable.Rows[0]["BID_PASSED"].ToString();
				m_bidOtkaz = m_TradeInfoTable.Rows[0]["BID_OTKAZ"].ToString();
				m_lotState = m_TradeInfoTable.Rows[0]["LOT_STATE"].ToString();
				m_nastrGetBidEcpCode = m_TradeInfoTable.Rows[0]["NASTR_GET_BID_ECP"].ToString();
				m_nastrIsEcp = m_TradeInfoTable.Rows[0]["NASTR_IS_ECP"].ToString();
				// Sign data is read only inside the first-row branch, so an empty first set leaves
				// the sign fields null even when those sets have rows.
				if (m_SignStringTable != null && m_SignStringTable.Rows.Count > 0)
				{
					m_signString = m_SignStringTable.Rows[0]["SIGN_STRING"].ToString();
				}
				if (m_SignInfoTable != null && m_SignInfoTable.Rows.Count > 0)
				{
					m_checkSignature = m_SignInfoTable.Rows[0]["CheckSignature"].ToString();
					m_checkChain = m_SignInfoTable.Rows[0]["CheckChain"].ToString();
					m_findSertificate = m_SignInfoTable.Rows[0]["FindCertificate"].ToString();
					m_signReason = m_SignInfoTable.Rows[0]["REASON"].ToString();
					m_signSubjectName = m_SignInfoTable.Rows[0]["SubjectName"].ToString();
					m_cadesCheck = m_SignInfoTable.Rows[0]["CadesCheck"].ToString();
				}
			}
		}
	}
}
