/*
 * Numbers purchase states explicitly from 1, so the default value 0 matches no member.
 */
namespace LanvoNo.Procurement.Data {
	public enum PurchaseStatus {
		Active = 1,
		Completed = 2,
		NotCompleted = 3,
		Canceled = 4,
	}
}
