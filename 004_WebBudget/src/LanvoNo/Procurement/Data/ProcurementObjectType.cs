/*
 * Numbers each kind of procurement object, from order to seller, explicitly from 1.
 */
namespace LanvoNo.Procurement.Data {
	public enum ProcurementObjectType {
		Order = 1,
		StateNeed = 2,
		Lot = 3,
		Bid = 4,
		Protocol = 5,
		Contract = 6,
		Buyer = 7,
		Seller = 8,
	}
}
