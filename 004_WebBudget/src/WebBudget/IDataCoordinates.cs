/*
 * Exposes an alias together with two field names: a key field and a data field.
 */
namespace WebBudget {
	public interface IDataCoordinates {
		string Alias { get; }
		string FieldKey { get; }
		string FieldData { get; }
	}
}
