/*
 * Builds a document list from the document list schema for the object code and link. The
 * constructor fills the columns, then the data, then the grid model, in that order. It then stores
 * the title, saves the parameters, caches the list and creates the toolbar. DefineGridModel also
 * hides the close-code and path columns and sets the status bar text.
 */
using Allabex.Core.DomainObjects.Adapters;

namespace WebBudget
{
	public class DocumentList : List
	{
		public ExtToolBar ExtToolBar { get; set; }

		public string SettsForEdit { get; set; }

		public string JS_InitEdit { get; set; }

		public DocumentList()
		{
		}

		public DocumentList(ListParameters listParameters)
			: base(listParameters)
		{
			// Turning off column removal before DefineListData keeps every loaded column,
			// including those without a schema title.
			listParameters.RemoveUnusedColumns = false;
			Schema = FormSchema.GetDocumentListSchema(ListParams.ObjectCode, ListParams.LinkVar);
			JS_InitEdit = XMLParserUserFunction.FunctionsStringJS(Schema.Property("OBJECT_INIT_EDIT_METHOD"));
			SettsForEdit = ControlAttributes.GetJSStringFormAttributes(Schema.Property("ATTRIBUTES"));
			PrepareListColumns();
			DefineListData();
			DefineGridModel();
			ListParams.Title = Schema.Property("TITLE");
			ListParams.Save();
			Save();
			// LinkVar is passed as an integer only when it is numeric, and as null otherwise.
			this.ExtToolBar = new ExtToolBar(ListParams.ObjectCode, (BaseToolbarAdapter.Visible)1, 65535, 0, Utils.IsNumber(ListParams.LinkVar) ? (int?)int.Parse(ListParams.LinkVar) : null);
		}

		public ExtJSPattern.ExtGridModel DefineGridModel()
		{
			GridModel = GetGridModel();
			GridModel.StatusBarText = StatusBarText;
			GridModel.SetHiddenColumns(CloseCode);
			GridModel.SetHiddenColumns("path");
			return GridModel;
		}
	}
}
