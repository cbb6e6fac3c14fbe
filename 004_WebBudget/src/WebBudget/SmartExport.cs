/*
 * Runs a document export for one object code, selection protocol and set of document links through
 * ExportDocumentAdapter, and returns the adapter's result unchanged.
 */
using System.Collections.Generic;

using Allabex.Core.Data;
using Allabex.Core.EOD.DomainObjects;
using Allabex.Meta.EOD.DomainObjects.Adapters;
using Newtonsoft.Json.Linq;

namespace WebBudget
{
    public class SmartExport
    {
        private string ObjectCode;
        private string ProtocolCode;//по какому протколу проводить отбор документов
        /// <summary>
        /// The caller's list is stored by reference, so later changes to it show up in Export.
        /// </summary>
        private List<string> Links;

        public SmartExport(string objectCode, string protocolCode, List<string> links)
        {
            ObjectCode = objectCode;
            ProtocolCode = protocolCode;
            Links = links;
        }

        public ExportResult Export()
        {
            ExportDocumentAdapter exportAdapter = new ExportDocumentAdapter();

            // The export is labelled "Смарт Передача" and its last argument is null.
            ExportArguments exportArgs = new ExportArguments(ObjectCode, ProtocolCode, Links, "Смарт Передача", null);
            CommandArguments cmdArgs = CommandArgumentsBuilder.Create(exportArgs);

            ExportResult exportResult = exportAdapter.LoadOutcome(cmdArgs);

            return exportResult;
        }
    }
}
