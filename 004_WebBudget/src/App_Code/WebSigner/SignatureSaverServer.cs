/*
 * Stores electronic signatures and deletes them through domain commands, returning the HTML each
 * command produces. The constructor fixes an object code and a comma-separated link string. Save
 * turns each submitted item into one parameter array plus one table row per attached value. It
 * sends all of them in a single Sign call. Delete splits the stored links and sends an
 * "EDS_DELETE" request to the service module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Allabex.Core.Data;
using Allabex.Core.Data.Client;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Core.DomainObjects;
using Newtonsoft.Json;
using Allabex.Webservice.Lib;
using WebBudget;
using System.Data;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace App_Code.WebSigner
{
    [Serializable]
    public class SignatureSaverServer : ISignatureSaver
    {
        protected string ObjCode;
        protected string Links;

        /// <summary>
        /// Both arguments must be non-empty, or an AJAX-wrapped error is thrown, so Delete can
        /// always split Links.
        /// </summary>
        public SignatureSaverServer(string objCode, string links)
        {
            if (String.IsNullOrEmpty(objCode))
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан objCode"));
            }

            if (String.IsNullOrEmpty(links))
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан links"));
            }

            ObjCode = objCode;
            Links = links;
        }

        /// <summary>
        /// A null list throws; an empty list still runs the Sign command, with no parameters and an
        /// empty table.
        /// </summary>
        public virtual string Save(List<DataForSign> data)
        {
            if (data == null)
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан data"));
            }

            var ds = new DataSet();
            var dt = ds.Tables.Add();

            // Each value row carries its item's Link, so the table is tied to the parameter arrays
            // by link number, not by position.
            dt.Columns.Add(new DataColumn("LINK", typeof(int)));
            dt.Columns.Add(new DataColumn("ORDERS", typeof(int)));
            dt.Columns.Add(new DataColumn("CODE", typeof(string)));
            dt.Columns.Add(new DataColumn("VALUE", typeof(string)));

            List<string[]> p = new List<string[]>();

            foreach (DataForSign d in data)
            {
                // Data must be valid Base64, otherwise Convert throws FormatException. The bytes
                // are read as windows-1251 text and go into the third slot of the parameter array.
                var date = Encoding.GetEncoding("windows-1251").GetString(Convert.FromBase64String(d.Data));
                if (d.DataValues != null && d.DataValues.Count > 0)
                {
                    foreach (DataForSign.SignDataValues v in d.DataValues)
                    {
                        DataRow row = dt.NewRow();
                        row["LINK"] = d.Link;
                        row["ORDERS"] = v.Orders;
                        row["CODE"] = v.Code;
                        row["VALUE"] = v.Value;
                        dt.Rows.Add(row);
                    }
                }

                // Takes the text after "CN=" up to the first comma or the end of the string. For
                // example, "CN=Test User, O=Org" gives "Test User". If there is no CN, cn stays
                // empty.
                var m = System.Text.RegularExpressions.Regex.Match(d.SubjectX500, @"(?<=CN=).+?((?=,)|$)");
                var cn = String.Empty;
                if (m.Success)
                {
                    cn = m.Value;
                }

                // Fields are identified only by position: link, signature, decoded data, template,
                // level, serial, common name.
                p.Add(new string[]{
                    d.Link.ToString(),
                    Utilities.ToDbAwareString(d.Signature),
                    Utilities.ToDbAwareString(date),
                    d.Template.ToString(),
                    d.Level.ToString(),
                    Utilities.ToDbAwareString(d.Serial),
                    Utilities.ToDbAwareString(cn),
                });

                
            }

            var commandArguments = CommandArgumentsBuilder.Create(ObjCode, p, ds, false);

            var result = DomainProxy<HtmlResult>.ExecuteCommand
                    (new DomainCommand<HtmlResult>(
                        (new DocumentAdapter()).Sign), commandArguments);

            return result.HtmlCode;
        }

        /// <summary>
        /// Links is split on commas without trimming, so "1, 2" yields "1" and " 2".
        /// </summary>
        public string Delete()
        {
            var arg = new ServiceModuleIdentifier()
            {
                Links = Links.Split(',').ToList<string>(),
                Mode = "EDS_DELETE",
                ObjectCode = ObjCode,
            };
            var commandArguments = new LoadCommandArguments(null, null, arg);
            
            var result = DomainProxy<HtmlResult>.ExecuteCommand
                    (new DomainCommand<HtmlResult>(
                        (new DocumentAdapter()).ServiceModule), commandArguments);

            return result.HtmlCode;
        }
    }
}
