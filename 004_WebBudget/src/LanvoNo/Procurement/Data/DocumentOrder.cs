/*
 * Represents an order-placement document of class DOCUMENTS_GZW_ORDER on top of DocumentObject.
 * The single-link constructor reads the header, r1, r5 and r6 tables held by the base class and
 * copies their first-row columns into string and number fields. The other constructors take ready
 * values for list rows and read no table. Overrides supply the base's column aliases and its
 * header and item fill hooks. Static helpers ask the base for lists of orders by base link, buyer
 * or seller. Related lots, queries, protocols and contracts load lazily per instance and stay
 * cached until ResetLists.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

using WebBudget;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	// DocumentOrder - "Размещение заказа"
	public class DocumentOrder : DocumentObject
	{
		/// <summary>
		/// Lot link and lot number for each r1 row, index-aligned with the item arrays. They stay
		/// null when r1 is empty or when the object came from a list constructor.
		/// </summary>
		private int[] m_itemLotLinks;
		private string[] m_itemLotNames;

		/// <summary>
		/// Each related list pairs with a loaded flag. The getter reloads while the flag is false,
		/// so the empty ArrayLists made in the list constructors are replaced on first access.
		/// </summary>
		private ArrayList m_lots;
		private bool m_lotsLoaded;

		private ArrayList m_queries;
		private bool m_queriesLoaded;

		private ArrayList m_protocols;
		private bool m_protocolsLoaded;

		private ArrayList m_contracts;
		private bool m_contractsLoaded;

		private ProcurementMethod m_procurementMethod;
		private string m_procurementMethodName;

		private string m_auctionStep;
		private string m_startDate;
		private string m_startPrice;
		private string m_clickCount;
		private string m_tradeLinks;
		private string m_ordLinksName;
		private string m_isChange;
		private string m_quoteDate;
		private string m_isTb;
		private string m_lotCount;
		private string m_beginDate;
		/// <summary>
		/// Public fields, also exposed through SeeDate, CmpDate and BeginBidDate; only the long
		/// list constructor sets them.
		/// </summary>
		public string m_seeDate;
		public string m_cmp_Date;
		public string m_begin_bid_Date;
		private string m_endDate;
		private string m_prodCount;
		private string m_rowNum ;
		private double m_bidAssuranceSize;
		private string m_bidAssuranceTerms;
		private string m_bidElectronicSite;
		private string m_bidPlace;
		private string m_bidTerms;
		private double m_contractAssuranceSize;
		private string m_contractAssuranceTerms;
		private string m_destination;
		private string m_destinationDate;
		private string m_documentationTerms;
		private string m_documentationPaymentTerms;
		private string m_examinationDate;
		private string m_examinationTerms;
		private string m_cmpDate;
		private string m_cmpPlace;
		private string m_openDate;
		private string m_openPlace;
		private string m_methodCode;
		private string m_invalidPreferences;
		private string m_paymentTerms;
		private string m_penitentiariesPreferences;
		private string m_period;
		private string m_requirements;
		private string m_rules;
		private string m_smallBusinessPreferences;
		private string m_source;
		private string m_state;
		private string m_unsealDate;
		private string m_unsealTerms;
		private string m_ord_lot_count;
		private string m_ord_prod_count;

		private string m_ord_date_begin;
		private string m_ord_date_start;
		private string m_ord_start_price;
		private string m_ord_res_list_count;

		public ProcurementMethod ProcurementMethod
		{ get { return m_procurementMethod; } }

		public string ProcurementMethodName
		{ get { return m_procurementMethodName; } }


		public string OrdLotCount
		{ get { return m_ord_lot_count; } }

		public string OrdProdCount
		{ get { return m_ord_prod_count; } }

		public string OrdDateBegin
		{ get { return m_ord_date_begin; } }

		public string OrdDateStart
		{ get { return m_ord_date_start; } }

		public string OrdStartPrice
		{ get { return m_ord_start_price; } }

		/// <summary>
		/// Converts on every read. A null string, as left by the shorter constructors, gives 0,
		/// while an empty string from a DBNull column makes Convert.ToInt32 throw FormatException.
		/// </summary>
		public int OrdResListCount
		{ get { return Convert.ToInt32(m_ord_res_list_count); } }

		public string ProcurementState
		{ get { return m_state; } }


		public DocumentOrder(int link)
			: base("DOCUMENTS_GZW_ORDER", link)
		{
			// Set before the guard, so a zero link or an empty header still reports the Empty
			// method.
			m_procurementMethod = ProcurementMethod.Empty;

			// Only a positive link with a non-empty header table fills the fields; otherwise they
			// stay null or zero. The guard checks the header alone, so r5 and r6 must each hold a
			// row whenever the header does.
			if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
			{
				// Поля
				m_beginDate = m_headerTable.Rows[0]["DATE_BEGIN_FORMATTED"].ToString();
				m_endDate = m_headerTable.Rows[0]["DATE_END_FORMATTED"].ToString();

				m_auctionStep = m_r5Table.Rows[0]["AUCT_STEP"].ToString();
				m_bidAssuranceSize = ProcurementUtil.DoubleFromValue(m_r5Table.Rows[0]["BID_A_SUM"]);
				m_bidAssuranceTerms = m_r5Table.Rows[0]["BID_A_ORD"].ToString();
				m_bidElectronicSite = m_r5Table.Rows[0]["BID_SITE"].ToString();
				m_bidPlace = m_r5Table.Rows[0]["BID_PLACE"].ToString();
				m_bidTerms = m_r5Table.Rows[0]["BID_ORDER"].ToString();
				m_contractAssuranceSize = ProcurementUtil.DoubleFromValue(m_r5Table.Rows[0]["CNT_AS_SUM"]);
				m_contractAssuranceTerms = m_r5Table.Rows[0]["CNT_AS_ORD"].ToString();
				m_destination = m_r5Table.Rows[0]["PROD_PLACE"].ToString();
				m_destinationDate = m_r5Table.Rows[0]["PROD_TERM"].ToString();
				// The documentation place, comparison date and comparison place are read from r6;
				// the other bid terms are read from r5.
				m_documentationTerms = m_r6Table.Rows[0]["DOC_PLACE"].ToString();
				m_documentationPaymentTerms = m_r5Table.Rows[0]["DOC_PAY"].ToString();
				m_examinationDate = m_r5Table.Rows[0]["BID_S_DATE"].ToString();
				m_examinationTerms = m_r5Table.Rows[0]["BID_S_ORD"].ToString();
				m_cmpDate = m_r6Table.Rows[0]["BID_CMP_DATE_FORMATTED"].ToString();
				m_cmpPlace = m_r6Table.Rows[0]["BID_CMP_ORD"].ToString();
				m_openDate = m_r5Table.Rows[0]["OPEN_DATE"].ToString();
				m_openPlace = m_r5Table.Rows[0]["OPEN_PLACE"].ToString();
				m_methodCode = m_headerTable.Rows[0]["PLACE_CODE"].ToString();
				m_invalidPreferences = m_r5Table.Rows[0]["PREF_INV"].ToString();
				m_paymentTerms = m_r5Table.Rows[0]["PROD_PAY"].ToString();
				m_penitentiariesPreferences = m_r5Table.Rows[0]["PREF_CRIM"].ToString();
				m_requirements = m_r5Table.Rows[0]["BASE_REQ"].ToString();
				m_rules = m_r5Table.Rows[0]["BID_RATE"].ToString();
				m_smallBusinessPreferences = m_r5Table.Rows[0]["PREF_BUS"].ToString();
				m_source = m_headerTable.Rows[0]["SF1_SNAME"].ToString();
				m_state = m_headerTable.Rows[0]["STATE"].ToString();
				// Unseal date and terms reread OPEN_DATE and OPEN_PLACE, so for objects built here
				// UnsealDate equals BidOpenDate and UnsealTerms equals BidOpenPlace.
				m_unsealDate = m_r5Table.Rows[0]["OPEN_DATE"].ToString();
				m_unsealTerms = m_r5Table.Rows[0]["OPEN_PLACE"].ToString();

				m_ord_lot_count = m_headerTable.Rows[0]["ORD_LOT_COUNT"].ToString();
				m_ord_prod_count = m_headerTable.Rows[0]["ORD_PROD_COUNT"].ToString();
				m_ord_date_begin = m_headerTable.Rows[0]["ORD_DATE_BEGIN"].ToString();
				m_ord_date_start = m_headerTable.Rows[0]["ORD_DATE_START"].ToString();
				m_ord_start_price = m_headerTable.Rows[0]["ORD_START_PRICE"].ToString();
				// Kept as text; OrdResListCount converts it on each read.
				m_ord_res_list_count = m_headerTable.Rows[0]["ORD_RES_LIST_COUNT"].ToString();

				// Unlike FillItemRequisites, the lot arrays are created only when r1 has rows, so
				// ItemLotLinks can be null rather than empty.
				if (m_r1Table != null && m_r1Table.Rows.Count > 0)
				{
					// Строки таблицы
					int rowCount = m_r1Table.Rows.Count;

					m_itemLotLinks = new int[rowCount];
					m_itemLotNames = new string[rowCount];

					for (int i = 0; i < rowCount; i++)
					{
						m_itemLotLinks[i] = ProcurementUtil.IntFromValue(m_r1Table.Rows[i]["LOT"]);
						m_itemLotNames[i] = m_r1Table.Rows[i]["NUM_LOT"].ToString();
					}
				}
			}
		}


		/// <summary>
		/// Light constructor for list rows: it reads no tables, passes the base requisites on and
		/// creates empty related lists.
		/// </summary>
		public DocumentOrder(int link, string name, string number, DateTime date)
			: base("DOCUMENTS_GZW_ORDER", link, name, number, date)
		{
			m_lots = new ArrayList();
			m_queries = new ArrayList();
			m_protocols = new ArrayList();
			m_contracts = new ArrayList();
		}

		public DocumentOrder(int link, string name, string number, string buyerName, string documentState, string procurementMethod, DateTime StartDate, DateTime date)
			: base("DOCUMENTS_GZW_ORDER", link, name, number, date)
		{
			m_lots = new ArrayList();
			m_queries = new ArrayList();
			m_protocols = new ArrayList();
			m_contracts = new ArrayList();

			m_buyerName = buyerName;
			m_state = documentState;
			m_procurementMethodName = procurementMethod;
			// DateTime.ToString uses the current culture's format, so the StartDate text depends
			// on the server culture.
			m_startDate = StartDate.ToString();

		}

		/// <summary>
		/// Fullest list-row constructor: every display value arrives already formatted as a string
		/// and is stored unchanged. Table-backed fields such as the bid terms stay null.
		/// </summary>
		public DocumentOrder(int link, string name, string number, string buyerName, string documentState, string procurementMethod, string StartDate, 
			string beginDate, string endDate, DateTime date, string lotCount, string prodCount, string startPrice, string clickCount, string tradeLinks, 
			string ordLinksName, string isChange, string isTb, string quoteDate, string seeDate, string cmpDate, string beginBidDate)
			: base("DOCUMENTS_GZW_ORDER", link, name, number, date)
		{
			m_lots = new ArrayList();
			m_queries = new ArrayList();
			m_protocols = new ArrayList();
			m_contracts = new ArrayList();

			m_buyerName = buyerName;
			m_state = documentState;
			m_procurementMethodName = procurementMethod;
			m_startDate = StartDate.ToString();
			m_startPrice = startPrice;
			m_prodCount = prodCount;
			m_lotCount = lotCount;
			m_beginDate = beginDate;
			m_endDate = endDate;
			m_clickCount = clickCount;
			m_tradeLinks = tradeLinks;
			m_ordLinksName = ordLinksName;
			m_isChange = isChange;
			m_isTb = isTb;
			m_quoteDate = quoteDate;
			m_seeDate = seeDate;
			m_cmp_Date = cmpDate;
			m_begin_bid_Date = beginBidDate;
		}



		/// <summary>
		/// Reads the standard requisites from the header's first row, taking column names from this
		/// class's alias properties; for example, DateFirstFieldAlias gives DATE_BEGIN and
		/// BuyerLinkFieldAlias gives UCHR. An absent or empty header leaves the fields untouched.
		/// </summary>
		protected override void FillStandardRequisites()
		{
			if (m_headerTable != null && m_headerTable.Rows.Count > 0)
			{
				m_documentName = m_headerTable.Rows[0][NameFieldAlias].ToString();
				m_documentNumber = m_headerTable.Rows[0][NumberFieldAlias].ToString();
				m_documentDate = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][DateFieldAlias]);

				m_dateFirst = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][DateFirstFieldAlias]);
				m_dateLast = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][DateLastFieldAlias]);
				m_buyerLink = ProcurementUtil.IntFromValue(m_headerTable.Rows[0][BuyerLinkFieldAlias]);
				m_buyerName = m_headerTable.Rows[0][BuyerNameFieldAlias].ToString();
				m_buyerFullName = m_headerTable.Rows[0][BuyerFullNameFieldAlias].ToString();
				m_totalSum = ProcurementUtil.DoubleFromValue(m_headerTable.Rows[0][SumFieldAlias]);
				m_regNumber = m_headerTable.Rows[0][RegNumFieldAlias].ToString();
				m_baseLink = ProcurementUtil.IntFromValue(m_headerTable.Rows[0][BaseLinkFieldAlias]);
				m_baseName = m_headerTable.Rows[0][BaseNameFieldAlias].ToString();
			}
		}



		/// <summary>
		/// Copies every r1 row into the base item arrays, which stay index-aligned: entry i of each
		/// array describes row i. A null r1 leaves the arrays as they were, and an empty one yields
		/// zero-length arrays.
		/// </summary>
		protected override void FillItemRequisites()
		{
			if (m_r1Table != null)
			{
				// Строки таблицы
				int rowCount = m_r1Table.Rows.Count;

				m_itemCodes = new string[rowCount];
				m_itemCounts = new float[rowCount];
				m_itemLineLinks = new int[rowCount];
				m_itemLinks = new int[rowCount];
				m_itemNames = new string[rowCount];
				m_itemPrices = new double[rowCount];
				m_itemTotals = new double[rowCount];
				m_itemUnitNames = new string[rowCount];

				for (int i = 0; i < rowCount; i++)
				{
					m_itemCodes[i] = m_r1Table.Rows[i]["PROD_CODE"].ToString();
					m_itemCounts[i] = ProcurementUtil.FloatFromValue(m_r1Table.Rows[i]["KOL"]);
					m_itemLineLinks[i] = ProcurementUtil.IntFromValue(m_r1Table.Rows[i]["LINK"]);
					m_itemLinks[i] = ProcurementUtil.IntFromValue(m_r1Table.Rows[i]["PROD"]);
					m_itemNames[i] = m_r1Table.Rows[i]["PROD_NAME"].ToString();
					m_itemPrices[i] = ProcurementUtil.DoubleFromValue(m_r1Table.Rows[i]["CENA"]);
					m_itemTotals[i] = ProcurementUtil.DoubleFromValue(m_r1Table.Rows[i]["SUMMA"]);
					m_itemUnitNames[i] = m_r1Table.Rows[i]["EDIZM_CODE"].ToString();
				}
			}
		}

		/// <summary>
		/// Orders attached to one base record; the base helper is told to build them as
		/// DocumentOrder instances.
		/// </summary>
		public static ArrayList GetListByBaseLink(int baseLink)
		{
			return GetListByBaseLink("DOCUMENTS_GZW_ORDER", baseLink, typeof(DocumentOrder), true);
		}

		public static ArrayList GetListByBuyer(int corrLink)
		{
			// The buyer and seller lists call the same base helper and differ only in the last
			// flag: true for the buyer list, false for the seller list.
			return GetListByCorrLink("DOCUMENTS_GZW_ORDER", corrLink, typeof(DocumentOrder), true, true);
		}

		public static ArrayList GetListBySeller(int corrLink)
		{
			return GetListByCorrLink("DOCUMENTS_GZW_ORDER", corrLink, typeof(DocumentOrder), true, false);
		}


		public int[] ItemLotLinks
		{
			get
			{
				return m_itemLotLinks;
			}
		}

		public string[] ItemLotNames
		{
			get
			{
				return m_itemLotNames;
			}
		}


		/// <summary>
		/// Clears only the loaded flags. The cached lists stay in memory until the next getter call
		/// replaces them with a fresh database load.
		/// </summary>
		public void ResetLists()
		{
			m_lotsLoaded = false;
			m_queriesLoaded = false;
			m_protocolsLoaded = false;
			m_contractsLoaded = false;
		}

		/// <summary>
		/// Loaded on first read by this order's link and cached; later reads return the same
		/// ArrayList until ResetLists.
		/// </summary>
		public ArrayList Lots
		{
			get
			{
				if (! m_lotsLoaded)
				{
					m_lots = DocumentLot.GetListByBaseLink(m_link);
					m_lotsLoaded = true;
				}

				return m_lots;
			}
		}

		public ArrayList Queries
		{
			get
			{
				if (! m_queriesLoaded)
				{
					m_queries = DocumentQuery.GetListByBaseLink(m_link);
					m_queriesLoaded = true;
				}

				return m_queries;
			}
		}


		public ArrayList Protocols
		{
			get
			{
				if (! m_protocolsLoaded)
				{
					// Protocols pass an extra true flag to their base-link query, unlike the other
					// three lists.
					m_protocols = DocumentProtocol.GetListByBaseLink(m_link, true);
					m_protocolsLoaded = true;
				}

				return m_protocols;
			}
		}


		public ArrayList Contracts
		{
			get
			{
				if (! m_contractsLoaded)
				{
					m_contracts = DocumentContract.GetListByBaseLink(m_link);
					m_contractsLoaded = true;
				}

				return m_contracts;
			}
		}


		public override string ClassCode
		{
			get { return "DOCUMENTS_GZW_ORDER"; }
		}

		/// <summary>
		/// Column aliases read by FillStandardRequisites to pull the place, dates, buyer, sum and
		/// registration number from the header row.
		/// </summary>
		public override string BaseLinkFieldAlias
		{
			get { return "PLACE"; }
		}

		public override string BaseNameFieldAlias	
		{
			get { return "PLACE_NAME";; }
		}

		public override string BaseDateFieldAlias
		{
			// Any read throws NotImplementedException, so code that needs a base date column must
			// not be used with this document.
			get { throw new NotImplementedException("У документа «Размещение заказа» не реализовано определение даты способа размещения"); }
		}

		public override string DateFirstFieldAlias
		{
			get { return "DATE_BEGIN"; }
		}

		public override string DateLastFieldAlias
		{
			get { return "DATE_END"; }
		}

		public override string BuyerLinkFieldAlias
		{
			get { return "UCHR"; }
		}

		public override string BuyerNameFieldAlias
		{
			get { return "UCHR_SNAME";	}
		}

		public override string SumFieldAlias
		{
			get { return "SUMMA"; }
		}

		public override string RegNumFieldAlias
		{
			get { return "REG_NUMBER"; }
		}

		public string AuctionStep
		{
			get { return m_auctionStep; }
		}

		public double BidAssuranceSize
		{
			get { return m_bidAssuranceSize; }
		}

		public string BidAssuranceTerms
		{
			get { return m_bidAssuranceTerms; }
		}

		public string BidElectronicSite
		{
			get { return m_bidElectronicSite; }
		}

		public string BidPlace
		{
			get { return m_bidPlace; }
		}

		public string BidTerms
		{
			get { return m_bidTerms; }
		}

		public double ContractAssuranceSize
		{
			get { return m_contractAssuranceSize; }
		}

		public string ContractAssuranceTerms
		{
			get { return m_contractAssuranceTerms; }
		}

		public string Destination
		{
			get { return m_destination; }
		}

		public string DestinationDate
		{
			get { return m_destinationDate; }
		}

		public string DocumentationTerms
		{
			get { return m_documentationTerms; }
		}

		public string DocumentationPaymentTerms
		{
			get { return m_documentationPaymentTerms; }
		}

		public string ExaminationDate
		{
			get { return m_examinationDate; }
		}

		public string MethodCode
		{
			get { return m_methodCode; }
		}

		/// <summary>
		/// BidCmpDate comes from r6 on a full load, while CmpDate holds the value passed to the
		/// long list constructor; these are two separate fields.
		/// </summary>
		public string BidCmpDate
		{
			get { return m_cmpDate; }
		}

		public string BidCmpPlace
		{
			get { return m_cmpPlace; }
		}


		public string SeeDate
		{
			get { return m_seeDate; }
		}

		public string CmpDate
		{
			get { return m_cmp_Date; }
		}

		public string BeginBidDate
		{
			get { return m_begin_bid_Date; }
		}

		public string BidOpenDate
		{
			get { return m_openDate; }
		}

		public string BidOpenPlace
		{
			get { return m_openPlace; }
		}

		public string ExaminationTerms
		{
			get { return m_examinationTerms; }
		}

		public string InvalidPreferences
		{
			get { return m_invalidPreferences; }
		}

		public string PaymentTerms
		{
			get { return m_paymentTerms; }
		}

		public string PenitentiariesPreferences
		{
			get { return m_penitentiariesPreferences; }
		}

		public string Period
		{
			get { return m_period; }
		}

		public string Requirements
		{
			get { return m_requirements; }
		}

		public string Rules
		{
			get { return m_rules; }
		}

		public string SmallBusinessPreferences
		{
			get { return m_smallBusinessPreferences; }
		}

		public string Source
		{
			get { return m_source; }
		}

		/// <summary>
		/// Assigning State also changes ProcurementState, since both read m_state.
		/// </summary>
		public string State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public string UnsealDate
		{
			get { return m_unsealDate; }
		}

		public string StartDate
		{
			get { return m_startDate; }
		}

		public string StartPrice
		{
			get { return m_startPrice; }
		}

		public string LotCount
		{
			get { return m_lotCount; }
		}

		public string ClickCount
		{
			get { return m_clickCount; }
		}


		public string TradeLinks
		{
			get { return m_tradeLinks; }
		}

		public string OrdLinksName
		{
			get { return m_ordLinksName; }
		}

		public string IsChange
		{
			get { return m_isChange; }
		}


		public string IsTb
		{
			get { return m_isTb; }
		}

		public string QuoteDate
		{
			get { return m_quoteDate; }
		}

		public string ProdCount
		{
			get { return m_prodCount; }
		}

		public string RowNum 
		{
			get { return m_rowNum; }
		}

		public string BeginDate
		{
			get { return m_beginDate; }
		}

		public string EndDate
		{
			get { return m_endDate; }
		}

		public string UnsealTerms
		{
			get { return m_unsealTerms; }
		}


	}
}
