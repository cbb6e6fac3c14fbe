/*
 * Represents a quotation bid document built on the shared DocumentObject base with the
 * DOCUMENTS_GZW_BID class code. The link constructor lets the base load the header table. It then
 * copies the seller, comment, pass flag, presence, price, rank, rejection reasons and base date
 * from the header's first row. The static list helpers hand the class code and this type to the
 * base list methods.
 */
using System;
using System.Collections;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	/// <summary>
	/// Документ "Котировочная заявка"
	/// </summary>
	public class DocumentBid : DocumentObject
	{
		private string m_comment;
		private bool m_passed;
		private string m_presence;
		private double m_price;
		private int m_rank;
		private string m_rejectionReasons;


		/// <summary>
		/// Fields are filled only when the link is positive and the base left a header with at
		/// least one row; otherwise they stay null, 0 or false.
		/// </summary>
		public DocumentBid(int link) : base("DOCUMENTS_GZW_BID", link)
		{
			if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
			{
				// The seller column names come from the base's alias properties, not from literals
				// in this class.
				m_sellerLink = ProcurementUtil.IntFromValue(m_headerTable.Rows[0][SellerLinkFieldAlias]);
				m_sellerName = m_headerTable.Rows[0][SellerNameFieldAlias].ToString();
				m_comment = m_headerTable.Rows[0]["COMMENT"].ToString();
				m_passed = ProcurementUtil.BoolFromValue(m_headerTable.Rows[0]["PASSED"]);
				m_presence = m_headerTable.Rows[0]["PRESENT"].ToString();
				m_price = ProcurementUtil.DoubleFromValue(m_headerTable.Rows[0]["SUMMA"]);
				// Rank is read from the ORDERS column; rejection reasons come from REASON.
				m_rank = ProcurementUtil.IntFromValue(m_headerTable.Rows[0]["ORDERS"]);
				m_rejectionReasons = m_headerTable.Rows[0]["REASON"].ToString();
				// BaseDateFieldAlias resolves to this class's override, so the base date is read
				// from PLACE_DATE.
				m_baseDate = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][BaseDateFieldAlias]);
			}
		}
		/// <summary>
		/// Passes name, number and date to the base and reads nothing from the header, so the
		/// bid-specific fields keep their defaults.
		/// </summary>
		public DocumentBid(int link, string name, string number, DateTime date) :
			base("DOCUMENTS_GZW_BID", link, name, number, date)
		{
		}
		/// <summary>
		/// доступные заявки по документу закупки
		/// </summary>
		/// <param name="baseLink">связь на документ закупки</param>
		/// <returns>ArrayList</returns>
		public static ArrayList GetListByBaseLink(int baseLink)
		{
			// Asks the base for bids tied to one purchase document, passing false as the final
			// flag.
			return GetListByBaseLink("DOCUMENTS_GZW_BID", baseLink, typeof(DocumentBid), false);
		}
		/// <summary>
		/// список заявок и связанных документов, созданных заказчиком для поставщика 
		/// </summary>
		/// <param name="corrLink">связь на поставщика</param>
		/// <returns>ArrayList</returns>
		public static ArrayList GetListBySeller(int corrLink)
		{
			// Lists bids by counterparty link and passes true and false as the two trailing flags
			// of the base method.
			return GetListByCorrLink("DOCUMENTS_GZW_BID", corrLink, typeof(DocumentBid),true,false);
		}
		#region IDocumentBase members
		public override string ClassCode { get { return "DOCUMENTS_GZW_BID"; }}
		/// <summary>
		/// Both the first-date and last-date aliases point to the single DATE column.
		/// </summary>
		public override string DateFirstFieldAlias { get { return "DATE"; }}
		public override string DateLastFieldAlias { get { return "DATE"; }}
		public override string BaseLinkFieldAlias { get { return "PLACE"; } }
		public override string BaseNameFieldAlias { get { return "PLACE_NAME"; } }
		public override string BaseDateFieldAlias { get { return "PLACE_DATE"; } }

		#endregion
		public string Comment { get { return m_comment;}}
		public bool Passed { get { return m_passed;}}
		public string Presence { get { return m_presence;}}
		public double Price { get { return m_price;}}
		public int Rank { get { return m_rank;}}
		public string RejectionReasons { get { return m_rejectionReasons;}}

	}
}
