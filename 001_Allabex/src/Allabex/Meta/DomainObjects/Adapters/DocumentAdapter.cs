/*
 * Runs document stored procedures for the application server: it loads a document for editing with
 * its stamp and access protocol, fetches a draft code, runs a service mode and saves signatures.
 * The service-mode and signing paths share one pattern. On a single connection they write input
 * rows to staging tables tagged with fresh GUIDs, call a procedure that reads those rows by the
 * GUIDs, and delete the staging rows in a finally block. The procedure results then become an HTML
 * protocol through HtmlReportHelper.
 */
using Allabex.Core.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace Allabex.Meta.DomainObjects.Adapters
{
    /// <summary>
    /// Документы: данные для редактирования (процедура EDIT) и сервисные режимы
    /// (процедура EXECUTE_SERVICE_MODES над записями, переданными через dbo.SYS_LINK,
    /// с параметрами в dbo.sys_values).
    /// </summary>
    public class DocumentAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Аргументы: LoadCommandArguments с DocumentEditIdentifier.
        /// </summary>
        public DocumentEditOutcome LoadOutcome(CommandArguments arguments)
        {
            // Both casts throw if the caller passes a different arguments or identifier type.
            var identifier = (DocumentEditIdentifier)((LoadCommandArguments)arguments).Identifier;
            int link;
            // A non-numeric Link is sent as null instead of failing; "42" is sent as the integer
            // 42.
            DocumentEditOutcome outcome = ExecuteOutcome<DocumentEditOutcome>(arguments, "EDIT",
                Parameter("@Link", int.TryParse(identifier.Link, out link) ? (object)link : null),
                Parameter("@ObjCode", identifier.ObjectCode),
                Parameter("@cMode", identifier.FilterData.CMode));
            // Stamp and access protocol come only from the first row of the first result table. If
            // the table, the row or the column is missing, they become empty strings.
            DataTable first = outcome.Data.Tables.Count > 0 ? outcome.Data.Tables[0] : null;
            outcome.Stamp = first != null && first.Rows.Count > 0 && first.Columns.Contains("stamp") ? Convert.ToString(first.Rows[0]["stamp"]) : string.Empty;
            outcome.AccessProtocol = first != null && first.Rows.Count > 0 && first.Columns.Contains("access_protocol") ? Convert.ToString(first.Rows[0]["access_protocol"]) : string.Empty;
            // An xmlheader column in the first table marks the result as a report, and HTML is
            // then rendered from the whole data set.
            if (outcome.Data.Tables.Count > 0 && outcome.Data.Tables[0].Columns.Contains("xmlheader"))
                outcome.HtmlResult = HtmlReportHelper.GetHtmlCode(arguments, outcome.Data);
            return outcome;
        }

        /// <summary>
        /// Код черновика документа (процедура WEB_GET_DRAFT_CODE). Аргументы: код таблицы документа.
        /// </summary>
        public string GetDraftCode(CommandArguments arguments)
        {
            // Only the first cell of the first row is returned, converted to string; an empty
            // result gives null.
            DataSet ds = ExecuteProcedure(arguments, "WEB_GET_DRAFT_CODE", Parameter("@cObjCode", Argument(arguments, 0)));
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? Convert.ToString(ds.Tables[0].Rows[0][0]) : null;
        }

        /// <summary>
        /// Аргументы: LoadCommandArguments с ServiceModuleIdentifier. Возвращает протокол режима.
        /// </summary>
        public HtmlResult ServiceModule(CommandArguments arguments)
        {
            var identifier = (ServiceModuleIdentifier)((LoadCommandArguments)arguments).Identifier;
            // Two separate GUIDs tag the link rows and the parameter rows, so the procedure and
            // the cleanup address only this call's rows in the shared tables.
            Guid rid = Guid.NewGuid();
            Guid prid = Guid.NewGuid();
            // The inserts, the procedure call and the cleanup all run on the one connection that
            // OnConnection supplies to the lambda.
            DataSet data = OnConnection(arguments, connection =>
            {
                // Links are not staged when SkipLinks is set, and InsertLink drops any link that
                // is not an integer.
                if (!identifier.SkipLinks && identifier.Links != null)
                    foreach (string link in identifier.Links)
                        InsertLink(connection, rid, link);
                if (identifier.ObjectParameters != null)
                    foreach (var parameter in identifier.ObjectParameters)
                        InsertValue(connection, prid, parameter.Key, parameter.Value);
                var result = new DataSet();
                try
                {
                    // RID and PRID are passed as the same GUID strings that were written into the
                    // staging rows.
                    using (SqlCommand command = Procedure(connection, arguments, "dbo.EXECUTE_SERVICE_MODES",
                        Parameter("@cDocCode", identifier.ObjectCode),
                        Parameter("@cModeCode", identifier.Mode),
                        Parameter("@RID", rid.ToString()),
                        Parameter("@PRID", prid.ToString())))
                        new SqlDataAdapter(command).Fill(result);
                }
                finally
                {
                    // Cleanup runs in finally, so the staging rows are removed even when the
                    // procedure throws. The values cleanup sends PRID under the @RID parameter
                    // name.
                    using (SqlCommand delete = Procedure(connection, arguments, "dbo.SYS_LINK_DELETE", Parameter("@RID", rid.ToString())))
                        delete.ExecuteNonQuery();
                    using (SqlCommand delete = Procedure(connection, arguments, "dbo.SYS_VALUES_DELETE", Parameter("@RID", prid.ToString())))
                        delete.ExecuteNonQuery();
                }
                return result;
            });
            // The service-mode result sets are rendered as the returned protocol.
            return HtmlReportHelper.GetHtmlCode(arguments, data);
        }

        /// <summary>
        /// Сохранение подписей. Аргументы: [0] код объекта; [1] подписи - строки (link, подпись,
        /// подписанный текст, шаблон, уровень, серийный номер сертификата, владелец) значениями
        /// для текста SQL (Utilities.ToDbAwareString); [2] дополнительные значения подписей
        /// (LINK, ORDERS, CODE, VALUE). Подписи передаются процедуре dbo.EDS_SAVE через
        /// dbo.SYS_EDS и dbo.SYS_EDS_VALUES по RID. Возвращает протокол.
        /// </summary>
        public HtmlResult Sign(CommandArguments arguments)
        {
            // Argument 1 must be a List of string arrays and argument 2 a DataSet or null; other
            // types fail on the cast, and a null list fails in the loop.
            var objectCode = (string)Argument(arguments, 0);
            var signs = (System.Collections.Generic.List<string[]>)Argument(arguments, 1);
            var values = (DataSet)Argument(arguments, 2);
            Guid rid = Guid.NewGuid();
            DataSet data = OnConnection(arguments, connection =>
            {
                var result = new DataSet();
                try
                {
                    foreach (string[] sign in signs)
                    {
                        // Each array is joined with commas into the VALUES list. It must therefore
                        // hold seven SQL literals in column order (link, sign, text, template,
                        // level, serial, cn), for example {"12", "'...'", ...}, with strings
                        // already quoted or written as NULL.
                        string insert = string.Format("INSERT dbo.SYS_EDS (rid, link, sign, text, template, level, serial, cn) VALUES (@rid, {0})", string.Join(", ", sign));
                        using (var command = new SqlCommand(insert, connection))
                        {
                            command.Parameters.AddWithValue("@rid", rid.ToString());
                            command.ExecuteNonQuery();
                        }
                    }
                    // Extra values are optional: a null DataSet or one with no tables inserts
                    // nothing. Rows of the first table must have LINK, ORDERS, CODE and VALUE
                    // columns.
                    if (values != null && values.Tables.Count > 0)
                        foreach (DataRow row in values.Tables[0].Rows)
                            using (var command = new SqlCommand("INSERT dbo.SYS_EDS_VALUES (rid, link, orders, code, value) VALUES (@rid, @link, @orders, @code, @value)", connection))
                            {
                                command.Parameters.AddWithValue("@rid", rid.ToString());
                                command.Parameters.AddWithValue("@link", row["LINK"]);
                                command.Parameters.AddWithValue("@orders", row["ORDERS"]);
                                command.Parameters.AddWithValue("@code", row["CODE"]);
                                command.Parameters.AddWithValue("@value", row["VALUE"]);
                                command.ExecuteNonQuery();
                            }
                    // EDS_SAVE reads the staged signatures and values by RID, and its result sets
                    // are collected for the protocol.
                    using (SqlCommand command = Procedure(connection, arguments, "dbo.EDS_SAVE",
                        Parameter("@cDocCode", objectCode),
                        Parameter("@RID", rid.ToString())))
                        new SqlDataAdapter(command).Fill(result);
                }
                finally
                {
                    // One batch clears both staging tables for this RID in finally, whether or not
                    // saving succeeded.
                    using (var delete = new SqlCommand("DELETE dbo.SYS_EDS WHERE rid = @rid DELETE dbo.SYS_EDS_VALUES WHERE rid = @rid", connection))
                    {
                        delete.Parameters.AddWithValue("@rid", rid.ToString());
                        delete.ExecuteNonQuery();
                    }
                }
                return result;
            });
            return HtmlReportHelper.GetHtmlCode(arguments, data);
        }

        /// <summary>
        /// Stages one link row under rid. A link that is not an integer, such as an empty string,
        /// is skipped without error.
        /// </summary>
        private static void InsertLink(SqlConnection connection, Guid rid, string link)
        {
            int value;
            if (!int.TryParse(link, out value)) return;
            using (var command = new SqlCommand("INSERT dbo.SYS_LINK (link, rid) VALUES (@link, @rid)", connection))
            {
                command.Parameters.AddWithValue("@link", value);
                command.Parameters.AddWithValue("@rid", rid.ToString());
                command.ExecuteNonQuery();
            }
        }

        private static void InsertValue(SqlConnection connection, Guid rid, string code, object value)
        {
            using (var command = new SqlCommand("INSERT dbo.sys_values (rid, code, [varchar]) VALUES (@rid, @code, @value)", connection))
            {
                command.Parameters.AddWithValue("@rid", rid.ToString());
                command.Parameters.AddWithValue("@code", code);
                // The value is stored as text in the varchar column, and null becomes DBNull.
                command.Parameters.AddWithValue("@value", value == null ? (object)DBNull.Value : Convert.ToString(value));
                command.ExecuteNonQuery();
            }
        }
    }
}
