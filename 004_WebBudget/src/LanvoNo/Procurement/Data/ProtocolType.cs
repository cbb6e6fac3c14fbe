/*
 * Numbers protocol kinds explicitly from 1, covering tender, auction, quotation and preselection
 * protocols.
 */
namespace LanvoNo.Procurement.Data {
	public enum ProtocolType {
		TenderUnsealingProtocol = 1,
		TenderExaminationProtocol = 2,
		TenderRankingProtocol = 3,
		AuctionExaminationProtocol = 4,
		AuctionProtocol = 5,
		EAuctionProtocol = 6,
		QuotationProtocol = 7,
		PreselectionProtocol = 8,
	}
}
