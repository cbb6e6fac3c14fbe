/*
 * Represents a protocol document on the DocumentObject base with class code
 * DOCUMENTS_GZW_PROTOCOL. The link constructor reads the type name, committee, note, base date and
 * publication date from the header's first row. It then builds the lot list: it loads every lot of
 * the base purchase document and keeps only those whose links appear in the LOT column of
 * m_r1Table. Item arrays are cleared by an override. The static overloads list protocols by base
 * document, optionally filtered by published flag and lot.
 */
using System;
using System.Data;
using System.Collections;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	/// <summary>
	/// Документ "Протокол"
	/// </summary>
	public class DocumentProtocol : DocumentObject
	{
		private string m_protocolTypeName;
		private string m_committee;
		private string m_comment;
		private string m_lotNumbers;
		private string m_date_pub;
		/// <summary>
		/// Filled by SetLots in the link constructor and set to an empty list by the name/number
		/// constructor. It stays null when the link constructor loads nothing.
		/// </summary>
		private ArrayList m_lots = null;
		private ArrayList m_Lots;
		private bool m_lotsLoaded;

		public string DatePub
		{
			get { return m_date_pub; }
		}

		public DocumentProtocol(int link) : base("DOCUMENTS_GZW_PROTOCOL", link)
		{
			// Header fields and lots are set only for a positive link with a non-empty header
			// table.
			if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
			{
				// Removes every "/1" in the number, not only a trailing one; for example "12/1"
				// becomes "12".
				m_documentNumber = m_documentNumber.Replace("/1", "");
				m_protocolTypeName = m_headerTable.Rows[0]["TYPE_NAME"].ToString();
				m_committee = m_headerTable.Rows[0]["COMMITTEE"].ToString();
				m_comment = m_headerTable.Rows[0]["NOTE"].ToString();
				m_baseDate = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][BaseDateFieldAlias]);
				m_date_pub = m_headerTable.Rows[0]["DATE_PUBLIC"].ToString();
				// SetLots runs after the header fields because it depends on m_baseLink and
				// m_r1Table.
				SetLots();
			}

		}

		public DocumentProtocol(int link,string name, string number, DateTime date) :
			base("DOCUMENTS_GZW_PROTOCOL", link, name, number, date)
		{
			// This constructor gives Lots an empty list instead of null.
			m_lots = new ArrayList();
		}
		#region overrides
		/// <summary>
		/// Clears every item array, so the protocol exposes no item lines whatever the base would
		/// otherwise fill.
		/// </summary>
		protected override void FillItemRequisites()
		{
			m_itemCodes = null;
			m_itemCounts = null;
			m_itemLineLinks = null;
			m_itemLinks = null;
			m_itemNames = null;
			m_itemPrices = null;
			m_itemTotals = null;
			m_itemUnitNames = null;
		}

		public override string ClassCode { get { return "DOCUMENTS_GZW_PROTOCOL"; }}
		public override string DateFirstFieldAlias { get { return "DATE"; }}
		public override string DateLastFieldAlias { get { return "DATE"; }}
		public override string BaseLinkFieldAlias { get { return "PLACE"; } }
		public override string BaseNameFieldAlias { get { return "PLACE_NAME"; } }
		public override string BaseDateFieldAlias { get { return "PLACE_DATE"; } }
		/// <summary>
		/// список протоколов, созданных по документу закупки
		/// </summary>
		/// <param name="baseLink">связь на документ закупки</param>
		/// <returns>ArrayList</returns>
		public static ArrayList GetListByBaseLink(int baseLink)
		{
			return GetListByBaseLink("DOCUMENTS_GZW_PROTOCOL", baseLink, typeof(DocumentProtocol), false);
		}
		/// <summary>
		/// Same as the one-argument overload, but it also passes the published flag through to the
		/// base.
		/// </summary>
		public static ArrayList GetListByBaseLink(int baseLink, bool published)
		{
			return GetListByBaseLink("DOCUMENTS_GZW_PROTOCOL", baseLink, typeof(DocumentProtocol), false, published);
		}
        /// <summary>
        /// Adds a lot link to the filter, so the base can narrow the protocols to a single lot.
        /// </summary>
        public static ArrayList GetListByBaseLink(int baseLink, int lotLink,  bool published)
        {
            return GetListByBaseLink("DOCUMENTS_GZW_PROTOCOL", baseLink, typeof(DocumentProtocol), false, lotLink, published);
        }

		#endregion
		#region static members
		/// <summary>
		/// Collects the LOT value of every row as an int, in row order; an empty table gives an
		/// empty list.
		/// </summary>
		protected static ArrayList GetLotsLink(DataTable dt)
		{
			ArrayList result = new ArrayList();
			for (int i = 0; i < dt.Rows.Count; i++)
				result.Add(Convert.ToInt32(dt.Rows[i]["LOT"]));
			return result;
		}
		#endregion
		/// <summary>
		/// Guarded by m_lotsLoaded, so a repeated call leaves the list unchanged until ResetLists
		/// clears the flag.
		/// </summary>
		private void SetLots()
		{
			if (!m_lotsLoaded)
			{
				// Starts from all lots of the purchase document that this protocol is based on.
				m_lots = DocumentLot.GetListByBaseLink(m_baseLink);
				ArrayList lotsLink = GetLotsLink(m_r1Table);
				// Removals happen on a copy because an ArrayList cannot be changed while foreach
				// is walking it.
				ArrayList tmpLots = (ArrayList) m_lots.Clone();			
				foreach (DocumentLot lot in m_lots)
				{
					// IndexOf compares boxed ints by value. For example, with lotsLink [5, 7] and
					// lots with links 5, 6 and 7, only the lot with link 6 is removed.
					if (lotsLink.IndexOf(lot.Link) == -1)
					{
						tmpLots.RemoveAt(tmpLots.IndexOf(lot));
					}
				}
				// The filtered lots are copied back into the same list object, keeping their
				// original order.
				m_lots.Clear();
				m_lots.AddRange(tmpLots);
				m_lotsLoaded = true;
			}
		}
		public string ProtocolTypeName { get { return m_protocolTypeName; }}
		public string Committee { get { return m_committee; }}
		public string LotNumbers { get { return m_lotNumbers; }}
		public string Comment { get { return m_comment; }}
		/// <summary>
		/// Clears the load flag so that a later SetLots call rebuilds the list instead of keeping
		/// the current one.
		/// </summary>
		public void ResetLists()
		{
			m_lotsLoaded = false;
		}
		public ArrayList Lots
		{
			get { return m_lots; }
		}
	}
}
