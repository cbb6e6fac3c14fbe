/*
 * Plain data holders for a document editing form. DocumentControlTemplate carries the fields
 * shared by all form elements. DocumentControl, DocumentTab and DocumentGrid extend it with field
 * settings, nested tab controls and a grid model. ClientDocumentEditIdentifier groups the values
 * that identify one document edit. DocumentModel gathers the document's values, flags, toolbar
 * items, columns and controls, holding the controls as plain objects and searching them by object
 * code.
 */
using System.Collections.Generic;
using System.Linq;
using Allabex.Core.Collections;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;

namespace WebBudget
{
	public class DocumentControlTemplate
	{
		public string Alias;
		public string AspType;
		public string ObjCode;
		public string ID;
		public string ParentID;
		public string Title;
		public SerializableDictionary<string, string> Attributes;
		public string Type;

		public DocumentControlTemplate()
		{
		}
	}

	public class DocumentControl : DocumentControlTemplate
	{
		public bool AllowEmpty;
		public bool AutoFill;
		public string ClassName;
		public string CLostFocus;
		public string CDictMethod;
		public string CopyMethod;
		public string Editable;
		public string InputMask;
		public string FD;
		public string FK;
		public object Data;
		public List<string> Grids;

		public DocumentControl()
		{
		}
	}

	public class DocumentTab : DocumentControlTemplate
	{
		public List<DocumentControl> Tabs;

		public DocumentTab()
		{
		}
	}

	public class DocumentGrid : DocumentControlTemplate
	{
		public string CopyMethod;
		public ExtJSPattern.ExtGridModel gridModel;

		public DocumentGrid()
		{
		}
	}

	public class ClientDocumentEditIdentifier
	{
		public int MinLink;
		public string ObjectCode;
		public string Link;
		public string VarLink;
		public string Stamp;
		public string FilterDataDocCode;
		public string FilterDataCMode;
		public string FilterDataRid;

		public ClientDocumentEditIdentifier()
		{
		}
	}

	public class DocumentModel
	{
		public int MinLink;
		public string RN;
		public string Code;
		public string Link;
		public string CurrData;
		public string BeginData;
		public string EndData;
		public object Data;
		public object CustomObject;
		public bool ReadOnly;
		public bool AccessMaskOnEdit;
		public string Mode;
		public string BrLboType;
		public string ObjLoadCompleteEventJS;
		public string ObjSaveCompleteEventJS;
		public string UrlStartProtocol;
		public SerializableDictionary<string, string> Attributes;
		/// <summary>
		/// Held as object, but ControlByObjCode casts every item to DocumentControlTemplate and
		/// reads its ObjCode, so items must be controls, tabs or grids and not null.
		/// </summary>
		public List<object> Controls;
		public List<ExtToolBar.ExtItemTB> tbItems;
		public List<string> Summs;
		public ObjectAliases ObjectAliases;
		public ClientDocumentEditIdentifier ClientIdentifier;
		public List<List<ColumnSchema>> Columns;

		/// <summary>
		/// Returns the first control whose ObjCode matches key by Utils.IsStringsEqual, or null
		/// when none matches. An empty key returns null without touching Controls; any other key
		/// needs Controls to be set.
		/// </summary>
		public object ControlByObjCode(string key)
		{
			if (!Utils.IsStringEmpty(key))
			{
				return Controls.Cast<DocumentControlTemplate>().FirstOrDefault(control => Utils.IsStringsEqual(key, control.ObjCode));
			}
			return null;
		}

		public DocumentModel()
		{
		}
	}
}
