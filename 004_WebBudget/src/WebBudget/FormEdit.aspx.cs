/*
 * Opens a document for editing from query-string parameters: dt is the document code, rt the table
 * code, dl, dm the mode, vl the view link, up, and cd the copy flag. In "copytodraft" mode the
 * document code is replaced by a draft code fetched from the domain layer. A Document wrapper is
 * built next. For reports, the first generated HTML row is written straight to the response and
 * processing stops. Otherwise the toolbar and title are set, the load macro runs, and the document
 * model is serialized to the client as "documentModel".
 */
using Allabex.Core;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Webservice.Lib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebBudget;

namespace WebBudget
{
    public partial class FormEdit : Page
    {
        protected System.Web.UI.WebControls.Literal pageTitle;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        private Document m_document;
        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string code = Request.QueryString["dt"];
            string tblCode = Request.QueryString["rt"];
            string dlCode = Request.QueryString["dl"];
            string mode = Request.QueryString["dm"];
            string varLink = Request.QueryString["vl"];
            string usePage = Request.QueryString["up"];

            //копируем документ
            bool isCopyDocument = Request.QueryString["cd"] == "1";

            // A missing mode becomes the literal text "null", so the comparison below and the
            // Document constructor never receive a null mode.
            mode = mode ?? "null";
            // An empty rt falls back to dt. For example, ?dt=A with no rt gives tblCode "A", which
            // is also the value passed to GetDraftCode.
            tblCode = Utils.IsStringEmpty(tblCode) ? code : tblCode;
            
            if (mode == "copytodraft") {
                code = DomainProxy<string>.ExecuteCommand(
                       new DomainCommand<string>(new DocumentAdapter().GetDraftCode),
                       CommandArgumentsBuilder.Create(new object[] { tblCode }));
            }

            // create document wrapper
            m_document = new Document(code, dlCode, mode, String.Empty, tblCode, varLink, isCopyDocument, usePage);
            // The report path skips InitWebForm and the macro, and nothing else is added to the
            // response after the written row.
            if (m_document.Data.isReport)
            {
                CommandArguments ca = CommandArgumentsBuilder.Create();
                Response.Write(HtmlReportHelper.GetHtmlCodeRow(ca, m_document.Data.DocEditOutcome.Data)[0]);
                return;
            }
            // The toolbar and title are set before the load macro runs, and the document model is
            // read only after both steps.
            InitWebForm();

            // execute macro script
            MacrosManager.OnLoadCompleteEvent(m_document, Page);
            
            DocumentModel documentModel = m_document.GetDocumentModel();
            // pass document model to the client side
            ClientScript.RegisterArrayDeclaration("documentModel", UtilsConvert.ConvertJsonNS(documentModel));     
        }

        /// <summary>
        /// The title uses the format "{1} - [{0}]", so the caption comes first and the schema title
        /// follows in brackets. The caption is the copy marker when DoCopy is set. Otherwise it is
        /// the access protocol text when that is non-empty, and the editing caption when it is
        /// empty.
        /// </summary>
        private void InitWebForm()
        {
            // create toolbar
            InitToolBar();
            
            // title
            pageTitle.Text = string.Format("{1} - [{0}]",
                m_document.Schema.Settings.Title,
                m_document.DoCopy ? "КОПИРОВАНИЕ" : (Utils.IsStringEmpty(m_document.Data.DocEditOutcome.AccessProtocol) ?
                "Редактирование" : m_document.Data.DocEditOutcome.AccessProtocol));
        }

        private void InitToolBar()
        {
            // An empty VarLink gives view code 0. Any other value must be integer text, otherwise
            // Convert.ToInt32 throws a FormatException.
            int viewCode = Utils.IsStringEmpty(m_document.VarLink) ? 0 : Convert.ToInt32(m_document.VarLink);
            m_document.ExtToolbar = new ExtToolBar(m_document.Code, BaseToolbarAdapter.Visible.OnlyTop, 0, 0, viewCode);
            
            // disable save button if document is read-only
            ExtToolBar.ExtItemTB saveButton = m_document.ExtToolbar.extItemsTB.Find(p => p.id_start == "button_save");
            // The save button is disabled only when the toolbar contains an item with id_start
            // "button_save" and the document is read-only. A missing button is simply skipped.
            if (saveButton != null && m_document.Data.DocEditOutcome.ReadOnly) saveButton.enabled = false;
        }
    }
}
