/*
 * Builds the list of items to be signed when an analytic code is changed. It stages the comment
 * and the analytic code as temporary dbo.sys_values rows keyed by new GUIDs, runs the EDS_GETTEXT
 * service mode with the configured links, and deletes the staged rows whether or not the call
 * succeeds. Each row of the first result table becomes a DataForSign, and rows of a second table
 * with a matching link become its values. The text is then Base64-encoded from windows-1251 bytes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace App_Code.WebSigner
{
    [Serializable]
    public class DataForAnaliticSignGetterFromServer: DataForSignGetterFromServer
    {
        /// <summary>
        /// Kept for Get; the constructor rejects null before storing it.
        /// </summary>
        protected SignerSettings Settings;

        public DataForAnaliticSignGetterFromServer(SignerSettings settings)
            : base(settings)
        {
            if (settings == null) throw WebBudget.ErrorManager.ErrorAJAX(new Exception("Не передан settings"));
            Settings = settings;
        }

        public override List<DataForSign> Get()
        {
            var res = new List<DataForSign>();
            DataSet dsData = null;
            // trid keys the comment and analytic-code rows and is passed as @RID.
            var trid = System.Guid.NewGuid();
            // tLinkRid keys a PARENTDOCCODE row with a null value and is passed as @PRID.
            var tLinkRid = System.Guid.NewGuid();
            try
            {
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert dbo.sys_values (rid,code,[varchar]) select '{0}','PARENTDOCCODE',null", tLinkRid));
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert dbo.sys_values (rid,code,[varchar]) select '{0}','COMMENT_VALUE','{1}'", trid, Settings.Comment.Replace("'", @"''")));
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("insert dbo.sys_values (rid,code,[varchar]) select '{0}','ANALIT_CODE','{1}'", trid, EscapeSql(Settings.AnalitCode)));
                // Comment and analytic code are staged first, so they exist in sys_values by the
                // time the service mode runs.
                var cmd = string.Format("exec dbo.EXECUTE_SERVICE_MODES @cDocCode='{0}', @cModeCode='EDS_GETTEXT', @RID='{1}', @PRID='{2}'",
                    EscapeSql(Settings.ObjCode), trid, tLinkRid);
                dsData = WebBudget.SqlScriptUtils.ExecuteQueryWithSysLink(trid, Settings.Links, cmd);
            }
            catch (Exception ex)
            {
                Exception e = WebBudget.ErrorManager.ErrorAJAX(ex, "Ошибка выполнения EXECUTE_SERVICE_MODES - EDS_GETTEXT (Смена аналитического признака)");
                throw e;
            }
            finally
            {
                // Runs after success and after failure, so no staged rows stay behind under either
                // key.
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("delete from dbo.sys_values where rid='{0}'", tLinkRid));
                WebBudget.SqlCommon.ExecuteNonQuery(string.Format("delete from dbo.sys_values where rid='{0}'", trid));
            }

            // Reached only when the query returned without throwing. Each item gets its own new
            // Id.
            foreach (DataRow row in dsData.Tables[0].Rows)
            {
                var item = new DataForSign()
                {
                    Id = System.Guid.NewGuid(),
                    Link = Convert.ToInt32(row["link"].ToString()),
                    Data = row["text"].ToString(),
                    Template = Convert.ToInt32(row["template"].ToString())
                };
                int orders;
                // Level is optional: an empty or non-numeric value leaves Level at its default.
                if (Int32.TryParse(row["level"].ToString(), out orders))
                {
                    item.Level = orders;
                }
                item.AnalitCode = Settings.AnalitCode;
                item.Comment = Settings.Comment;

                if (dsData.Tables.Count > 1)
                {
                    item.DataValues = new List<DataForSign.SignDataValues>();
                    // Values are matched on link, so an item with Link 5 receives only the
                    // second-table rows where link=5.
                    foreach (DataRow drValue in dsData.Tables[1].Select(string.Format("link={0}", item.Link)))
                    {
                        var value = new DataForSign.SignDataValues()
                        {
                            Orders = Convert.ToInt32(drValue["orders"].ToString()),
                            Code = drValue["code"].ToString(),
                            Value = drValue["value"].ToString()
                        };
                        item.DataValues.Add(value);
                    }
                }

                res.Add(item);
            }

            // Encoding happens after all items are built. For example, the text "абв" gives the
            // bytes E0 E1 E2 and becomes "4OHi".
            foreach (var item in res)
            {
                System.Text.Encoding windows1251 = System.Text.Encoding.GetEncoding("windows-1251");
                item.Data = Convert.ToBase64String(windows1251.GetBytes(item.Data));
            }

            return res;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, turning O'Neil
        /// into O''Neil. Null stays null, and string.Format writes it as an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }
}
