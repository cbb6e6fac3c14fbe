using System;
using System.Web.SessionState;
using System.Data.SqlClient;

namespace WebBudget
{
	/// <summary>
	/// Свойства объекта меню
	/// </summary>
	[Serializable]
	public class ObjectProperties
	{
		private string m_code;		// код объекта
		private string m_link;		// линк объекта
		private string m_name;		// название объекта


		/// <summary>
		/// Конструктор
		/// </summary>
		public ObjectProperties() {	}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public ObjectProperties(string m_code, string m_link, string m_name)
		{
			this.m_code = m_code;
			this.m_link = m_link;
			this.m_name = m_name;
		}

		/// <summary>
		/// Получение данных по индентификатору объекта.
		/// </summary>
		public ObjectProperties(string objectID): this(objectID, UserID.ConnString) {}

		/// <summary>
		/// Получение данных по индентификатору объекта.
		/// </summary>
		public ObjectProperties(string objectID, string connectionString)
		{
			// Quotes are doubled so the id stays one string literal. A null id is formatted as an
			// empty string.
			string strSql = string.Format("exec obj @id='{0}'", objectID == null ? null : objectID.Replace("'", "''"));

			try
			{	
				DataSetInfo info = SqlCommon.ExecuteDataSetByDataReader(connectionString, strSql);
				// On any missing result, Code, Link and Name stay null.
				if (info == null)
					return;
				if (info.Data == null)
					return;
				if (info.Data.Tables.Count == 0)
					return;
				if (info.Data.Tables[0].Rows.Count == 0)
					return;
				
				// Only the first row is read. DBNull columns format as empty strings.
				m_link= string.Format("{0}", info.Data.Tables[0].Rows[0]["LINK"]);
				m_code= string.Format("{0}", info.Data.Tables[0].Rows[0]["CODE"]);
				m_name= string.Format("{0}", info.Data.Tables[0].Rows[0]["NAME"]);
			}
			catch(Exception x)
			{
				Logger.Error("Ошибка при запросе полей объекта.", x);
				// Adds the object id to HelpLink as HTML before rethrowing.
				x.HelpLink += string.Format("<br>Ошибка при запросе свойств объекта <b>{0}</b> ", objectID);
				throw x;
			}
		}

		/// <summary>
		/// Создает набор свойств для объекта
		/// </summary>
		public static ObjectProperties ByObjectID (string objectID)
		{
			return ByObjectID (objectID, UserID.ConnString);
		}

		/// <summary>
		/// Создает набор свойств для объекта
		/// </summary>
		public static ObjectProperties ByObjectID (string objectID, string connectionString)
		{
			return new ObjectProperties (objectID, connectionString);
		} 

		#region Accessors

			/// <summary>
			/// Возвращает код объекта
			/// </summary>
			public string Code
			{
				get { return m_code; }
				set { m_code = value; }
			}

			/// <summary>
			/// Возвращает линк объекта
			/// </summary>
			public string Link
			{
				get { return m_link; }
				set { m_link = value; }	
			}
			
			/// <summary>
			/// Возвращает название объекта
			/// </summary>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }	
			}
		#endregion
	}
}
