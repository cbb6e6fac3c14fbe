/*
 * Builds a serializable toolbar for one object by running WEB_GET_DOC_FIELD_COLUMNS and turning
 * each returned row into a ToolbarButton. Each button holds the tooltip, web script, icon code,
 * server procedure and object code, and Buttons keeps the rows in the order the procedure returns
 * them.
 */
using System;
using System.Collections;
using System.Data;


namespace PelvaVo
{
	/// <summary>
	/// Summary description for Toolbar.
	/// </summary> 
	[Serializable]
    public class ToolbarButton {
		public string Tooltip;		// TOOLTIP в Web интерфейсе
		public string WebScript;		// Скрипт в Web интерфейсе
		public string ICON;			// Код картинки кнопки
		public string Code;			// код документа
        public string sqlProc;      // процедура на сервере
			
		/// <summary>
		/// sqlProc comes before Code, matching Toolbar, which passes WEB_EXEC_SQL and then
		/// obj_code.
		/// </summary>
		public ToolbarButton(string Tooltip, string WebScript, string ICON, string sqlProc, string Code) {
			this.Tooltip  = Tooltip;
			this.WebScript= WebScript;
			this.ICON     = ICON;
            this.Code     = Code;
            this.sqlProc = sqlProc;
		}
	}
	
	/// <summary>
	/// Summary description for Toolbar.
	/// </summary>
	[Serializable]
	public class Toolbar
	{
		#region Members
		public ArrayList Buttons;
		#endregion

		#region Constructors
		public Toolbar(string objCode) {
			// Five is only the initial capacity; the list grows with the row count.
			Buttons = new ArrayList(5);
            //колонки выборки
            string props = "ICON,NAME,TOOLTIPTEXT,WEB_SCRIPT,WEB_EXEC_SQL,VISIBLE";

            // Passed to the procedure as text and keeps only rows with bit 1 of VISIBLE set:
            // VISIBLE 3 passes, 2 does not.
            string where = "VISIBLE&1 = 1";
            // Doubling quotes keeps the code inside the quoted T-SQL literal. A null code formats
            // as empty text, giving @obj_code = ''.
            string safeObjCode = objCode == null ? null : objCode.Replace("'", "''");
            string script = string.Format("exec WEB_GET_DOC_FIELD_COLUMNS @obj_code = '{0}', @prop_list = '{1}', @cClass = '', @cWhere = '{2}'", safeObjCode, props, where);

            // A null DataSet or one with no tables throws, while an empty first table just leaves
            // Buttons empty. Each row must also have an obj_code column, which is not in props;
            // without it, the row indexer throws.
            using (DataSet ds = SQLCommon.ExecuteDataSet(script)) {
                if (ds == null) {
                    throw new Exception("Ошибка при получении тулбара");
                }

                if (ds.Tables.Count == 0) {
                    throw new Exception("Ошибка при получении тулбара");
                }

                foreach (DataRow dr in ds.Tables[0].Rows) {
                    Buttons.Add(new ToolbarButton(dr["TOOLTIPTEXT"].ToString(), dr["WEB_SCRIPT"].ToString(), dr["ICON"].ToString(), dr["WEB_EXEC_SQL"].ToString(), dr["obj_code"].ToString()));
                }
            }
		}
		#endregion
	}
}
