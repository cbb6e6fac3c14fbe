/*
 * Represents a question sent to the contract service as a document on the DocumentObject base,
 * with class code DOCUMENTS_GZW_QUERY. The link constructor lets the base load the header. It then
 * takes the question, answer, answer author and base date from the header's first row. The static
 * helpers list queries by purchase document or by supplier through the base list methods.
 */
using System;
using System.Collections;
using LanvoNo.Procurement.Util;

namespace LanvoNo.Procurement.Data
{
	/// <summary>
	/// запрос в КС
	/// </summary>
	public class DocumentQuery : DocumentObject, IDocumentClassCommon
	{
		/// <summary>
		/// All three texts stay null unless the link constructor finds a header row.
		/// </summary>
		private string m_question = null;
		private string m_answer = null;
		private string m_answerAuthor = null;

		public string Question { get { return m_question;}}
		public string Answer { get { return m_answer;}}
		public string AnswerAuthor { get { return m_answerAuthor;}}
		/// <summary>
		/// Запрос в КС
		/// </summary>
		/// <param name="link">LINK запроса</param>
		public DocumentQuery(int link) : base("DOCUMENTS_GZW_QUERY", link)
		{
			if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
			{
				m_question = m_headerTable.Rows[0]["QUERY"].ToString();
				// The answer text is stored in the NAME column, while the question comes from
				// QUERY.
				m_answer = m_headerTable.Rows[0]["NAME"].ToString();
				m_answerAuthor = m_headerTable.Rows[0]["AUTHOR"].ToString();
				// Uses the PLACE_DATE alias defined below.
				m_baseDate = ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][BaseDateFieldAlias]);
			}
		}
		/// <summary>
		/// Passes name, number and date to the base only, so Question, Answer and AnswerAuthor stay
		/// null.
		/// </summary>
		public DocumentQuery(int link, string name, string number, DateTime date) :
			base("DOCUMENTS_GZW_QUERY", link, name, number, date)
		{
		}

		#region Overrides of  BaseDocument

		/// <summary>
		/// The base link, name and date aliases map to the PLACE columns, the same mapping that the
		/// bid and protocol documents use.
		/// </summary>
		public override string BaseDateFieldAlias { get { return "PLACE_DATE"; }}
		public override string BaseLinkFieldAlias { get { return "PLACE"; }}
		public override string BaseNameFieldAlias { get { return "PLACE_NAME"; }}
		public override string ClassCode { get { return "DOCUMENTS_GZW_QUERY"; }}
		public override string DateFirstFieldAlias { get { return "DATE"; }}
		public override string DateLastFieldAlias { get { return "DATE"; }}
		/// <summary>
		/// доступные запросы закупки пользователя
		/// </summary>
		/// <param name="baseLink">связь на заказ</param>
		/// <returns>ArrayList</returns>
		public static ArrayList GetListByBaseLink(int baseLink)
		{
			// Lists queries tied to one order by passing the class code and this type to the base,
			// with false as the final flag.
			return GetListByBaseLink("DOCUMENTS_GZW_QUERY", baseLink, typeof(DocumentQuery), false);
		}
		/// <summary>
		/// список запросов в КС, доступных поставщику 
		/// </summary>
		/// <param name="corrLink">связь на поставщика</param>
		/// <returns>ArrayList</returns>
		public static ArrayList GetListBySeller(int corrLink)
		{
			// Lists queries by supplier link and passes true and false as the base's two trailing
			// flags.
			return GetListByCorrLink("DOCUMENTS_GZW_QUERY", corrLink, typeof(DocumentQuery),true,false);
		}
		#endregion
	}
}
