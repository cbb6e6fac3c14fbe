/*
 * Builds the client model for the "form_budget_mode" edit form. The constructor loads the form
 * schema first and then the data. The data comes from the request parameters bcorr and baccount,
 * which are passed to BudgetAccountAdapter.LoadOutcome through a DomainProxy command. The second
 * result table's columns and first-row values are merged into the first table, and each table is
 * guaranteed one row. The data and an alias table are wrapped in FormData. GetModel places the
 * schema and data into a Document and returns a DocumentModel with its controls, client data and
 * toolbar items.
 */
using System.Collections.Generic;
using Allabex.Meta.DomainObjects;
using Allabex.Core.Data;
using System.Data;
using Allabex.Webservice.Lib;
using Allabex.Core.DomainObjects;
using Allabex.Budget.DomainObjects.Adapters;

namespace WebBudget
{
    public class BudgetMode
    {
        public FormSchema Schema { get; set; }
        public FormData Data { get; set; }

        public BudgetMode(ParamsClient clp)
        {
            Schema = FormSchema.GetDocumentEditSchema("FORM_BUDGET_MODE");
            DefineDataValues(clp);
        }

        public void DefineDataValues(ParamsClient clp)
        {
            // An empty parameter becomes 0, but a non-empty value that is not an integer makes
            // int.Parse throw FormatException.
            int corr = Utils.IsStringEmpty(clp["bcorr"]) ? 0 : int.Parse(clp["bcorr"]);
            int account = Utils.IsStringEmpty(clp["baccount"]) ? 0 : int.Parse(clp["baccount"]);

            // The adapter receives the arguments in the order account, then corr.
            CommandArguments budgetAccountArgs = new CommandArguments { Arguments = new object[] { account, corr } };
            RelationalOutcome budgetAccountResult = DomainProxy<RelationalOutcome>.ExecuteCommand(
                new DomainCommand<RelationalOutcome>(new BudgetAccountAdapter().LoadOutcome), budgetAccountArgs);

            // Объединяем таблицы
            DataTable accountData = budgetAccountResult.Data.Tables[0];
            // The outcome must contain at least two tables.
            DataTable commonData = budgetAccountResult.Data.Tables[1];
            foreach (DataColumn column in commonData.Columns)
            {
                // Columns are added with the default string type, and DataColumnCollection.Add
                // throws DuplicateNameException if the first table already has a column of that
                // name. Values are copied only into row 0, and only when both tables have a row.
                accountData.Columns.Add(column.ColumnName);
                if (accountData.Rows.Count > 0 && commonData.Rows.Count > 0)
                    accountData.Rows[0][column.ColumnName] = commonData.Rows[0][column.ColumnName];
            }
            // A blank row is added only after the merge, so a form with no data still gets one row
            // to edit and no values are copied into it.
            if (accountData.Rows.Count == 0)
                accountData.Rows.Add();
            if (commonData.Rows.Count == 0)
                commonData.Rows.Add();
            // AcceptChanges marks the merged values and the blank rows as unchanged, so they do
            // not appear as pending edits.
            budgetAccountResult.Data.AcceptChanges();

            DataTable aliasTable = new DataTable("alias");
            aliasTable.Columns.Add("key_field");
            aliasTable.Columns.Add("orders");
            // The alias table holds a single row: key_field "link" with orders "0".
            aliasTable.Rows.Add(new object[] { "link", "0" });

            Data = new FormData
            {
                DocEditOutcome = new DocumentEditOutcome() { Data = budgetAccountResult.Data },
                AliasTable = aliasTable
            };
        }
        public static DocumentModel GetModel(ParamsClient clp)
        {
            BudgetMode budgetMode = new BudgetMode(clp);
            Document document = new Document();
            document.Data = budgetMode.Data;
            document.Code = "form_budget_mode";
            // Link "0" and the code match the ClientDocumentEditIdentifier built below.
            document.Link = "0";
            document.Schema = budgetMode.Schema;
            document.SumAttributes = new List<string>();

            return new DocumentModel()
            {
                ClientIdentifier = new ClientDocumentEditIdentifier { Link = "0", ObjectCode = "form_budget_mode" },
                Controls = document.GetControlsInfo(),
                Data = document.GetClientData(),
                tbItems = new ExtToolBar("form_budget_mode", Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.VPARENT).extItemsTB
            };
        }
    }
}
