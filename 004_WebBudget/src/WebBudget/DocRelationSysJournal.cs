/*
 * Loads the system-journal events related to one document, plus the DOCUMENTS_SYS_EVENTS
 * edit-field schema. It then answers per-field title and visibility queries from that schema. All
 * database access happens in the constructor; Data, Title and Visible read only the stored tables.
 */
using System.Data;
using System;

namespace WebBudget
{
    /// <summary>
    /// Класс для построения отчета для реляционных отчетов системного журнала
    /// </summary>
    [Serializable]
    public class DocRelationSysJournal
    {
        private string docID;
        private string docCode;
        private string docLink;

        private DataTable data;
        private DataTable fields;

        public DocRelationSysJournal(string code, string link)
        {
            this.docCode = code;
            this.docLink = link;

            string safeCode = code == null ? null : code.Replace("'", "''");
            // The object id comes back as a string and is later spliced unquoted as the last
            // argument of the command.
            this.docID = SqlCommon.GetScalar(string.Format("select dbo.obj_id('{0}')", safeCode));

            string FormingRelationReportSQL = SqlCommon.GetSystemObjectPropertyValue("DOCUMENTS_SYS_EVENTS", "SELECT_RECORDS_METHOD_SQL");

            // A null link becomes SQL Null; otherwise it becomes a quoted literal, so O'K gives
            // 'O''K'. The command then reads "<proc> 9, 'O''K', Null, <id>".
            string linkArg = link == null ? "Null" : "'" + link.Replace("'", "''") + "'";
            this.data = SqlCommon.ExecuteDataTable(string.Format("{0} 9, {1}, Null, {2}", FormingRelationReportSQL, linkArg, docID));

            this.fields = FormSchema.GetSchema("DOCUMENTS_SYS_EVENTS").EditFields;
        }

        public DataTable Data
        {
            get { return data; }
        }

        public string Title(string key)
        {
            // Returns the first matching row's TITLE as text (DBNull gives ""), or "" when no
            // FIELD_DATA matches.
            foreach (DataRow row in this.fields.Rows)
            {
                if (row["FIELD_DATA"].ToString() == key)
                {
                    return string.Format("{0}", row["TITLE"]);
                }
            }
            return "";
        }

        /// <summary>
        /// Returns true at the first matching row whose VISIBLE has bit 2 set: 3 gives true, 1 does
        /// not. No match gives false, and a DBNull VISIBLE throws in Convert.ToInt32.
        /// </summary>
        public bool Visible(string key)
        {
            foreach (DataRow row in this.fields.Rows)
            {
                if (row["FIELD_DATA"].ToString() == key)
                {
                    // Флажки, к которым нужно обращаться из класса UserControl
                    if ((Convert.ToInt32(row["VISIBLE"]) & 0x0002) == 0x0002)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
