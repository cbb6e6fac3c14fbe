/*
 * Shows a selection window over a budget classification dictionary and renders it as a paged grid,
 * a panel of form controls, or both with tab buttons. On the first plain request, Page_Load reads
 * the posted form fields into a DictionaryParametrs, saves it, prepares the dictionary and builds
 * the page. InsertCurrentBK puts the caller's current code at the top of the data and writes the
 * table to WBCache. Later grid requests rebuild the parameters from the dictionary code that was
 * stored in ViewState, and that ViewState is kept in the Session instead of the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infragistics.WebUI.UltraWebGrid;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace WebBudget
{
  /// <summary>
  /// Session state is required because both the page state and the dictionary code needed by later
  /// grid requests live in the Session.
  /// </summary>
  public class FormDictKBKselect : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
  {

    #region методы представляющие функциональность страницы

    #region контрол(ы) для работы справочника

    /// <summary>
    /// The page state comes from the Session key written by SavePageStateToPersistenceMedium, so it
    /// is null if that key was never written in this session.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
      return Session["dictionarytabs"];
    }

    /// <summary>
    /// Session.Add replaces any earlier value under the same key, so only the last rendered page
    /// state in the session is kept.
    /// </summary>
    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
      Session.Add("dictionarytabs", viewState);
    }

    /// <summary>
    /// Runs on every grid data request, including postbacks, where InitSettings has not run. It
    /// restores the dictionary code from ViewState ("dc", written in InitSettings), rebuilds the
    /// parameters with DictionaryParametrs.Current and binds the filtered view. InitializeLayout
    /// later reads the m_dictParametrs set here.
    /// </summary>
    private void uwgDictionary_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
    {
      m_docCode = this.ViewState["dc"] as string;
      m_dictParametrs = DictionaryParametrs.Current(m_docCode);
      DataView records = DictionaryManager.DictionaryFilteredSource(m_dictParametrs);
      // A missing data view stops the request with a logged exception instead of binding an empty
      // grid.
      if (records == null)
      {
        Logger.Error("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
        throw new Exception("Ошибка инициализации данных грида справочника (dictionaryRecords == null)");
      }
      this.uwgDictionary.DataSource = records; ;
    }

    /// <summary>
    /// Relies on m_dictParametrs already being set, by InitSettings on the first load or by
    /// InitializeDataSource on grid requests. The page size of 20 matches the "cRIP" hidden field
    /// written in InitWebForm.
    /// </summary>
    private void uwgDictionary_InitializeLayout(object sender, Infragistics.WebUI.UltraWebGrid.LayoutEventArgs e)
    {
      try
      {
        //инициализация страниц
        e.Layout.Pager.AllowPaging = true;
        e.Layout.Pager.PageSize = 20;
        uwgDictionary.DisplayLayout.RowsRange = 20;

        // The select-fields table holds FIELD_DATA (the column key) and TITLE (the caption) for
        // each visible column. Column layout is changed only when FIELD_DATA is present.
        DataTable dtSelectFields = DictionaryParametrs.Current(m_dictParametrs.DictionaryCode).Schema.SelectFields;
        if (dtSelectFields.Columns.Contains("FIELD_DATA"))
        {
          foreach (UltraGridColumn column in this.uwgDictionary.DisplayLayout.Bands[0].Columns)
          {
            // Lower-casing also makes the exact == "checked" test below match keys such as
            // "CHECKED".
            column.Key = column.Key.ToLower();  //для того чтобы регистронезависимо находил
            // Without wildcards, LIKE acts as an equality match here, e.g. key "dep" gives
            // "[FIELD_DATA] like 'dep'".
            string filterString = string.Format("[FIELD_DATA] like '{0}'", column.Key);
            DataRow[] rowsSelection = dtSelectFields.Select(filterString);
            //--------заголовки колонок------------------------------------------------------
            //заголовки колонок
            if (rowsSelection.Length == 1 && dtSelectFields.Columns.Contains("TITLE") && !Utils.IsStringsEqual(column.Key, "checked"))
            {
              // A caption is set only when exactly one schema row matches. Zero or several matches
              // fall through to the branches below.
              column.Header.Caption = rowsSelection[0]["TITLE"].ToString();
            }
            //--------множественный выбор-----------------------------------------------------
            else if (m_dictParametrs.IsMultiSelect && column.Key == "checked")
            {
              // The checkbox column is editable even though InitUWGdictionary sets the grid
              // default to no updates, and Move(0) makes it the first column.
              column.Header.Caption = "M";
              column.Type = Infragistics.WebUI.UltraWebGrid.ColumnType.CheckBox;
              column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.Yes;
              column.Move(0);
            }
            //--------прочие случаи-----------------------------------------------------------
            //скрываем прочие колонки
            else
            {
              // The "checked" column is also hidden here when the dictionary is not multi-select.
              column.Hidden = true;
            }
          }
        }

        //для кбк очищаем заголовки и показываем все колонки
        if (m_dictParametrs.DictionaryCode.IndexOf("^") != -1)
        {
          // For codes that contain '^', this loop undoes the captions and hiding from the loop
          // above: every column is shown with an empty header.
          foreach (UltraGridColumn column in this.uwgDictionary.DisplayLayout.Bands[0].Columns)
          {
            column.Header.Caption = "";
            column.Hidden = false;
          }
        }

        // The saved grid settings are applied last, so they take effect after the captions and
        // visibility set above.
        UwgWrapper.SetGridSettings(uwgDictionary, m_dictParametrs.GridSettings, GridSettings.MODE.XML);
      }
      catch (Exception exc)
      {
        // Only the message text of the inner exception is carried into the new exception.
        string msgErrorInitLayout = string.Format("Ошибка инициализации вида грида справочника [{0}]", exc.Message);
        Logger.Error(msgErrorInitLayout);
        throw new Exception(msgErrorInitLayout);
      }
    }
    #endregion

    #region Web Form Designer generated code

    /// <summary>
    /// The grid event handlers must be attached before base.OnInit so they are in place before the
    /// grid raises its events.
    /// </summary>
    protected override void OnInit(EventArgs e)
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
      this.uwgDictionary.InitializeLayout += new Infragistics.WebUI.UltraWebGrid.InitializeLayoutEventHandler(this.uwgDictionary_InitializeLayout);
      this.uwgDictionary.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(this.uwgDictionary_InitializeDataSource);

    }
    #endregion

    /// <summary>
    /// Событие срабатывает при загрузке формы на экран.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
      //при постбэках весь код не выполняется
      if (IsPostBack) { return; }
      //при коллбеках весь код не выполняется
      if (IsCallback) { return; }
      // The rest of Page_Load runs only on the first plain request, so InitSettings,
      // PrepareDictionary and InitWebForm are not repeated on postbacks or callbacks.
      Logger.Info("Вызов окна справочника.");
      // No-cache makes each opening of the window go back to the server instead of reusing a
      // cached copy.
      this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
      //регистрируем для Ajax Pro
      AjaxPro.Utility.RegisterTypeForAjax(typeof(A_FormDictionary));
      // These registrations let client script call server methods of A_FormDictionary and FormEdit
      // through AjaxPro.
      AjaxPro.Utility.RegisterTypeForAjax(typeof(FormEdit));
      //инициализируем параметры справочника
      InitSettings();
      //проверяем справочник
      DictionaryManager.PrepareDictionary(m_dictParametrs);
      //инициализируем вебформу
      this.InitWebForm();
    }

    /// <summary>
    /// Инициализация переменных класса.
    /// </summary>
    private void InitSettings()
    {
      // Builds a fresh DictionaryParametrs from the posted form fields and saves it. The order of
      // the steps is InitSettings, then PrepareDictionary, then InitWebForm.
      Logger.Info("Инициализация DictionaryParametrs.");

      //получаем код документа
      this.m_mode = Request.Form["mode"];
      // dictCode is the only required field. An empty value throws before anything is stored.
      this.m_docCode = Request.Form["dictCode"];
      if (Utils.IsStringEmpty(this.m_docCode))
      { throw new Exception("Не задан код справочника"); }
      // This stored code is the only way InitializeDataSource can find the dictionary on later
      // requests, because InitSettings does not run on them.
      this.ViewState["dc"] = this.m_docCode;
      //инициализируем параметры справочника
      m_dictParametrs = new DictionaryParametrs();
      m_dictParametrs.DictionaryCode = m_docCode;
      // The remaining fields are copied as posted. A field absent from the form leaves its
      // property null.
      m_dictParametrs.CallerCode = Request.Form["docCode"];
      m_dictParametrs.InKBKselect_docLinkValue = Request.Form["docLinkValue"];
      m_dictParametrs.InKBKselect_docData = Request.Form["docData"];
      m_dictParametrs.InKBKselect_currBKvalue = Request.Form["currBKvalue"];
      m_dictParametrs.InKBKselect_corrValue = Request.Form["corrValue"];
      m_dictParametrs.InKBKselect_accountValue = Request.Form["accountValue"];
      m_dictParametrs.InKBKselect_dateValue = Request.Form["dateValue"];
      m_dictParametrs.InKBKselect_cDictSums = Request.Form["cDictSums"];
      m_dictParametrs.InKBKselect_cColSums = Request.Form["cColSums"];
      m_dictParametrs.InKBKselect_cCondDelete = Request.Form["cCondDelete"];
      m_dictParametrs.InKBKselect_currCellValue = Request.Form["currCellValue"];
      m_dictParametrs.InKBKselect_currFullBKvalue = Request.Form["allDataCurrBKvalue"];
      m_dictParametrs.InKBKselect_cellNameForCurrValue = Request.Form["cellNameForCurrValue"];
      m_dictParametrs.InKBKselect_addKBKAny = Request.Form["addKBKAny"];
      m_dictParametrs.InKBKselect_gridLinkName = Request.Form["gridLinkName"];
      m_dictParametrs.InKBKselect_gridLinkValue = Request.Form["gridLinkValue"];
      m_dictParametrs.InKBKselect_initFormProg = Request.Form["initFormProg"];
      m_dictParametrs.InKBKselect_Postfix = Request.Form["Postfix"];
      m_dictParametrs.InKBKselect_dtct = Request.Form["dtct"];
      // The two flags are true only when the field compares equal to "1". Any other value or a
      // missing field gives false.
      m_dictParametrs.InKBKselect_useGrid = Utils.IsStringsEqual("1", Request.Form["useGrid"]);
      m_dictParametrs.InKBKselect_byRelBK = Utils.IsStringsEqual("1", Request.Form["byRelBK"]);

      // Если значение корреспонденции пустое, то передаем пустое значение.
      m_dictParametrs.InKBKselect_corrValue = Utils.IsStringEmpty(m_dictParametrs.InKBKselect_corrValue) ? "NULL" : m_dictParametrs.InKBKselect_corrValue;
      // Like the correspondence value, an empty account becomes the literal text "NULL" instead of
      // an empty string.
      m_dictParametrs.InKBKselect_accountValue = Utils.IsStringEmpty(m_dictParametrs.InKBKselect_accountValue) ? "NULL" : m_dictParametrs.InKBKselect_accountValue;
      // A dot-separated day.month.year date is reversed into yearmonthday with no separators, e.g.
      // "dd.mm.yyyy" becomes "yyyymmdd". An empty date stays "". A non-empty value with fewer than
      // three parts throws.
      m_dictParametrs.InKBKselect_dateValue = !Utils.IsStringEmpty(m_dictParametrs.InKBKselect_dateValue) ? m_dictParametrs.InKBKselect_dateValue.Split('.')[2] + m_dictParametrs.InKBKselect_dateValue.Split('.')[1] + m_dictParametrs.InKBKselect_dateValue.Split('.')[0] : "";
      // The mode must be set before Save so the saved parameters, later read through
      // DictionaryParametrs.Current, carry KBK_SELECT.
      m_dictParametrs.Mode = DictionaryParametrs.MODE.KBK_SELECT;
      m_dictParametrs.Save();
      Logger.Info("Инициализация DictionaryParametrs закончена.");
    }

    /// <summary>
    /// Инициализация HTML формы. Размещает на странице все переданные формой грид, контролы и пр.
    /// </summary>
    private void InitWebForm()
    {
      // InsertCurrentBK changes dictData before the captions, start values and documentData field
      // are built from it, so the inserted row appears in all of them.
      DataTable dictData = DictionaryManager.DictionarySource(m_dictParametrs);
      this.InsertCurrentBK(dictData);
      Header.Title = "Справочник [" + m_dictParametrs.Schema.Properties.Name + "]";
      // The count comes from TotalCountRecords, not from dictData.Rows, and decides whether start
      // values are filled and what the total-records label shows.
      this.m_countKBK = DictionaryManager.TotalCountRecords(m_dictParametrs.DictionaryCode);
      // формируем строку-заголовок для колонок справочника
      string captions = "";
      foreach (DataColumn capt in dictData.Columns)
      {
        // Every column name is followed by '|', e.g. columns dep and div give "dep|div|".
        captions += capt.ColumnName + "|";
      }

      // определяем стартовые значения в случае единственной записи в справочнике
      string startXMLValues = "";
      // With a single record, its values are sent in column order in the same '|'-joined form as
      // the captions, so the client can pair values with names.
      if (this.m_countKBK == 1)
      {
        foreach (DataColumn col in dictData.Columns)
        {
          startXMLValues += String.Format("{0}|", dictData.Rows[0][col]);
        }
      }
      // These hidden fields carry the dictionary state to client script. They are written only on
      // the first load because InitWebForm runs nowhere else.
      this.RegisterHiddenField("hihLinks", ",");
      this.RegisterHiddenField("hihFilter", "");
      this.RegisterHiddenField("hihKBKMode", m_mode);
      this.RegisterHiddenField("hMode", "kbkselect");
      this.RegisterHiddenField("hihStartValues", startXMLValues);
      this.RegisterHiddenField("hihColumnNames", captions);
      // The close and open codes are lower-cased before they go to the client.
      this.RegisterHiddenField("hihCloseCode", m_dictParametrs.CloseCode.ToLower());
      this.RegisterHiddenField("hihOpenCode", m_dictParametrs.OpenCode.ToLower());
      this.RegisterHiddenField("documentData", Utils.StringByDataTable(dictData));
      this.RegisterHiddenField("fullGridsInfo", "uwgDictionary^0^link^|");
      // "20" matches the page size set in InitializeLayout.
      this.RegisterHiddenField("cRIP", "20");
      this.RegisterHiddenField("dictionaryCode", m_dictParametrs.DictionaryCode);
      this.RegisterHiddenField("m_dictionaryCode", m_dictParametrs.DictionaryCode);
      this.RegisterHiddenField("m_documentCode", m_dictParametrs.DictionaryCode);
      this.RegisterHiddenField("functionOpenFormEdit", m_dictParametrs.InKBKselect_initFormProg);
      // useGrid chooses between the "multy" and "single" client selection modes.
      this.RegisterHiddenField("hihDFmulty", m_dictParametrs.InKBKselect_useGrid ? "multy" : "single");

      // m_document is still unassigned at this point on the first load, because
      // InitControlsDictionary runs only in the mode branches below.
      MacrosManager.OnLoadCompleteEvent(this.m_document, this.Page);

      #region Формируем страницу в соответсвии с mode

      //выбор по справочнику
      if (Utils.IsStringsEqual(m_mode, "1"))
      {
        // Mode "1" shows only the grid: the tab buttons and the controls panel are hidden, and the
        // grid panel fills the window.
        this.btBK.Visible = false;
        this.btAddon.Visible = false;
        this.pnControls.Visible = false;
        this.pnGrid.Style.Value = "position:absolute; top:0px; width:100%; height:95%;";
        this.InitUWGdictionary();
        // No controls document is created in this mode, so the sum-attribute and control-ID fields
        // are sent empty.
        this.RegisterHiddenField("m_SumAttributes", "");
        this.RegisterHiddenField("ObjFieldDatas", "");
        this.btExecute.Attributes["onclick"] = "ExecuteKBKselect(); return false;";
        return;
      }

      //выбор по доп. реквизиту
      if (Utils.IsStringsEqual(m_mode, "2"))
      {
        // Mode "2" shows only the controls panel and never builds the grid.
        this.btBK.Visible = false;
        this.btAddon.Visible = false;
        this.pnGrid.Visible = false;
        this.pnControls.Style.Value = "position:absolute; top:22px; width:100%; height:100%;";
        this.btExecute.Attributes["onclick"] = "ExecuteKBKselect(); return false;";
        // InitControlsDictionary must run before the next two lines because it creates the
        // m_document they read.
        this.InitControlsDictionary();
        this.RegisterHiddenField("m_SumAttributes", string.Join("|", m_document.SumAttributes.ToArray()));
        this.RegisterHiddenField("ObjFieldDatas", Document.ControlIDs(((IForm)m_document).Controls));
        return;
      }
      //прочие случаи - выбор по табам
      {
        // Any other mode, including a missing one, builds both the grid and the controls, and the
        // tab buttons switch panels on the client.
        this.InitUWGdictionary();
        this.InitControlsDictionary();
        this.btBK.Attributes["onclick"] = "ChangeTabKBKselect('pnBK'); return false;";
        this.btAddon.Attributes["onclick"] = "ChangeTabKBKselect('pnControls'); return false;";
        this.btExecute.Attributes["onclick"] = "ExecuteKBKselect(); return false;";
        this.pnGrid.Style.Value = "position:absolute; top:33px; width:100%; height:95%;";
        this.pnControls.Style.Value = "position:absolute; top:33px; width:100%; height:95%;";
        this.RegisterHiddenField("m_SumAttributes", string.Join("|", m_document.SumAttributes.ToArray()));
        this.RegisterHiddenField("ObjFieldDatas", Document.ControlIDs(((IForm)m_document).Controls));
      }
      #endregion

    }

    private void InitControlsDictionary()
    {
      // A new Document for the dictionary is assigned to m_document and drawn into pnControls,
      // which the mode branches read for sum attributes and control IDs.
      m_document = new Document(m_dictParametrs.DictionaryCode, "0", "null", "1");
      m_document.Draw(pnControls);
    }

    private void InitUWGdictionary()
    {
      #region установка свойств для грида
      // Sets up the grid once on the first load. Later requests restore these settings through the
      // page state.
      try
      {
        this.uwgDictionary.DisplayLayout.Images.ImageDirectory = @"images/ig";
        this.uwgDictionary.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
        this.uwgDictionary.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.AfterRowActivateHandler = "ActivateRowDictKBKselect";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.AfterCellUpdateHandler = "CellClickHandlerDictionary";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.DblClickHandler = "DblClickHandlerDictionary";
        // The XmlHttp handlers serve the XML load-on-demand set below, where pages and rows come
        // from the server through client requests.
        this.uwgDictionary.DisplayLayout.ClientSideEvents.BeforeXmlHttpRequest = "BeforeXmlHttpRequestDict";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.AfterXmlHttpResponseProcessed = "AfterXmlHttpResponseProcessedDict";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.XmlHTTPResponseHandler = "XmlHTTPResponseHandlerDict";
        this.uwgDictionary.DisplayLayout.ClientSideEvents.KeyDownHandler = "ClickHandlerDictionary";

        this.uwgDictionary.DisplayLayout.ScrollBarView = Infragistics.WebUI.UltraWebGrid.ScrollBarView.Both;
        this.uwgDictionary.DisplayLayout.ScrollBar = Infragistics.WebUI.UltraWebGrid.ScrollBar.Automatic;
        //--------------------------------------------
        this.uwgDictionary.Height = Unit.Percentage(92);
        this.uwgDictionary.DisplayLayout.CellClickActionDefault = Infragistics.WebUI.UltraWebGrid.CellClickAction.CellSelect;
        this.uwgDictionary.DisplayLayout.AllowAddNewDefault = Infragistics.WebUI.UltraWebGrid.AllowAddNew.No;
        this.uwgDictionary.DisplayLayout.AllowDeleteDefault = Infragistics.WebUI.UltraWebGrid.AllowDelete.No;
        this.uwgDictionary.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
        this.uwgDictionary.DisplayLayout.TableLayout = Infragistics.WebUI.UltraWebGrid.TableLayout.Fixed;
        this.uwgDictionary.DisplayLayout.SelectTypeColDefault = Infragistics.WebUI.UltraWebGrid.SelectType.Single;
        this.uwgDictionary.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
        this.uwgDictionary.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Fixed;

        this.uwgDictionary.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;
        this.uwgDictionary.DisplayLayout.LoadOnDemand = Infragistics.WebUI.UltraWebGrid.LoadOnDemand.Xml;
        this.uwgDictionary.DisplayLayout.Pager.AllowPaging = true;
        this.uwgDictionary.DisplayLayout.Pager.StyleMode = Infragistics.WebUI.UltraWebGrid.PagerStyleMode.NextPrevFirstLast;

        FontUnit fu = FontUnit.Point(8);
        this.uwgDictionary.Font.Size = fu;
        this.uwgDictionary.Font.Name = "Verdana";
        this.uwgDictionary.DisplayLayout.FrameStyle.Font.Size = fu;
        this.uwgDictionary.DisplayLayout.FrameStyle.Font.Name = "Verdana";
        this.uwgDictionary.DisplayLayout.HeaderStyleDefault.Font.Size = fu;
        this.uwgDictionary.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
        this.uwgDictionary.DisplayLayout.RowStyleDefault.Font.Size = fu;
        this.uwgDictionary.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";

        string gridSettings = m_dictParametrs.GridSettings;
        // The one-pixel default width is used only when the first '|'-separated part of the saved
        // settings is non-empty, e.g. "w|x" qualifies but "|x" and null do not.
        if (gridSettings != null && !Utils.IsStringEmpty(gridSettings.Split('|')[0]))
        {
          this.uwgDictionary.DisplayLayout.ColWidthDefault = Unit.Pixel(1);
        }

      }
      catch (Exception exeption)
      {
        Logger.Error(@"Ошибка установки свойств гриду", exeption);
        throw exeption;
      }
      #endregion

      #region установка клиентских обработчиков событий
      // Each client handler returns false so the image button does not post the page back.
      this.ibFilter.Attributes["onclick"] = "MakeFilterOnClient();return false;";
      this.ibSave.Attributes["onclick"] = "Dict_SaveGridSettings();return false;";

      // GotoPage codes used here: 1 next, 2 previous, 3 first, 4 last.
      ibPrev.Attributes["onclick"] = "GotoPage(2);return false;";
      ibNext.Attributes["onclick"] = "GotoPage(1);return false;";
      ibEnd.Attributes["onclick"] = "GotoPage(4);return false;";
      ibBegin.Attributes["onclick"] = "GotoPage(3);return false;";
      tbPageNumber.Attributes["onKeyPress"] = "return PageKeyPressed();";

      #endregion

      this.captFilt.Text = " ";
      this.tbPageNumber.Text = "1";
      // The page count label shows the text returned by GetPagesCount, and the record total
      // repeats m_countKBK from InitWebForm.
      this.lbTotalPages.Text = DictionaryManager.GetPagesCount(m_dictParametrs.DictionaryCode);
      this.lbTotalCountRecords.Text = string.Format(".  Всего записей: {0}", m_countKBK);
    }



    /// <summary>
    /// В случаи когда копируем данные, для выбора значения в кбк
    /// вставляем их в 1 строку, проверяяя на дубли.
    /// </summary>
    /// <param name="data"></param>
    private void InsertCurrentBK(DataTable data)
    {
      // Если нет текущего значения кбк, то выходим.
      if (Utils.IsStringEmpty(m_dictParametrs.InKBKselect_currFullBKvalue.Replace("|", "").Replace(" ", "")))
      { return; }

      // Если мы перезагружаем страницу, то текущее значение уже вставлено давно.
      if (Utils.IsStringsEqual("focus", Request.Form["action"]))
      { return; }


      // The posted value is '|'-separated with at least 21 parts: 0–6 fill dep through lcl, 7–13
      // fill cdep through clcl, and 14–20 fill the *_n columns.
      string[] bkA = m_dictParametrs.InKBKselect_currFullBKvalue.Split('|');
      // The key joins parts 7–13 with dots, e.g. 01,02,03,04,05,06,07 become
      // "01.02.03.04.05.06.07".
      string code = String.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}",
        bkA[7], bkA[8], bkA[9], bkA[10], bkA[11], bkA[12], bkA[13]);

      // DataColumnCollection.Contains ignores case, so an existing "CODE" or "code" column is
      // reused and not added twice.
      if (!data.Columns.Contains("code"))
      {
        data.Columns.Add("CODE", typeof(string));
      }

      // Если есть запись с таким кодом то удаляем найденную запись.
      DataRow[] rowsSelection = data.Select(String.Format("CODE='{0}'", code.Replace("'", "''")));
      if (rowsSelection.Length != 0)
      {
        // Only the first matching row is removed before the current code is inserted again, so
        // that row is not shown twice.
        data.Rows.Remove(rowsSelection[0]);
      }

      DataRow row = data.NewRow();
      FormData.SetValueToDataRow(row, "dep", bkA[0]);
      FormData.SetValueToDataRow(row, "div", bkA[1]);
      FormData.SetValueToDataRow(row, "tgt", bkA[2]);
      FormData.SetValueToDataRow(row, "exp", bkA[3]);
      FormData.SetValueToDataRow(row, "item", bkA[4]);
      FormData.SetValueToDataRow(row, "add_bk", bkA[5]);
      FormData.SetValueToDataRow(row, "lcl", bkA[6]);

      FormData.SetValueToDataRow(row, "cdep", bkA[7]);
      FormData.SetValueToDataRow(row, "cdiv", bkA[8]);
      FormData.SetValueToDataRow(row, "ctgt", bkA[9]);
      FormData.SetValueToDataRow(row, "cexp", bkA[10]);
      FormData.SetValueToDataRow(row, "citem", bkA[11]);
      FormData.SetValueToDataRow(row, "cadd_bk", bkA[12]);
      FormData.SetValueToDataRow(row, "clcl", bkA[13]);

      FormData.SetValueToDataRow(row, "dep_n", bkA[14]);
      FormData.SetValueToDataRow(row, "div_n", bkA[15]);
      FormData.SetValueToDataRow(row, "tgt_n", bkA[16]);
      FormData.SetValueToDataRow(row, "exp_n", bkA[17]);
      FormData.SetValueToDataRow(row, "item_n", bkA[18]);
      FormData.SetValueToDataRow(row, "add_bk_n", bkA[19]);
      FormData.SetValueToDataRow(row, "lcl_n", bkA[20]);
      FormData.SetValueToDataRow(row, "code", code);
      // The key is taken after any removal, e.g. 10 remaining rows give prm_key 11.
      FormData.SetValueToDataRow(row, "prm_key", data.Rows.Count + 1);
      // Inserting at index 0 puts the current code first in the grid and in the serialized data.
      data.Rows.InsertAt(row, 0);

      // The cached copy keyed by the dictionary code now holds the reordered table with the
      // current code first.
      WBCache.Set(data, m_dictParametrs.DictionaryCode);
    }

    #endregion

    #region контролы страницы

    protected System.Web.UI.WebControls.Button btBK;
    protected System.Web.UI.WebControls.Button btAddon;
    protected System.Web.UI.WebControls.Panel pnControls;
    protected System.Web.UI.WebControls.ImageButton ibBegin;
    protected System.Web.UI.WebControls.ImageButton ibPrev;
    protected System.Web.UI.WebControls.TextBox tbPageNumber;
    protected System.Web.UI.WebControls.ImageButton ibNext;
    protected System.Web.UI.WebControls.ImageButton ibEnd;
    protected System.Web.UI.WebControls.Label lbCurrentPage;
    protected System.Web.UI.WebControls.Label Label2;
    protected System.Web.UI.WebControls.Label lbTotalPages;
    protected System.Web.UI.WebControls.Label lbTotalCountRecords;
    protected System.Web.UI.WebControls.ImageButton ibSave;
    protected System.Web.UI.WebControls.ImageButton ibFilter;
    protected System.Web.UI.WebControls.Label captFilt;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwgDictionary;
    protected System.Web.UI.WebControls.Panel pnGrid;
    protected System.Web.UI.WebControls.Button btExecute;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    #endregion

    #region блок объявления переменных класса

    /// <summary>
    /// On the first load this is set by InitSettings, and on grid requests by InitializeDataSource.
    /// </summary>
    private DictionaryParametrs m_dictParametrs;
    /// <summary>
    /// Assigned only by InitControlsDictionary, so it stays null in mode "1".
    /// </summary>
    private Document m_document;
    private string m_docCode;
    /// <summary>
    /// Posted "mode": "1" grid only, "2" controls only, anything else both.
    /// </summary>
    private string m_mode;
    /// <summary>
    /// Record total from TotalCountRecords. A value of 1 fills the start values.
    /// </summary>
    private int m_countKBK;
    #endregion
  }
}
