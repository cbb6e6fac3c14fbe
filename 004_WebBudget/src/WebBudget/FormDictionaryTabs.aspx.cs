/*
 * Runs a dictionary picker window with two tabs: a paged grid of dictionary records and a panel of
 * controls drawn by a Document. Only the first GET does the setup. InitSettings builds
 * DictionaryParametrs from the query string, writes hidden fields for client script and saves the
 * parameters. PrepareDictionary then runs, followed by the grid setup, the page count and the
 * controls tab. The grid loads its rows through XML requests, and those requests skip Page_Load.
 * The grid's data and layout handlers therefore fetch the parameters again with
 * DictionaryParametrs.Current. View state for all these requests is kept in the session under
 * "dictionarytabs".
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Infragistics.WebUI.UltraWebGrid;

namespace WebBudget
{
    public class FormDictionaryTabs : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        #region Controls

        protected Button btBK;
        protected Button btAddon;
        protected ImageButton ibBegin;
        protected ImageButton ibPrev;
        protected TextBox tbPageNumber;
        protected ImageButton ibNext;
        protected ImageButton ibEnd;
        protected Label Label1;
        protected Label lbCurrentPage;
        protected Label Label2;
        protected Label lbTotalPages;
        protected Label lbTotalCountRecords;
        protected ImageButton ibFilter;
        protected ImageButton ibRefresh;
        protected ImageButton ibSave;
        protected Label captFilt;
        protected UltraWebGrid uwgDictionary;
        protected Panel pnControls;
        protected Button btExecute;
        protected HtmlForm Form1;

        #endregion

        #region Properties

        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }

        private DictionaryParametrs m_dictionaryParametrs = null;
        private Document m_document = null;

        #endregion

        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session["dictionarytabs"];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            // Session.Add replaces any value already stored under this key, so only the latest
            // view state of this page is kept per session.
            Session.Add("dictionarytabs", viewState);
        }


        #region Grid
        /// <summary>
        /// Page fields start empty on every request, so the parameters are fetched again by the
        /// query-string code instead of using what InitSettings built. A null table is logged and
        /// turned into an exception, so the grid is never bound to nothing.
        /// </summary>
        private void uwgDictionary_InitializeDataSource(object sender, UltraGridEventArgs e)
        {
            m_dictionaryParametrs = DictionaryParametrs.Current(Request.QueryString["dictionaryCode"]);
            DataTable rec = DictionaryManager.DictionarySource(m_dictionaryParametrs);

            if (rec == null)
            {
                Logger.Error("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
                throw new Exception("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
            }

            uwgDictionary.DataSource = rec;
        }

        /// <summary>
        /// Paging is fixed at 20 rows. This handler reads m_dictionaryParametrs.DictionaryCode, so
        /// the field must already be set in this request, either by InitSettings or by the
        /// data-source handler.
        /// </summary>
        private void uwgDictionary_InitializeLayout(object sender, LayoutEventArgs e)
        {
            try
            {
                e.Layout.Pager.AllowPaging = true;
                e.Layout.Pager.PageSize = 20;
                uwgDictionary.DisplayLayout.RowsRange = 20;

                DataTable SelectFields = DictionaryParametrs.Current(m_dictionaryParametrs.DictionaryCode).Schema.SelectFields;

                // Captions from the schema are applied only when the SelectFields table has a
                // FIELD_DATA column; otherwise every column keeps its default caption and
                // visibility.
                if (SelectFields.Columns.Contains("FIELD_DATA"))
                {
                    foreach (UltraGridColumn col in uwgDictionary.DisplayLayout.Bands[0].Columns)
                    {
                        // Keys are lowercased before matching. For example, a column "NAME"
                        // becomes "name" and is looked up with the filter "[FIELD_DATA] like
                        // 'name'". Exactly one match, together with a TITLE column, gives the
                        // caption. No match or several matches hide the column, except "checked"
                        // in multi-select mode.
                        col.Key = col.Key.ToLower();

                        string rowFilter = string.Format("[FIELD_DATA] like '{0}'", col.Key);
                        DataRow[] schemaRecord = SelectFields.Select(rowFilter);
                        if (schemaRecord.Length == 1 && SelectFields.Columns.Contains("TITLE") && !Utils.IsStringsEqual(col.Key, "checked"))
                        {
                            col.Header.Caption = schemaRecord[0]["TITLE"].ToString();
                        }
                        else if (m_dictionaryParametrs.IsMultiSelect && col.Key == "checked")
                        {
                            col.Header.Caption = "M";
                            col.Type = ColumnType.CheckBox;
                            col.AllowUpdate = AllowUpdate.Yes;
                            // Для CheckBox не заадем ширину.
                            // иначе за Width получаем: 0 < x < 30 принудительно выскакивает 30.
                            col.Move(0);
                        }
                        else
                        {
                            col.Hidden = true;
                        }
                    }
                }

                // A dictionary code containing "^" overrides everything above: every column is
                // shown again and all captions are blanked.
                if (m_dictionaryParametrs.DictionaryCode.IndexOf("^") != -1)
                {
                    foreach (UltraGridColumn col in uwgDictionary.DisplayLayout.Bands[0].Columns)
                    {
                        col.Header.Caption = "";
                        col.Hidden = false;
                    }
                }

                // Setting Grid design
                UwgWrapper.SetGridSettings(uwgDictionary, m_dictionaryParametrs.GridSettings, GridSettings.MODE.XML);
            }
            catch (Exception ex)
            {
                // Any failure in layout setup is logged and rethrown as a new exception whose
                // message embeds the original one.
                string message = string.Format("Ошибка инициализации вида грида справочника [{0}]", ex.Message);
                Logger.Error(message);
                throw new Exception(message);
            }
        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            uwgDictionary.InitializeLayout += new InitializeLayoutEventHandler(this.uwgDictionary_InitializeLayout);
            uwgDictionary.InitializeDataSource += new InitializeDataSourceEventHandler(this.uwgDictionary_InitializeDataSource);
        }
        #endregion

        #region Events
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Setup runs only on the first GET. Callbacks and postbacks, such as the grid's XML
            // requests, rely on the session-held view state and on the saved parameters instead.
            if (IsCallback) return;
            if (IsPostBack) return;
                        
            Logger.Info("Вызов окна справочника.");

            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Registers AjaxPro client proxies for this page and two other classes, so client
            // script can call their server methods without a postback.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormDictionaryTabs));
            AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormDictionary));
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormEdit));

            // Order matters: InitSettings creates m_dictionaryParametrs, and every later step in
            // this method reads it.
            InitSettings();

            DictionaryManager.PrepareDictionary(m_dictionaryParametrs);

            InitUWGdictionary();

            lbTotalPages.Text = DictionaryManager.GetPagesCount(m_dictionaryParametrs.DictionaryCode);
            InitControlsDictionary();
        }

        /// <summary>
        /// Takes the UTF-8 bytes of the value, converts them to code page 1251 and decodes the
        /// result as UTF-8 again. For plain ASCII text the bytes are the same in both encodings, so
        /// for example "abc" comes back unchanged.
        /// </summary>
        private static string RecodeQueryValue(string value)
        {
            return Encoding.UTF8.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1251), Encoding.UTF8.GetBytes(value)));
        }

        private void InitSettings()
        {
            Logger.Info("Инициализация DictionaryParametrs.");

            // A missing or empty dictionaryCode stops the page before any parameters are built.
            if (Utils.IsStringEmpty(Request.QueryString["dictionaryCode"]))
                throw new Exception("Не задан код справочника");

            m_dictionaryParametrs = new DictionaryParametrs();
            m_dictionaryParametrs.DictionaryCode = RecodeQueryValue(Request.QueryString["dictionaryCode"]);
            // Both a missing parameter and the literal text "null" give null here; any other value
            // is recoded first.
            m_dictionaryParametrs.ControlValue = Request.QueryString["value"] == "null" || Request.QueryString["value"] == null ? null : RecodeQueryValue(Request.QueryString["value"]);
            m_dictionaryParametrs.ClientFilter = Request.QueryString["ConditionCl"] == "null" || Request.QueryString["ConditionCl"] == null ? null : RecodeQueryValue(Request.QueryString["ConditionCl"]);
            m_dictionaryParametrs.CallerCode = Request.QueryString["callerCode"];
            // Unlike value and ConditionCl, "null" becomes an empty string here, while a missing
            // DFL or callerRN stays null and is not recoded. callerCode is passed through as sent.
            m_dictionaryParametrs.DictionaryFieldList = Request.QueryString["DFL"] == "null" ? "" : Request.QueryString["DFL"];
            m_dictionaryParametrs.CallerRN = Request.QueryString["callerRN"] == "null" ? "" : Request.QueryString["callerRN"];
            m_dictionaryParametrs.Mode = DictionaryParametrs.MODE.OLD_BK;

            // Both codes are lowercased before reaching the client, so they must be non-null by
            // the time InitSettings runs.
            RegisterHiddenField("hihOpenCode", m_dictionaryParametrs.OpenCode.ToLower());
            RegisterHiddenField("hihCloseCode", m_dictionaryParametrs.CloseCode.ToLower());

            RegisterHiddenField("hihFilter", "");
            // The link list starts as a single comma rather than an empty string.
            RegisterHiddenField("hihLinks", ",");
            RegisterHiddenField("hihActiveColumnKey", Request.QueryString["activeColumnKey"]);
            RegisterHiddenField("hihOldValue", Request.QueryString["oValue"]);
            RegisterHiddenField("hihCurrentValue", m_dictionaryParametrs.ControlValue);

            RegisterHiddenField("hihMulltyAndTab", "1");

            RegisterHiddenField("dictionaryCode", m_dictionaryParametrs.DictionaryCode);
            RegisterHiddenField("dfl", m_dictionaryParametrs.DictionaryFieldList);
            // If valuesDFL is missing, the hidden field is registered with a null value.
            RegisterHiddenField("startValues", Request.QueryString["valuesDFL"] == null ? null : RecodeQueryValue(Request.QueryString["valuesDFL"]));
            // The caller's RN is handed to the client under the name m_randomNumber.
            RegisterHiddenField("m_randomNumber", m_dictionaryParametrs.CallerRN);

            captFilt.Text = " ";

            tbPageNumber.Text = "1";

            // Saved only after every field above is set. The grid handlers in later requests
            // obtain the parameters through DictionaryParametrs.Current rather than from this
            // instance.
            m_dictionaryParametrs.Save();

            Logger.Info("Инициализация DictionaryParametrs закончена.");
        }

        private void InitControlsDictionary()
        {
            // The controls tab is a Document built for the same dictionary code and drawn straight
            // into pnControls; the three string arguments are passed as fixed values.
            m_document = new Document(m_dictionaryParametrs.DictionaryCode, "0", "null", "1");
            m_document.Draw(pnControls);

            // Switching tabs and executing happen entirely in the browser; return false stops each
            // button from posting back.
            btBK.Attributes["onclick"] = "ChangeTab('tabgrid'); return false;";
            btAddon.Attributes["onclick"] = "ChangeTab('tabcontrols'); return false;";
            btExecute.Attributes["onclick"] = "Execute(); return false;";
            pnControls.Style.Value = "width:100%; height:100%; position:relative";

            ClientScript.RegisterHiddenField("m_documentCode", m_dictionaryParametrs.DictionaryCode);
            // The document's sum attributes reach the client as one "|"-joined string, for example
            // ["a", "b"] becomes "a|b", and an empty list gives an empty string.
            ClientScript.RegisterHiddenField("m_SumAttributes", string.Join("|", m_document.SumAttributes.ToArray()));
            ClientScript.RegisterHiddenField("ObjFieldDatas", Document.ControlIDs(((IForm)m_document).Controls));
        }

        private void InitUWGdictionary()
        {
            // The window title and the record count come from the schema and the
            // DictionaryManager; the count label's text starts with "].  ".
            Header.Title = "Справочник [" + m_dictionaryParametrs.Schema.Properties.Name + "]";
            lbTotalCountRecords.Text = String.Format("].  Всего записей: {0}", DictionaryManager.TotalCountRecords(m_dictionaryParametrs.DictionaryCode));

            try
            {
                uwgDictionary.DisplayLayout.Images.ImageDirectory = "images/ig";
                uwgDictionary.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
                uwgDictionary.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
                uwgDictionary.DisplayLayout.ClientSideEvents.DblClickHandler = "DblClickHandlerDictionaryTab";
                uwgDictionary.DisplayLayout.ClientSideEvents.AfterSortColumnHandler = "AfterSortColumnHandlerDict";
                uwgDictionary.DisplayLayout.ClientSideEvents.BeforeXmlHttpRequest = "BeforeXmlHttpRequestDict";
                uwgDictionary.DisplayLayout.ClientSideEvents.AfterXmlHttpResponseProcessed = "AfterXmlHttpResponseProcessedDict";
                uwgDictionary.DisplayLayout.ClientSideEvents.XmlHTTPResponseHandler = "XmlHTTPResponseHandlerDict";
                uwgDictionary.DisplayLayout.ClientSideEvents.KeyDownHandler = "ClickHandlerDictionary";
                uwgDictionary.DisplayLayout.ScrollBarView = ScrollBarView.Both;
                uwgDictionary.DisplayLayout.ScrollBar = ScrollBar.Always;
                uwgDictionary.Height = Unit.Percentage(100);
                uwgDictionary.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
                uwgDictionary.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
                uwgDictionary.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
                uwgDictionary.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
                uwgDictionary.DisplayLayout.TableLayout = TableLayout.Fixed;
                uwgDictionary.DisplayLayout.SelectTypeColDefault = SelectType.Single;
                uwgDictionary.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnClient;

                uwgDictionary.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
                // With XML browser level and XML load-on-demand, the grid fetches its rows through
                // background requests instead of rendering them all with the page.
                uwgDictionary.Browser = BrowserLevel.Xml;
                uwgDictionary.DisplayLayout.LoadOnDemand = LoadOnDemand.Xml;

                uwgDictionary.DisplayLayout.Pager.AllowPaging = true;
                uwgDictionary.DisplayLayout.Pager.StyleMode = PagerStyleMode.NextPrev;

                FontUnit fnt = FontUnit.Point(8);
                uwgDictionary.Font.Size = fnt;
                uwgDictionary.Font.Name = "Verdana";
                uwgDictionary.DisplayLayout.FrameStyle.Font.Size = fnt;
                uwgDictionary.DisplayLayout.FrameStyle.Font.Name = "Verdana";
                uwgDictionary.DisplayLayout.HeaderStyleDefault.Font.Size = fnt;
                uwgDictionary.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
                uwgDictionary.DisplayLayout.RowStyleDefault.Font.Size = fnt;
                uwgDictionary.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";

                // Only the first "|"-separated part of the saved grid settings is checked. For
                // example, "120,80|x" sets the default column width to 1 pixel, while "|x" or null
                // leaves it unset.
                string gridSettings = m_dictionaryParametrs.GridSettings;
                if (gridSettings != null)
                {
                    if (!Utils.IsStringEmpty(gridSettings.Split('|')[0]))
                    {
                        uwgDictionary.DisplayLayout.ColWidthDefault = Unit.Pixel(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка установки свойств гриду", ex);
                // A failure is logged together with the exception, then rethrown so the page does
                // not render with a half-configured grid.
                throw ex;
            }

            // clich javascripts functions
            ibFilter.Attributes["onclick"] = "MakeFilterOnClient();return false;";
            ibSave.Attributes["onclick"] = "Dict_SaveGridSettings();return false;";
            ibRefresh.Attributes["onclick"] = "ReloadDictionaryFromServer();return false;";
            // All four navigation buttons share GotoPage, and the argument tells them apart: next
            // 1, previous 2, first 3, last 4.
            ibPrev.Attributes["onclick"] = "GotoPage(2);return false;";
            ibNext.Attributes["onclick"] = "GotoPage(1);return false;";
            ibEnd.Attributes["onclick"] = "GotoPage(4);return false;";
            ibBegin.Attributes["onclick"] = "GotoPage(3);return false;";
            // The browser accepts or cancels each keystroke in the page-number box depending on
            // what PageKeyPressed returns.
            tbPageNumber.Attributes["onKeyPress"] = "return PageKeyPressed();";
        }
        #endregion
    }
}
