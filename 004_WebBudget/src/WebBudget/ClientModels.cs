/*
 * Copies the settings of a DocumentList into objects made only of public fields, one class per
 * kind of list. The base constructor reads the shared list parameters, toolbar items and schema
 * settings, and every subclass calls it first before adding its own data. A tree client also
 * carries the list's JSON tree data, and the grid client carries the row counts, status text and
 * grid model. The boolean flags set in the constructors mark which kind of list an instance
 * describes.
 */
using System.Collections.Generic;
using Allabex.Core;
using System.Web;
using System;
using ExtJSPattern;

namespace WebBudget
{
    public class DocumentListClientBase
    {
        public bool IsList;
        public string Code;
        public string Link;
        public string LinkVar;
        public string CloseCode;
        public string Title;
        public string JS_InitEdit;
        public string reqLink;
        public string sWorkMode;
        public string SettsForEdit;
        public string RequestCode;
        public string ListParamsID;
        public string EODExportCode;
        public string EODImportCode;
        public List<ExtToolBar.ExtItemTB> TbItems;

        public DocumentListClientBase(DocumentList dl) {
            IsList = true;
            // Code and CloseCode are lower-cased, while Title, LinkVar and the other strings are
            // copied unchanged.
            Code = dl.ListParams.ObjectCode.ToLower();
            // Only the first entry of a comma-separated Links value is kept, so "a,b" gives "a";
            // an empty Links gives an empty string rather than null.
            Link = Utils.IsStringEmpty(dl.ListParams.Links) ? "" : dl.ListParams.Links.Split(',')[0];
            LinkVar = dl.ListParams.LinkVar;
            CloseCode = dl.CloseCode.ToLower();
            Title = dl.ListParams.Title;
            JS_InitEdit = dl.JS_InitEdit;
            SettsForEdit = dl.SettsForEdit;
            RequestCode = dl.ListParams.CallerCode;
            TbItems = dl.ExtToolBar.extItemsTB;
            ListParamsID = dl.ListParams.CacheID;
            // When the schema has no settings, both EOD codes stay null instead of throwing.
            EODExportCode = (dl.Schema.Settings == null) ? null : dl.Schema.Settings.EODExportCode;
            EODImportCode = (dl.Schema.Settings == null) ? null : dl.Schema.Settings.EODImportCode;
        }
    }

    public class DocumentListTreeClient: DocumentListClientBase
    {
        public bool IsTree;
        public string TreeJsonData;

        public DocumentListTreeClient(DocumentList dl): base(dl) {
            IsTree = true;
            TreeJsonData = dl.GetJSONTreeData();
        }

    }

    public class DocumentListDocTreeClient: DocumentListTreeClient
    {
        /// <summary>
        /// Only this flag is added; the tree data and IsTree come from the tree client's
        /// constructor.
        /// </summary>
        public bool IsDocTree;

        public DocumentListDocTreeClient(ListDocTree ldt): base(ldt) {
            IsDocTree = true;
        }

    }

    public class DocumentListPrimaryClient : DocumentListTreeClient
    {
        /// <summary>
        /// Only this flag is added on top of the tree client's data.
        /// </summary>
        public bool IsPrimary;

        public DocumentListPrimaryClient(PrimaryList pl): base(pl) {
            IsPrimary = true;
        }

    }

  public class DocumentListClient: DocumentListClientBase
  {
        public int LRowCount;
        public int LMaxRowCount;
        public string StatusBarText;
        public ExtGridModel ExtGridModel;

        public DocumentListClient(DocumentList dl): base(dl) {
            LRowCount = dl.LRowCount;
            LMaxRowCount = dl.LMaxRowCount;
            StatusBarText = dl.StatusBarText;
            ExtGridModel = dl.GridModel;
        }
  }
}
