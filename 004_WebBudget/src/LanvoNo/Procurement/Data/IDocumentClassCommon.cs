/*
 * Describes a document class to callers that query and list its documents without knowing its
 * layout. String properties name the fields for header, buyer, seller, base-document and
 * product-line data, and further properties expose one document's own values. GetWhereClause
 * overloads return a string built from a name, a date range, or field codes with values.
 * Implementations supply every member, and the interface fixes no order of calls.
 */
using System;

namespace LanvoNo.Procurement.Data {
	public interface IDocumentClassCommon {
		string ClassCode { get; }
		string ClassName { get; }
		string DateFirstFieldAlias { get; }
		string DateLastFieldAlias { get; }
		string NumberFieldAlias { get; }
		string DateFieldAlias { get; }
		string NameFieldAlias { get; }
		string BuyerLinkFieldAlias { get; }
		string BuyerNameFieldAlias { get; }
		string BuyerFullNameFieldAlias { get; }
		string SellerLinkFieldAlias { get; }
		string SellerNameFieldAlias { get; }
		string SumFieldAlias { get; }
		string RegNumFieldAlias { get; }
		string BaseLinkFieldAlias { get; }
		string BaseNameFieldAlias { get; }
		string BaseDateFieldAlias { get; }
		string ProdCodeFieldAlias { get; }
		string ProdCountFieldAlias { get; }
		string ProdLineLinkFieldAlias { get; }
		string ProdLinkFieldAlias { get; }
		string ProdNameFieldAlias { get; }
		string ProdPriceFieldAlias { get; }
		string ProdSumFieldAlias { get; }
		string ProdUnitFieldAlias { get; }
		/// <summary>
		/// From here the properties hold values of one document, unlike the alias properties above,
		/// which only name fields.
		/// </summary>
		int Link { get; }
		DateTime DocumentDate { get; }
		string DocumentNumber { get; }
		string DocumentName { get; }
		string BuyerName { get; }
		DateTime DateFirst { get; }
		DateTime DateLast { get; }
		/// <summary>
		/// The overloads differ in the inputs they take; those with likeSearch take a flag that the
		/// shorter forms leave unstated.
		/// </summary>
		string GetWhereClause(string name, bool nameIsNumber);
		string GetWhereClause(string name, bool nameIsNumber, bool likeSearch);
		string GetWhereClause(string name, bool nameIsNumber, DateTime date);
		string GetWhereClause(string name, bool nameIsNumber, DateTime date, bool likeSearch);
		string GetWhereClause(DateTime firstDate, DateTime lastDate);
		string GetWhereClause(string fieldCode, object value);
		string GetWhereClause(string fieldCode, object value, bool likeSearch);
		/// <summary>
		/// The array forms take several field codes or several values in one call, instead of a
		/// single pair.
		/// </summary>
		string GetWhereClause(string[] fieldCodes, object[] values);
		string GetWhereClause(string[] fieldCodes, object[] values, bool likeSearch);
		string GetWhereClause(string fieldCode, object[] values);
		string GetWhereClause(string fieldCode, object[] values, bool likeSearch);
		string ListItemTitle { get; }
		string ListItemDescription { get; }
		string ListItemComment { get; }
		string ListItemUrl { get; }
	}
}
