/*
 * Gathers, for one selected object code, its ObjectProperties and a Report built from the same
 * identifiers, and puts that report's SQL into a cache keyed by rn. Each constructor copies the
 * identifiers, loads the properties by sDocCode, and then builds the Report through the matching
 * overload. Save stores four entries under keys ending in rn: the report's create and insert
 * scripts, plus two SQL texts read from system object properties. Because of this, Properties and
 * report must be set before Save runs.
 */
using System;
using WebBudget;

namespace PelvaVo
{
	/// <summary>
	/// Summary description for Document.
	/// </summary>
	/// <remarks>
	/// В этом классе содержиться вся необходимая длянормального функционирования класса
	/// отчетов информация по объекту, ссылку на который мы получили
	/// </remarks> 
	[Serializable()]
	public class Document
	{
		#region Private Members
		private string			sDocCode;
		private string			sDocLink;
		private string			sNodeTag;
        public string dictionaryAddParametr;
		private Report			_report;
		private ObjectProperties _props;
		/// <summary>
		/// Suffix for every cache key written by Save.
		/// </summary>
		private string rn;
		#endregion
	
		#region Public Property

		public string LinkSF
		{
			get{return sDocLink;}
		}

		public string LinkNode
		{
			get{return sNodeTag;}
		}
		
		#endregion

		#region Constructors
		/// <summary>
		/// The three constructors differ only in their trailing arguments, which are passed
		/// straight to Report: formCode; delEmptyRow; or formCode with linksMDKS.
		/// </summary>
		public Document(string sDocLink, string sDocCode, string sNodeLink, Report.TIP tip, string rn, string isHeader,string formCode)
		{
			this.rn       = rn;
			this.sDocCode = sDocCode;
			this.sDocLink = sDocLink;
			this.sNodeTag = sNodeLink;

			// Наполняем класс PROPS информацией по выбранному объекту
			this.Properties = ObjectProperties.ObjectPropertyByNavigatorLink(sDocCode);

			// По выбранному объекту создаем класс отчета
			this.report = new Report(sDocCode, sDocLink, sNodeLink, tip, rn, isHeader,formCode);
		}

		public Document(string sDocLink, string sDocCode, string sNodeLink, Report.TIP tip, string rn, string isHeader, int delEmptyRow)
		{
			this.rn = rn;
			this.sDocCode = sDocCode;
			this.sDocLink = sDocLink;
			this.sNodeTag = sNodeLink;

			// Наполняем класс PROPS информацией по выбранному объекту
			this.Properties = ObjectProperties.ObjectPropertyByNavigatorLink(sDocCode);

			// По выбранному объекту создаем класс отчета
			this.report = new Report(sDocCode, sDocLink, sNodeLink, tip, rn, isHeader, delEmptyRow);
		}

		public Document(string sDocLink, string sDocCode, string sNodeLink, Report.TIP tip, string rn, string isHeader, string formCode, string linksMDKS)
		{
			this.rn = rn;
			this.sDocCode = sDocCode;
			this.sDocLink = sDocLink;
			this.sNodeTag = sNodeLink;

			// Наполняем класс PROPS информацией по выбранному объекту
			this.Properties = ObjectProperties.ObjectPropertyByNavigatorLink(sDocCode);

			// По выбранному объекту создаем класс отчета
			this.report = new Report(sDocCode, sDocLink, sNodeLink, tip, rn, isHeader, formCode, linksMDKS);
		}
		#endregion

		#region Property
		public ObjectProperties Properties
		{
			get { return this._props; }
			set { this._props = value; }
		}

		public Report report
		{
			get { return _report; }
			set { this._report = value; }
		}
		#endregion
		
		#region Методы

		/// <summary>
		/// Read fresh from system object properties on each access. The trimmed code "9435" takes
		/// the value from the REPORT_CONTROL_OUT_PARIT entry; every other code uses its own entry.
		/// </summary>
		private string SaveObjectMethodSQL
		{
			get
			{
				if (Properties.Code.Trim() == "9435") // "Контроль исходящий паритет"
				{
					return SQLCommon.GetSystemObjectPropertyValue("REPORT_CONTROL_OUT_PARIT", "SAVE_OBJECT_METHOD_SQL");
				}
				else
				{
					return SQLCommon.GetSystemObjectPropertyValue(this.Properties.Code, "SAVE_OBJECT_METHOD_SQL");

				}
			}
		}

		/// <summary>
		/// Same lookup rule as SaveObjectMethodSQL, reading CHECK_PROC_SQL instead.
		/// </summary>
		private string CheckProcSQL
		{
			get
			{
				if (Properties.Code.Trim() == "9435") // "Контроль исходящий паритет"
				{
					return SQLCommon.GetSystemObjectPropertyValue("REPORT_CONTROL_OUT_PARIT", "CHECK_PROC_SQL");
				}
				else
				{
					return SQLCommon.GetSystemObjectPropertyValue(this.Properties.Code, "CHECK_PROC_SQL");
				}
			}
		}

		public void Save()
		{
			try
			{
				Logger.Info("Начало Document.Save(). Сохранение в сессии");

				// Keys are a fixed prefix plus rn. For rn "3" they are scCreate3, scInsert3,
				// stSave3 and stCheckProc3, so documents with different rn values get separate
				// entries.
				WBCache.Set(this.report.SQLScriptsCreate, "scCreate" + rn);
				WBCache.Set(this.report.SQLScriptsInsert, "scInsert" + rn);
				WBCache.Set(this.SaveObjectMethodSQL, "stSave" + rn);
				WBCache.Set(this.CheckProcSQL, "stCheckProc" + rn);

				Logger.Info("Конец Document.Save()");
			}
			catch (Exception ex)
			{
				// Any failure is logged and rethrown as a new Exception carrying only the message
				// text, without the inner exception. Entries set before the failure are not
				// removed here.
				string msgError = string.Format("Ошибка сохранения данных (и скриптов) в сессии \r\n Document.Save()\r\n{0}", ex.Message);
				Logger.Error(msgError);
				throw new Exception(msgError);
			}
		}

		#endregion
	}
	
}
