/*
 * Loads the public summary of one auction lot: name, numbers, dates, prices, step, state,
 * participant count, and the last and previous best offers. The constructor stores a positive link
 * and calls LoadAuctionData. LoadAuctionData runs GZW_AUCTION_SELECT_USER_LOTS with a fixed mode
 * and keeps only the first result set. FillAuctionRequisites then copies the first row of that set
 * into read-only fields. If the link is not positive, or the set has no rows, strings stay null
 * and numbers stay 0.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
    /// <summary>
    /// лот по аукциону для вкладки
    /// </summary>
    public class DocumentAuctionPublicLotCard
    {
        private int m_link;

        public double lotCurPrice
        {
            get { return m_lotCurPrice; }
        }

        private string m_lotName;
        private string m_lotNumber;
        private string m_lotRegNumber;
        private string m_lotDate;
        private string m_lotStopDate;
        private string m_orderStartDate;
        private double m_lotBeginPrice;

        public string lotName
        {
            get { return m_lotName; }
        }

        public string lotNumber
        {
            get { return m_lotNumber; }
        }
        public string lotRegNumber
        {
            get { return m_lotRegNumber; }
        }
        public string lotDate
        {
            get { return m_lotDate; }
        }
        public string orderStartDate
        {
            get { return m_orderStartDate; }
        }
        public double lotBeginPrice
        {
            get { return m_lotBeginPrice; }
        }

        #region лучшее предложение
        /// <summary>
        /// The latest best offer; its price is a double, so a missing price reads as whatever
        /// ProcurementUtil.DoubleFromValue returns, not as null.
        /// </summary>
        private double m_lastPrice;
        private string m_lastName;
        private string m_lastNum;
        private string m_lastDate;

        public double LastPrice
        {
            get { return m_lastPrice; }
        }
        public string LastName
        {
            get { return m_lastName; }
        }
        public string LastNum
        {
            get { return m_lastNum; }
        }
        public string LastDate
        {
            get { return m_lastDate; }
        }
        #endregion
        #region предлложение перед предыдущим
        /// <summary>
        /// The offer that came before the latest one, read from the LOT_BEFORE_* columns.
        /// </summary>
        private double m_beforePrice;
        private string m_beforeName;
        private string m_beforeNum;
        private string m_beforeDate;

        public double BeforePrice
        {
            get { return m_beforePrice; }
        }
        public string BeforeName
        {
            get { return m_beforeName; }
        }
        public string BeforeNum
        {
            get { return m_beforeNum; }
        }
        public string BeforeDate
        {
            get { return m_beforeDate; }
        }
       
        #endregion
        /// <summary>
        /// Participant count read from USER_COUNT; it is 0 until loaded.
        /// </summary>
        private int m_userCount = 0;
        private string m_stepNum = null;
        private string m_stepValue = null;
        private string m_lotStateCode = null;
        private string m_lotState = null;
        private double m_lotCurPrice;
        private string m_lotBeginCode = null;
        public int userCount
        {
            get { return m_userCount; }
        }
        public string stepNum
        {
            get { return m_stepNum; }
        }
        public string stepValue
        {
            get { return m_stepValue; }
        }
        public string lotStateCode
        {
            get { return m_lotStateCode; }
        }
        public string lotState
        {
            get { return m_lotState; }
        }
        public string lotBeginCode
        {
            get { return m_lotBeginCode; }
        }
        public string lotStopDate
        {
            get { return m_lotStopDate; }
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
        /// <summary>
        /// Auction number, lot number and lot count, read from AUCT_NUM, LOT_NUM and LOT_COUNT.
        /// </summary>
        private string m_auct_num;
        private string m_lot_num;
        private int m_lot_count;
        public string AuctNum
        {
            get { return m_auct_num; }
        }
        public string LotNum
        {
            get { return m_lot_num; }
        }
        public int LotCount
        {
            get { return m_lot_count; }
        }
     

        /// <summary>
        /// The first result set of the procedure; it is the only source for every field in this
        /// class.
        /// </summary>
        private DataTable m_headInfoTable;
        /// <summary>
        /// Котировка
        /// </summary>
        /// <param name="link">LINK котировки</param>
        public DocumentAuctionPublicLotCard(int link)
        {
            // A non-positive link means no database call is made.
            if (link > 0)
            {
                m_link = link;
                LoadAuctionData();
            }
        }
        /// <summary>
        /// Unlike DocumentAuctionCard, this sends only the link and the mode, and reads no
        /// participant or signature sets.
        /// </summary>
        private void LoadAuctionData()
        {
            SqlParameter spLink = new SqlParameter("@nLink", SqlDbType.Int);
            SqlParameter spMode = new SqlParameter("@nMode", SqlDbType.Int);// Режим для выключения фильтра

            spLink.Value = m_link;
            // Mode is always 0 here, so callers cannot change the procedure's filter.
            spMode.Value = 0;

            SqlParameter[] parameters = { spLink, spMode };
            // The procedure call is turned into SQL text, which matches CommandType.Text below.
            string Sql = ProcurementUtil.GetQueryFromSqlParameters("GZW_AUCTION_SELECT_USER_LOTS", parameters);
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.Text, Sql, WebBudget.UserID.Current.CommandTimeout, WebBudget.UserID.ConnStartSQL);
                m_headInfoTable = ds.Tables[0];
            }
            catch (SqlException ex)
            {
                // Adds the procedure name, message and SQL line number to HelpLink and rethrows,
                // so no fields are filled after a database error.
                ex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]",
                    ex.Procedure,
                    ex.Message,
                    ex.LineNumber);
                throw ex;
            }
            FillAuctionRequisites();

        }


        private void FillAuctionRequisites()
        {
            // Only row 0 is read. Each named column must exist or the row indexer throws, and a
            // DBNull in a text column becomes an empty string.
            if (m_headInfoTable != null && m_headInfoTable.Rows.Count > 0)
            {
                m_lotName = m_headInfoTable.Rows[0]["LOT_NAME"].ToString();
                m_lotNumber = m_headInfoTable.Rows[0]["LOT_NUMBER"].ToString();
                m_lotRegNumber = m_headInfoTable.Rows[0]["LOT_REG_NUMBER"].ToString();
                m_lotDate = m_headInfoTable.Rows[0]["LOT_DATE"].ToString();
                m_orderStartDate = m_headInfoTable.Rows[0]["AUCTION_BEGIN_DATE"].ToString();
                // The begin price, USER_COUNT and LOT_COUNT are passed to the converters as
                // strings. The last, previous and current prices are passed as raw column values.
                m_lotBeginPrice = ProcurementUtil.DoubleFromValue(m_headInfoTable.Rows[0]["LOT_BEGIN_PRICE"].ToString());
                m_lotStateCode = m_headInfoTable.Rows[0]["LOT_STATE_CODE"].ToString();
                m_lotState = m_headInfoTable.Rows[0]["LOT_STATE"].ToString();
                m_stepNum = m_headInfoTable.Rows[0]["STEP_NUMBER"].ToString();
                m_stepValue = m_headInfoTable.Rows[0]["STEP_VALUE"].ToString();
                m_userCount = ProcurementUtil.IntFromValue(m_headInfoTable.Rows[0]["USER_COUNT"].ToString());

                m_lastName = m_headInfoTable.Rows[0]["LOT_LAST_POST"].ToString();
                m_lastPrice = ProcurementUtil.DoubleFromValue(m_headInfoTable.Rows[0]["LOT_LAST_PRICE"]);
                m_lastDate = m_headInfoTable.Rows[0]["LOT_LAST_DATE"].ToString();
                m_lastNum = m_headInfoTable.Rows[0]["LOT_LAST_POST_NUM"].ToString();
                m_beforeName = m_headInfoTable.Rows[0]["LOT_BEFORE_POST"].ToString();
                m_beforePrice = ProcurementUtil.DoubleFromValue(m_headInfoTable.Rows[0]["LOT_BEFORE_PRICE"]);
                m_beforeDate = m_headInfoTable.Rows[0]["LOT_BEFORE_DATE"].ToString();
                m_beforeNum = m_headInfoTable.Rows[0]["LOT_BEFORE_POST_NUM"].ToString();
                
                // LOT_BEGIN_CODE is kept as text next to the numeric begin price.
                m_lotBeginCode = m_headInfoTable.Rows[0]["LOT_BEGIN_CODE"].ToString();
                m_lotCurPrice = ProcurementUtil.DoubleFromValue(m_headInfoTable.Rows[0]["LOT_CUR_PRICE"]);
                m_lotStopDate = m_headInfoTable.Rows[0]["LOT_STOP_DATE"].ToString();
                m_auct_num = m_headInfoTable.Rows[0]["AUCT_NUM"].ToString();
                m_lot_num = m_headInfoTable.Rows[0]["LOT_NUM"].ToString();
                m_lot_count = ProcurementUtil.IntFromValue(m_headInfoTable.Rows[0]["LOT_COUNT"].ToString());
            }
        }
    }
}
