/*
 * Runs a query while link ids are temporarily registered under a request id RID. A comma-separated
 * string is turned into one INSERT per entry that parses as an integer; other entries are skipped.
 * The inserts go to SqlCommon.ExecuteDataSet together with the query or command. The finally block
 * always deletes the RID's rows, even when the query fails. Overloads differ in the RID type, in
 * query text versus SqlCommand, and in SYS_LINK versus SYS_LINKS.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using System.Data.SqlClient;

namespace WebBudget
{
    public class SqlScriptUtils
    {
        /// <summary>
        /// int.TryParse accepts surrounding spaces, so "1, 2,x" inserts links 1 and 2 and skips
        /// "x". An empty list sends no inserts.
        /// </summary>
        public static DataSet ExecuteQueryWithSysLink(Guid RID, string links, string query)
        {
            string[] strLinks = links.Split(',');
            StringCollection scLink = new StringCollection();

            foreach (string link in strLinks)
            {
                int linkId;
                if (int.TryParse(link, out linkId))
                {
                    scLink.Add(String.Format("INSERT dbo.SYS_LINK (link, rid) VALUES ({0},'{1}')", linkId, RID));
                }
            }

            try
            {
                return SqlCommon.ExecuteDataSet(query, scLink);
            }
            catch (SqlException er)
            {
                throw er;
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                // The cleanup runs whether the query succeeds or fails, so rows for this RID do
                // not outlive the call.
                SqlCommon.ExecuteNonQuery(string.Format("exec dbo.SYS_LINK_DELETE @RID='{0}'", RID));
            }

        }

        /// <summary>
        /// The RID is placed in quoted SQL literals, so its single quotes are doubled for both the
        /// inserts and the cleanup.
        /// </summary>
        public static DataSet ExecuteQueryWithSysLink(string RID, string links, string query)
        {
            string[] strLinks = links.Split(',');
            StringCollection scLink = new StringCollection();
            string safeRID = RID == null ? null : RID.Replace("'", "''");

            foreach (string link in strLinks)
            {
                int linkId;
                if (int.TryParse(link, out linkId))
                {
                    scLink.Add(String.Format("INSERT dbo.SYS_LINK (link, rid) VALUES ({0},'{1}')", linkId, safeRID));
                }
            }

            try
            {
                return SqlCommon.ExecuteDataSet(query, scLink);
            }
            catch (SqlException er)
            {
                throw er;
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                SqlCommon.ExecuteNonQuery(string.Format("exec dbo.SYS_LINK_DELETE @RID='{0}'", safeRID));
            }
        }

        /// <summary>
        /// Same as the Guid query overload, but runs a prepared SqlCommand instead of query text.
        /// </summary>
        public static DataSet ExecuteDSbySQLCommandWithSysLink(Guid RID, string links, SqlCommand sqlCommand)
        {
            string[] strLinks = links.Split(',');
            StringCollection scLink = new StringCollection();
            foreach (string link in strLinks)
            {
                int linkId;
                if (int.TryParse(link, out linkId))
                {
                    scLink.Add(String.Format("INSERT dbo.SYS_LINK (link, rid) VALUES ({0},'{1}')", linkId, RID));
                }
            }
            try
            {
                return SqlCommon.ExecuteDataSet(sqlCommand, scLink);
            }
            catch (SqlException er)
            {
                throw er;
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                SqlCommon.ExecuteNonQuery(string.Format("exec dbo.SYS_LINK_DELETE @RID='{0}'", RID));
            }
        }

        /// <summary>
        /// Uses the SYS_LINKS table and its own SYS_LINKS_DELETE cleanup procedure instead of
        /// SYS_LINK.
        /// </summary>
        public static DataSet ExecuteDSbySQLCommandWithSysLinks(Guid RID, string links, SqlCommand sqlCommand)
        {
            string[] strLinks = links.Split(',');
            StringCollection scLink = new StringCollection();
            foreach (string link in strLinks)
            {
                int linkId;
                if (int.TryParse(link, out linkId))
                {
                    scLink.Add(String.Format("INSERT dbo.SYS_LINKS (link, rid) VALUES ({0},'{1}')", linkId, RID));
                }
            }
            try
            {
                return SqlCommon.ExecuteDataSet(sqlCommand, scLink);
            }
            catch (SqlException er)
            {
                throw er;
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                SqlCommon.ExecuteNonQuery(string.Format("exec dbo.SYS_LINKS_DELETE @RID='{0}'", RID));
            }
        }
    }
}
