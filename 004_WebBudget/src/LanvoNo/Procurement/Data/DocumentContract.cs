/*
 * Wraps one contract document of the "DOCUMENTS_GOS_ZAKAZ" class on top of DocumentObject. The
 * overridden alias properties give the base class the column names that hold the dates, numbers,
 * base order, buyer and total. The link-only constructor lets the base load the document, then
 * copies protocol, source, base date and seller values from the first rows of the header and r4
 * tables. FillItemRequisites turns r3 rows into item arrays, and the static list methods pass this
 * class code and type to the shared base lookups.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using AllabexProcurementUtil;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
    /// <summary>
    /// Summary description for DocumentContract
    /// </summary>
    public class DocumentContract: DocumentObject
    {
        #region Fields
        /// <summary>
        /// Every constructor and every static lookup passes this code to the base, so all of them
        /// address the same document class.
        /// </summary>
        private const string classCode = "DOCUMENTS_GOS_ZAKAZ";

        private string m_numberBuyer;
        private string m_protocolNumber;
        private string m_source;

        #endregion
        #region Properties
        public override string ClassCode
        {
            get { return classCode; }
        }
        public override string DateFirstFieldAlias
        {
            get { return "DATE"; }
        }
        public override string DateLastFieldAlias
        {
            get { return "DATE_ISP"; }
        }
        public override string NumberFieldAlias
        {
            get { return "NUMBER"; }

        }
        public override string RegNumFieldAlias
        {
            get { return "NUM_REESTR"; }
        }
        public override string BaseLinkFieldAlias
        {
            get { return "ORDER_LINK"; }
        }
        public override string BaseNameFieldAlias
        {
            get { return "ORDER_NAME"; }
        }
        public override string BaseDateFieldAlias
        {
            get { return "ORDER_DATE"; }
        }

        public override string BuyerLinkFieldAlias
        {
            get { return "UCHR"; }
        }
        public override string BuyerNameFieldAlias
        {
            get { return "UCHR_SNAME"; }
        }
        public override string SumFieldAlias
        {
            get
            {
                return "SUMMA_ALL";
            }
        }

        public string NumberBuyer
        {
            get { return m_regNumber; }
        }
        public string ProtocolNumber
        {
            get { return m_protocolNumber; }
        }
        public string Source
        {
            get { return m_source; }
        }

        #endregion
        #region Ctor
        /// <summary>
        /// The extra fields are read only when link is positive and the header table has at least
        /// one row; otherwise they keep their defaults (null strings). Only row 0 is read, so any
        /// further header rows are ignored.
        /// </summary>
        public DocumentContract(int link) :
            base(classCode, link)
        {
            if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
            {
                m_protocolNumber = m_headerTable.Rows[0]["OPIS_DOC"].ToString();
                m_source = m_headerTable.Rows[0]["SF1_SNAME"].ToString();
                // Reads through the BaseDateFieldAlias override, so the column is "ORDER_DATE";
                // changing that alias also changes this read.
                m_baseDate = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][this.BaseDateFieldAlias]);
                // Seller link and name come from the first r4 row only. They stay unset when that
                // table is null or empty, even if the header values were read.
                if (m_r4Table != null && m_r4Table.Rows.Count > 0)
                {
                    m_sellerLink = ProcurementUtil.IntFromValue(m_r4Table.Rows[0]["POST"]);
					m_sellerName = m_r4Table.Rows[0]["POST_SNAME"].ToString();
                }
            }
        }
        /// <summary>
        /// Используется для документов департмамента
        /// </summary>
        /// <param name="link"></param>
        /// <param name="name"></param>
        /// <param name="number"></param>
        /// <param name="date"></param>
        public DocumentContract(int link,
            string name,
            string number,
            DateTime date) :
            base(classCode, link, name, number , date)
        {
        }

        /// <summary>
        /// Используется для публичных документов
        /// </summary>
        /// <param name="link"></param>
        /// <param name="name"></param>
        /// <param name="number"></param>
        /// <param name="reestrNumber"></param>
        /// <param name="date"></param>
        public DocumentContract(int link,
           string name,
           string number,
            string reestrNumber,
          string buyerName,
          string procurementMethod,
           DateTime date) :
            base(classCode, link, name, number, date)
        {
            // Assigned after the base constructor returns, so these values replace anything the
            // base put in these fields.
            m_buyerName = buyerName;
            m_reestrNumber = reestrNumber;
        }
        #endregion 
        #region Methods
        /// <summary>
        /// Builds eight parallel arrays with one slot per r3 row, so index i in every array
        /// describes the same item line. An empty table yields zero-length arrays, and a null table
        /// leaves the arrays as they were.
        /// </summary>
        protected override void FillItemRequisites()
        {
            if (m_r3Table != null)
            {
                int size = m_r3Table.Rows.Count;
                m_itemCodes = new string[size];
                m_itemCounts = new float[size];
                m_itemLineLinks = new int[size];
                m_itemLinks = new int[size];
                m_itemNames = new string[size];
                m_itemPrices = new double[size];
                m_itemTotals = new double[size];
                m_itemUnitNames = new string[size];
                for (int i = 0; i < size; i++)
                {
                    m_itemCodes[i] = m_r3Table.Rows[i]["PROD_CODE"].ToString();
                    // Numeric columns go through the ProcurementUtil conversion helpers, while
                    // text columns use ToString, which turns a DBNull into an empty string.
                    m_itemCounts[i] = LanvoNo.Procurement.Util.ProcurementUtil.FloatFromValue(m_r3Table.Rows[i]["KOL"]);
                    m_itemLineLinks[i] = LanvoNo.Procurement.Util.ProcurementUtil.IntFromValue(m_r3Table.Rows[i]["LINK"]);
                    m_itemLinks[i] = ProcurementUtil.IntFromValue(m_r3Table.Rows[i]["PROD"]);
                    m_itemNames[i] = m_r3Table.Rows[i]["PROD_NAME"].ToString();
                    m_itemPrices[i] = ProcurementUtil.DoubleFromValue(m_r3Table.Rows[i]["CENA"]);
                    m_itemTotals[i] = ProcurementUtil.DoubleFromValue(m_r3Table.Rows[i]["SUMMA"]);
                    m_itemUnitNames[i] = m_r3Table.Rows[i]["EDIZM_CODE"].ToString();
                }
            }
        }
        /// <summary>
        /// Delegates to the base lookup with this class code and this type and returns its
        /// ArrayList unchanged.
        /// </summary>
        public static ArrayList GetListByBaseLink(int baseLink)
        {
            return GetListByBaseLink(
                classCode,
                baseLink,
                typeof(DocumentContract), true);
        }
        public static ArrayList GetListByBuyer(int corrLink)
        {
            return GetListByCorrLink(
                classCode,
                corrLink,
                typeof(DocumentContract), true, true);
        }
        /// <summary>
        /// The only difference from GetListByBuyer is the last flag passed to GetListByCorrLink:
        /// false here, true there.
        /// </summary>
        public static ArrayList GetListBySeller(int corrLink)
        {
            return GetListByCorrLink(
                classCode,
                corrLink,
                typeof(DocumentContract), true, false);
        }
        #endregion
    }
}
