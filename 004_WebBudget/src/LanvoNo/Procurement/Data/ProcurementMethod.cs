namespace LanvoNo.Procurement.Data {
	/// <summary>
	/// Numeric values are explicit, so members keep their values if reordered; the methods start at 1, Empty (0) is none chosen.
	/// </summary>
	public enum ProcurementMethod {
		Empty = 0,
		PublicTender = 1,
		PrivateTender = 2,
		PublicAuction = 3,
		PrivateAuction = 4,
		EPublicAuction = 5,
		RequestQuotation = 6,
		SupplierPreselection = 7,
		UrgentRequestQuotation = 8,
		SingleSupplier = 9,
		StockExchange = 10,
	}
}
