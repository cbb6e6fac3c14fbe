/*
 * Two procurement document types are defined here. DocumentStateNeed extends DocumentObject under
 * the class code DOCUMENTS_GOS_NEED: it fills its standard requisites from the first header row,
 * collects one PROD_DATE per r1 row into an array of contest dates, and wraps the shared static
 * list lookups with its own class code and type. DocumentOrderPb stands alone: its constructor
 * runs the stored procedure GZW_SELECT_DOC_ORDER_PB and then copies the first returned row into
 * string fields that read-only properties expose. LoadData must run before FillRequisites, because
 * the second reads the DataSet the first fills.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Microsoft.ApplicationBlocks.Data;

using WebBudget;

using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
    #region DocumentStateNeed

    /// <summary>
    /// Document bound to the class code DOCUMENTS_GOS_NEED; it has no base document, so the
    /// base-link alias properties below throw instead of naming fields.
    /// </summary>
    public class DocumentStateNeed : DocumentObject
    {
        /// <summary>
        /// One date per r1 row, in row order; stays null unless the loading constructor found both
        /// a header row and at least one r1 row.
        /// </summary>
        private DateTime[] m_contestDates;

        /// <summary>
        /// Runs the base constructor for the given link first, so m_headerTable and m_r1Table are
        /// read only after the base has had its chance to fill them.
        /// </summary>
        public DocumentStateNeed(int link)
            : base("DOCUMENTS_GOS_NEED", link)
        {
            // Dates are collected only for a positive link with a non-empty header; with link 0, a
            // missing header or no r1 rows, m_contestDates stays null rather than becoming an
            // empty array.
            if ((link > 0) && (m_headerTable != null) && (m_headerTable.Rows.Count > 0))
                if ((m_r1Table != null) && (m_r1Table.Rows.Count > 0))
                {
                    // The array is sized to the r1 row count, so for three r1 rows the dates land
                    // at indexes 0, 1 and 2 in row order.
                    int count = m_r1Table.Rows.Count;
                    m_contestDates = new DateTime[count];
                    for (int i = 0; i < count; i++)
                    {
                        // Each PROD_DATE cell goes through ProcurementUtil.DateTimeFromValue
                        // rather than a direct cast, so the raw cell value is never unboxed here.
                        m_contestDates[i] = ProcurementUtil.DateTimeFromValue(m_r1Table.Rows[i]["PROD_DATE"]);
                    }
                }
        }

        /// <summary>
        /// This constructor and the next pass class code DOCUMENTS_GOS_NEED to the base, the same
        /// code that ClassCode below returns.
        /// </summary>
        public DocumentStateNeed(int link, string name, string number, DateTime date)
            : base("DOCUMENTS_GOS_NEED", link, name, number, date)
        {
        }

        /// <summary>
        /// The base constructor takes no buyer, so the buyer name is stored in m_buyerName after
        /// the base call returns.
        /// </summary>
        public DocumentStateNeed(int link, string name, string number, string buyerName, DateTime date)
            : base("DOCUMENTS_GOS_NEED", link, name, number, date)
        {
            m_buyerName = buyerName;
        }

        #region Перегрузка заполнения основных реквизитов

        /// <summary>
        /// Reads only row 0 of the header table, with column names taken from the alias properties;
        /// an empty or null table leaves every requisite field as it was.
        /// </summary>
        protected override void FillStandardRequisites()
        {
            if ((m_headerTable != null) && (m_headerTable.Rows.Count > 0))
            {
                // Name and number are taken with ToString, so a DBNull cell yields an empty
                // string, not null.
                m_documentName   = m_headerTable.Rows[0][this.NameFieldAlias].ToString();
                m_documentNumber = m_headerTable.Rows[0][this.NumberFieldAlias].ToString();
                m_documentDate   = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][this.DateFieldAlias]);
                m_dateFirst      = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][this.DateFirstFieldAlias]);
                m_dateLast       = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][this.DateLastFieldAlias]);
                // The buyer link goes through ProcurementUtil.IntFromValue, while the buyer name
                // beside it is a plain ToString of its cell.
                m_buyerLink      = ProcurementUtil.IntFromValue(m_headerTable.Rows[0][this.BuyerLinkFieldAlias]);
                m_buyerName      = m_headerTable.Rows[0][this.BuyerNameFieldAlias].ToString();
            }
        }

        #endregion Перегрузка заполнения основных реквизитов

        #region свойства

        /// <summary>
        /// Can be null (see m_contestDates), so callers must check before iterating; the first
        /// letter of the name is Cyrillic, so references must use the exact identifier.
        /// </summary>
        public DateTime[] СontestDates
        {
            get { return m_contestDates; }
        }
        #endregion свойства

        #region методы получения списков
        
        /// <summary>
        /// Passes this class's code and type to the shared DocumentObject lookup, so the returned
        /// ArrayList is built for DocumentStateNeed.
        /// </summary>
        public static ArrayList GetListByBaseLink(int baseLink)
        {
            return DocumentObject.GetListByBaseLink("DOCUMENTS_GOS_NEED", baseLink, typeof(DocumentStateNeed), true);
        }

        /// <summary>
        /// Buyer lookup through GetListByCorrLink, with the corrLink value as the buyer key and the
        /// same class code and type as above.
        /// </summary>
        public static ArrayList GetListByBuyer(int corrLink)
        {
            return GetListByCorrLink("DOCUMENTS_GOS_NEED", corrLink, typeof(DocumentStateNeed), true, true);
        }
        
        #endregion методы получения списков
        
        #region идентификация класса документа и имена полей ключа

        /// <summary>
        /// Returns the same code that every constructor here passes to the base, so class
        /// identification and loading agree.
        /// </summary>
        public override string ClassCode
        {
            get { return "DOCUMENTS_GOS_NEED"; }
        }

        /// <summary>
        /// Any caller reading this alias gets NotImplementedException; its message says this
        /// document type cannot have a base document, and the two aliases below behave the same.
        /// </summary>
        public override string BaseLinkFieldAlias
        {
            get { throw new NotImplementedException("У документа «Перечень нужд» не может быть документа-основания"); }
        }

        public override string BaseNameFieldAlias
        {
            get { throw new NotImplementedException("У документа «Перечень нужд» не может быть документа-основания"); }
        }

        public override string BaseDateFieldAlias
        {
            get { throw new NotImplementedException("У документа «Перечень нужд» не может быть документа-основания"); }
        }
        #endregion идентификация класса документа и имена полей ключа

    }

    #endregion DocumentStateNeed

    
    #region DocumentOrderPb

    /// <summary>
    /// Класс документа Размещение Заказа 
    /// </summary>
    public class DocumentOrderPb
    {
        /// <summary>
        /// Filled by LoadData and read again by FillRequisites; null until LoadData runs, which
        /// happens only for a positive link.
        /// </summary>
        private DataSet ds;

        private string m_link;
        /// <summary>
        /// First table of the result; only its row 0 is ever read, so any further rows are ignored.
        /// </summary>
        private DataTable dtHead;

        /// <summary>
        /// Every requisite is kept as the ToString text of its column, so a DBNull cell becomes an
        /// empty string, and numbers and dates keep whatever text the column's value produces.
        /// </summary>
        private string m_name;
        private string m_place_name;
        private string m_place_code;
        private string m_summa;
        private string m_uchr_name;
        private string m_lot_count;
        private string m_prod_count;
        private string m_prod_place;
        private string m_prod_date;
        private string m_open_bid_date;
        private string m_begin_date;
        private string m_end_date;
        private string m_cmp_date;
        private string m_open_place;
        private string m_cmp_place;
        private string m_state_name;
        private string m_operator_info;
        private string m_site_time_table;
        private string m_ord_res_list_count;
        private string m_ord_reg_number;
        private string m_pub_date;
        private string m_is_e_begin;
        private string m_common_table_head;
        private string m_place_bid;
        private string m_base_req;
        private string m_pay_prod;
        private string m_etype;
        private string m_etp_id;
        private string m_etp_url;
        private string m_etp_fp_date;
        private string m_etp_bid_a_sum;
        private string m_etp_industries;
        private string m_etp_okdp;
        private string m_price_form;
        private string m_kol_prod;
        private string m_contr_term;

        /// <summary>
        /// Contact and document-reference fields, filled from the same first result row as the
        /// fields above.
        /// </summary>
        private string m_cont_adr;
        private string m_cont_post_adr;
        private string m_cont_fio;
        private string m_cont_fax;
        private string m_cont_email;
        private string m_fp_bid_date;
        private string m_cont_phone;
        private string m_org_name;
        private string m_see_date;
        private string m_doc_place;
        private string m_doc_order;
        private string m_doc_pay;
        private string m_oos_url;

        /// <summary>
        /// Text of the IS_EAUCTION_BEGIN column, exposed as a string rather than a bool.
        /// </summary>
        public string IsEBegin
        {
            get { return m_is_e_begin; }
        }

        /// <summary>
        /// Every property from here on returns its field unchanged; for a link of 0 or less none of
        /// them is filled, so each returns null.
        /// </summary>
        public string OrdRegNumber
        {
            get { return m_ord_reg_number; }
        }

        public string OrdPubDate
        {
            get { return m_pub_date; }
        }

        public string OrdResListCount
        {
            get { return m_ord_res_list_count; }
        }

        public string ProcurementMethodName
        {
            get { return m_place_name; }
        }
        
        public string ProcurementMethodCode
        {
            get { return m_place_code; }
        }

        public string Summa
        {
            get { return m_summa; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string UchrName
        {
            get { return m_uchr_name; }
        }

        public string LotCount
        {
            get { return m_lot_count; }
        }
        
        public string ProdCount
        {
            get { return m_prod_count; }
        }

        public string ProdPlace
        {
            get { return m_prod_place; }
        }

        public string ProdDate
        {
            get { return m_prod_date; }
        }
        
        public string OpenBidDate
        {
            get { return m_open_bid_date; }   
        }
        
        public string BeginDate
        {
            get { return m_begin_date; }
        }

        public string EndDate
        {
            get { return m_end_date; }
        }

        public string CmpDate
        {
            get { return m_cmp_date; }
        }

        public string OpenPlace
        {
            get { return m_open_place; }
        }

        public string CmpPlace
        {
            get { return m_cmp_place; }
        }

        public string StateName
        {
            get { return m_state_name; }
        }

        public string OperatorInfo
        {
            get { return m_operator_info; }
        }

        public string SiteTimeTable
        {
            get { return m_site_time_table; }
        }
        
        public string CommonTableHead
        {
            get { return m_common_table_head; }
        }

        public string PlaceBid
        {
            get { return m_place_bid; }
        }

        public string BaseReq
        {
            get { return m_base_req; }
        }

        public string PayProd
        {
            get { return m_pay_prod; }
        }

        public string Etype
        {
            get { return m_etype; }
        }

        /// <summary>
        /// Backed by the ETP_LINK column, not a column named for an id.
        /// </summary>
        public string Etp_id
        {
            get { return m_etp_id; }
        }

        public string Etp_url
        {
            get { return m_etp_url; }
        }

        public string Etp_fp_date
        {
            get { return m_etp_fp_date; }
        }

        public string Etp_bid_a_sum
        {
            get { return m_etp_bid_a_sum; }
        }

        public string Etp_industries
        {
            get { return m_etp_industries; }
        }

        /// <summary>
        /// Backed by the ETP_OKPD column, although the field is spelled m_etp_okdp.
        /// </summary>
        public string Etp_okdp
        {
            get { return m_etp_okdp; }
        }

        public string Price_form
        {
            get { return m_price_form; }
        }

        public string Kol_prod
        {
            get { return m_kol_prod; }
        }

        /// <summary>
        /// Backed by the CONTRACT_TERM column.
        /// </summary>
        public string Kontr_term
        {
            get { return m_contr_term; }
        }

        public string Cont_adr
        {
            get { return m_cont_adr; }
        }

        public string Cont_post_adr
        {
            get { return m_cont_post_adr; }
        }

        public string Cont_fio
        {
            get { return m_cont_fio; }
        }

        public string Cont_phone
        {
            get { return m_cont_phone; }
        }

        public string Cont_fax
        {
            get { return m_cont_fax; }
        }

        public string Cont_email
        {
            get { return m_cont_email; }
        }

        /// <summary>
        /// Backed by ETP_FIRST_PART_BID_DATE, separate from Etp_fp_date, which reads ETP_FP_DATE.
        /// </summary>
        public string Fp_bid_date
        {
            get { return m_fp_bid_date; }
        }

        public string Org_name
        {
            get { return m_org_name; }
        }

        public string SeeDate
        {
            get { return m_see_date; }
        }

        public string DocPlace
        {
            get { return m_doc_place; }
        }

        public string DocOrder
        {
            get { return m_doc_order; }
        }

        public string DocPay
        {
            get { return m_doc_pay; }
        }

        public string OosUrl
        {
            get { return m_oos_url; }
        }

        /// <summary>
        /// конструктор заполняет класс тблицами БД
        /// </summary>
        /// <param name="link"></param>
        public DocumentOrderPb(int link)
        {
            // A link of 0 or less skips all database work and leaves every field null.
            if (link > 0)
            {
                m_link = link.ToString();
                // Loading comes first because FillRequisites reads the DataSet that LoadData
                // fills.
                LoadData();
                FillRequisites();
            }
        }

        /// <summary>
        /// метод загружает данные из БД
        /// </summary>
        private void LoadData()
        {
            // A fresh DataSet on each call, so results from an earlier load are not mixed in.
            ds = new DataSet();
            // The connection string comes from the current UserID.
            SqlConnection conn = new SqlConnection(UserID.Current.ConnectionString);
            try
            {
                SqlParameter param0 = new SqlParameter("@nLink", m_link);
                conn.Open();
                // UserID.ConnStartSQL is run first on the same open connection, so the stored
                // procedure runs after it on that connection.
                SqlCommand cmd0 = new SqlCommand(UserID.ConnStartSQL, conn);
                cmd0.ExecuteNonQuery();
                // Stored procedure call taking a single parameter, @nLink, built from m_link
                // above.
                SqlCommand cmd = new SqlCommand("GZW_SELECT_DOC_ORDER_PB", conn);
                cmd.Parameters.Add(param0);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // The adapter uses the already open connection and leaves it open, which is why
                // Close is called explicitly on both paths.
                da.Fill(ds);
                if (ds != null)
                {
                    // Only the first result table is kept; FillRequisites takes the same table
                    // again.
                    dtHead = ds.Tables[0];
                }
                conn.Close();
            }
            catch (SqlException ex)
            {
                conn.Close();
                // Adds the procedure name, message and line number to HelpLink, prefixed with a
                // <br> break, and then rethrows the same SqlException.
                ex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
                throw ex;
            }
        }

        /// <summary>
        /// метод заполняет переменные класса из таблиц БД
        /// </summary>
        private void FillRequisites()
        {
            try
            {
                // Checks only that the DataSet exists; it does not check that a table or row
                // exists.
                if (ds != null)
                {
                    // The same first table LoadData chose; if the procedure returned no rows,
                    // Rows[0] below throws and the catch block handles it.
                    dtHead = ds.Tables[0];

                    // Each line reads one named column from row 0, so a column missing from the
                    // procedure's result makes the whole fill fail at that line.
                    m_name               = dtHead.Rows[0]["NAME"].ToString();
                    m_place_name         = dtHead.Rows[0]["PLACE_NAME"].ToString();
                    m_place_code         = dtHead.Rows[0]["PLACE_CODE"].ToString();
                    m_summa              = dtHead.Rows[0]["SUMMA"].ToString();
                    m_uchr_name          = dtHead.Rows[0]["UCHR_NAME"].ToString();
                    m_lot_count          = dtHead.Rows[0]["LOT_COUNT"].ToString();
                    m_prod_count         = dtHead.Rows[0]["PROD_COUNT"].ToString();
                    m_prod_place         = dtHead.Rows[0]["PROD_PLACE"].ToString();
                    m_prod_date          = dtHead.Rows[0]["PROD_DATE"].ToString();
                    m_open_bid_date      = dtHead.Rows[0]["OPEN_BID_DATE"].ToString();
                    m_begin_date         = dtHead.Rows[0]["BEGIN_DATE"].ToString();
                    m_end_date           = dtHead.Rows[0]["END_DATE"].ToString();
                    m_cmp_date           = dtHead.Rows[0]["CMP_DATE"].ToString();
                    m_open_place         = dtHead.Rows[0]["OPEN_PLACE"].ToString();
                    m_cmp_place          = dtHead.Rows[0]["CMP_PLACE"].ToString();
                    m_state_name         = dtHead.Rows[0]["STATE_NAME"].ToString();
                    m_operator_info      = dtHead.Rows[0]["OPERATOR_INFO"].ToString();
                    m_site_time_table    = dtHead.Rows[0]["SITE_TIME_TABLE"].ToString();
                    // The result-list count comes from RES_LIST_COUNT, without the ORD prefix used
                    // by the field.
                    m_ord_res_list_count = dtHead.Rows[0]["RES_LIST_COUNT"].ToString();
                    m_place_bid          = dtHead.Rows[0]["PLACE_BID"].ToString();
                    m_ord_reg_number     = dtHead.Rows[0]["REG_NUMBER"].ToString();
                    m_pub_date           = dtHead.Rows[0]["PUB_DATE"].ToString();
                    m_is_e_begin         = dtHead.Rows[0]["IS_EAUCTION_BEGIN"].ToString();
                    m_common_table_head  = dtHead.Rows[0]["COMMON_TABLE_HEAD"].ToString();
                    m_base_req           = dtHead.Rows[0]["BASE_REQ"].ToString();
                    m_pay_prod           = dtHead.Rows[0]["PAY_PROD"].ToString();
                    m_etype              = dtHead.Rows[0]["ETYPE"].ToString();
                    m_etp_id             = dtHead.Rows[0]["ETP_LINK"].ToString();
                    m_etp_url            = dtHead.Rows[0]["ETP_URL"].ToString();
                    m_etp_fp_date        = dtHead.Rows[0]["ETP_FP_DATE"].ToString();
                    m_etp_bid_a_sum      = dtHead.Rows[0]["BID_A_SUM"].ToString();
                    m_etp_industries     = dtHead.Rows[0]["ETP_INDUSTRIES"].ToString();
                    m_etp_okdp           = dtHead.Rows[0]["ETP_OKPD"].ToString();
                    m_price_form         = dtHead.Rows[0]["PRICE_FORM"].ToString();
                    m_kol_prod           = dtHead.Rows[0]["KOL_PROD"].ToString();
                    m_contr_term         = dtHead.Rows[0]["CONTRACT_TERM"].ToString();
                    m_cont_adr           = dtHead.Rows[0]["CONT_ADRESS"].ToString();
                    m_cont_post_adr      = dtHead.Rows[0]["CONT_POST_ADRESS"].ToString();
                    m_cont_fio           = dtHead.Rows[0]["CONT_FIO"].ToString();
                    m_cont_phone         = dtHead.Rows[0]["CONT_PHONE"].ToString();
                    m_cont_fax           = dtHead.Rows[0]["CONT_FAX"].ToString();
                    m_cont_email         = dtHead.Rows[0]["CONT_EMAIL"].ToString();
                    m_fp_bid_date        = dtHead.Rows[0]["ETP_FIRST_PART_BID_DATE"].ToString();
                    m_org_name           = dtHead.Rows[0]["ORG_NAME"].ToString();
                    m_see_date           = dtHead.Rows[0]["SEE_DATE"].ToString();
                    // These three column names are mixed case, unlike the upper-case names above.
                    m_doc_place          = dtHead.Rows[0]["DocPlace"].ToString();
                    m_doc_order          = dtHead.Rows[0]["DocOrder"].ToString();
                    m_doc_pay            = dtHead.Rows[0]["DocPay"].ToString();
                    m_oos_url            = dtHead.Rows[0]["OOS_URL"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the fill, such as a missing row or column, has this text
                // about getting the order document's requisites appended to HelpLink, and the
                // exception is then rethrown.
                ex.HelpLink += string.Format("<br> Ошибка получения реквизитов документа Размещение Заказа [{0}]", ex.Message);
                throw ex;
            }
        }
    }
    #endregion DocumentOrderPb
}
