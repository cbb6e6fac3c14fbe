/*
 * Loads the bid-review data for one lot of a protocol and exposes participant and bid details as
 * parallel arrays. The constructor runs LoadData, which builds a query for
 * GZW_SELECT_DOC_PROTOCOL_LOT from the lot link and protocol type. LoadData keeps the first result
 * set as the full list and, for some protocol types, the next three as separate lists. GetReqList
 * then picks one of these tables by mode, and LoadListInfo copies its rows into the arrays behind
 * the properties. The properties stay null until GetReqList has loaded a non-null table.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using Microsoft.ApplicationBlocks.Data;
using AllabexProcurementUtil;

namespace LanvoNo.Procurement.Data
{
    public class DocumentProtocolLot : DocumentLot
    {
        #region Fields
        /// <summary>
        /// Protocol type code; it decides which extra result sets LoadData keeps.
        /// </summary>
        private string m_protocolType;

        /// <summary>
        /// Result sets kept by LoadData; GetReqList selects them with the modes "all", "priv",
        /// "permit" and "reject".
        /// </summary>
        private DataTable m_allInfoTable;
        private DataTable m_privInfoTable;
        private DataTable m_permitInfoTable;
        private DataTable m_rejectInfoTable;
        
        private DataTable m_firstInfoTable;
        private DataTable m_secondInfoTable;

        /// <summary>
        /// Parallel arrays, all sized to the rows of the last table loaded; index i in each array
        /// refers to the same row.
        /// </summary>
        private int[] m_userLinks;
        private string[] m_userNames;
        private string[] m_userTypes;
        private string[] m_userAdrs;
        private string[] m_userInns;
        private string[] m_userMailAdrs;
        private string[] m_userPhones;
        private string[] m_userDocs;
        private string[] m_userPravForms;
        private string[] m_bidNames;
        private string[] m_bidPlaces;
        private string[] m_bidPresents;
        private string[] m_bidDates;
        private string[] m_bidReasons;

        private int m_firstUserLink;
        private string m_firstUserName;
        private string m_firstUserInn;
        private string m_firstUserType;
        private string m_firstUserAdr;
        private string m_firstUserMailAdr;
        private string m_firstUserPravForm;
        private double m_firstBidSumma;

        private int m_secondUserLink;
        private string m_secondUserName;
        private string m_secondUserInn;
        private string m_secondUserType;
        private string m_secondUserAdr;
        private string m_secondUserMailAdr;
        private string m_secondUserPravForm;
        private double m_secondBidSumma;

        private double m_bestPrice;

        #endregion

        #region Properties

        public int[] UserLinks
        {
            get { return m_userLinks; }
        }

        public string[] UserNames
        {
            get { return m_userNames; }
        }
        public string[] UserTypes
        {
            get { return m_userTypes; }
        }
        public string[] UserAdrs
        {
            get { return m_userAdrs; }
        }
        public string[] UserMailAdrs
        {
            get { return m_userMailAdrs; }
        }
        public string[] UserPhones
        {
            get { return m_userPhones; }
        }
        public string[] UserDocs
        {
            get { return m_userDocs; }
        }
        public string[] UserPravForms
        {
            get { return m_userPravForms; }
        }
        public string[] BidNames
        {
            get { return m_bidNames; }
        }
        public string[] BidPlaces
        {
            get { return m_bidPlaces; }
        }
        public string[] BidPresents
        {
            get { return m_bidPresents; }
        }
        public string[] BidDates
        {
            get { return m_bidDates; }
        }
        public string[] BidReasons
        {
            get { return m_bidReasons; }
        }

        #endregion

        #region Ctor

        public DocumentProtocolLot(int link, string protocolType)
            : base(link)
        {
            // When link is zero or negative, nothing is loaded and protocolType is not stored.
            // GetReqList then finds only null tables and leaves the arrays null.
            if (link > 0)
            {
                this.m_protocolType = protocolType;
                LoadData();
            }
        }

        #endregion // Ctor

        #region Private Implementation

        private void LoadData()
        {
            // The lot link and protocol type go into the parameter array in this order.
            // GetQueryFromSqlParameters turns them into command text, which is then executed as
            // CommandType.Text.
            SqlParameter prm0 = new SqlParameter("@nLotLink", SqlDbType.Int);
            prm0.Value = m_link;
            SqlParameter prm1 = new SqlParameter("@nLotLink", SqlDbType.VarChar, 50);
            prm1.Value = m_protocolType;

            SqlParameter[] sqlParameters = { prm0, prm1 };
            string sqlQuery = LanvoNo.Procurement.Util.ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_DOC_PROTOCOL_LOT" ,sqlParameters);

            try
            {
                // Runs with the current user's connection string, command timeout and start SQL.
                DataSet dtSet = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, System.Data.CommandType.Text, sqlQuery,
                    WebBudget.UserID.Current.CommandTimeout, WebBudget.UserID.ConnStartSQL);

                // The first result set is always kept as the full list.
                m_allInfoTable = dtSet.Tables[0];

                // Tables 1 to 3 are taken only for the two exam-bid protocol types and only when
                // more than three tables came back; otherwise the priv, permit and reject lists
                // stay null.
                if (dtSet.Tables.Count > 3)
                {
                    if ((m_protocolType == "SYS_GZW_PRL_TENDER_EXAM_BID") ||
                        (m_protocolType == "SYS_GZW_PRL_AUCTION_EXAM_BID"))
                    {
                        m_privInfoTable = dtSet.Tables[1];
                        m_permitInfoTable = dtSet.Tables[2];
                        m_rejectInfoTable = dtSet.Tables[3];
                    }
                }
                // The quotation type needs more than four tables. The first cell of table 4 gives
                // the best price, which is read only if that table has a row; otherwise
                // m_bestPrice stays 0.
                if (dtSet.Tables.Count > 4)
                {
                    if (m_protocolType == "SYS_GZW_PRL_QUOT_COMP_BID")
                    {
                        m_privInfoTable = dtSet.Tables[1];
                        m_permitInfoTable = dtSet.Tables[2];
                        m_rejectInfoTable = dtSet.Tables[3];

                        if (dtSet.Tables[4].Rows.Count > 0)
                            m_bestPrice = LanvoNo.Procurement.Util.ProcurementUtil.DoubleFromValue(dtSet.Tables[4].Rows[0][0]);
                    }
                }
            }
            catch (SqlException sqle)
            {
                // Procedure, message and line number are appended to HelpLink as HTML before the
                // exception is rethrown; exceptions other than SqlException are not caught here.
                sqle.HelpLink +=
                    String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqle.Procedure, sqle.Message,
                                   sqle.LineNumber);
                throw sqle;
            }

        }

        /// <summary>
        /// Replaces all fourteen arrays with new ones sized to dt. A null table returns without
        /// changes, so arrays from an earlier call remain. An empty table gives zero-length arrays,
        /// and a DBNull text value becomes an empty string through ToString.
        /// </summary>
        private void LoadListInfo(DataTable dt)
        {
            if (dt != null)
            {
                int size = dt.Rows.Count;
                m_userLinks = new int[size];
                m_userNames = new string[size];
                m_userTypes = new string[size];
                m_userAdrs = new string[size];
                m_userInns = new string[size];
                m_userMailAdrs = new string[size];
                m_userPhones = new string[size];
                m_userDocs = new string[size];
                m_userPravForms = new string[size];
                m_bidNames = new string[size];
                m_bidPlaces = new string[size];
                m_bidPresents = new string[size];
                m_bidDates = new string[size];
                m_bidReasons = new string[size];
                for (int i = 0; i < size; i++)
                {
                    m_userLinks[i] = LanvoNo.Procurement.Util.ProcurementUtil.IntFromValue(dt.Rows[i]["USER_LINK"]);
                    m_userNames[i] = dt.Rows[i]["USER_NAME"].ToString();
                    m_userTypes[i] = dt.Rows[i]["USER_TYPE"].ToString();
                    m_userAdrs[i] = dt.Rows[i]["USER_ADR"].ToString();
                    m_userInns[i] = dt.Rows[i]["USER_INN"].ToString();
                    m_userMailAdrs[i] = dt.Rows[i]["USER_MAIL_ADR"].ToString();
                    m_userPhones[i] = dt.Rows[i]["USER_PHONE"].ToString();
                    m_userDocs[i] = dt.Rows[i]["USER_DOC"].ToString();
                    m_userPravForms[i] = dt.Rows[i]["USER_PRAV_FORM"].ToString();
                    m_bidNames[i] = dt.Rows[i]["BID_NAME"].ToString();
                    m_bidPlaces[i] = dt.Rows[i]["BID_PLACE"].ToString();
                    m_bidPresents[i] = dt.Rows[i]["BID_PRESENT"].ToString();
                    m_bidDates[i] = dt.Rows[i]["BID_DATE"].ToString();
                    m_bidReasons[i] = dt.Rows[i]["BID_REASON"].ToString();
                }
            }
        }


        #endregion
        #region Methods
        /// <summary>
        /// Accepts the case-sensitive modes "all", "priv", "permit" and "reject"; any other value
        /// does nothing. Each successful call replaces the arrays, so references taken earlier
        /// still hold the previous list.
        /// </summary>
        public void GetReqList(string mode)
        {
            switch (mode)
            {
                case "all":
                    LoadListInfo(m_allInfoTable);
                    break;
                case "priv":
                    LoadListInfo(m_privInfoTable);
                    break;
                case "permit":
                    LoadListInfo(m_permitInfoTable);
                    break;
                case "reject":
                    LoadListInfo(m_rejectInfoTable);
                    break;
                default:
                    break;
            }

        }
        #endregion
    }

}
