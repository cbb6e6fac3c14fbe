/*
 * This page builds an account-state form from the DOCUMENT_ACC_STATE schema, lets the user pick an
 * account, a corresponding account, a date and a draft, and shows the resulting rows in an
 * UltraWebGrid. Clicking the calculate button packs those four choices into a caret-separated
 * "dvl" query value and redirects to the same page with rd=1. On that GET, Page_Load seeds the
 * controls from the value and CalculateAccState runs the SQL procedure named in the schema. It
 * binds the second result table and caches the grid schema named by the first table under
 * "AccState_gridSchema". View state lives in the session and the document lives in WBCache, both
 * keyed by the "rn" query value, so later postbacks such as the Excel export can rebuild the grid
 * rows.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using Infragistics.WebUI.UltraWebToolbar;

namespace WebBudget
{
    /// <summary>
    /// Форма формирования состояния ЛС исполнения БО
    /// </summary>
    /// <see cref="Document.Controls">Создание элементов управления при {Render}</see>
    public class FormAzAccState : System.Web.UI.Page, IRequiresSessionState
    {
        /// <summary>Заголовок страницы</summary>
        protected global::System.Web.UI.WebControls.Literal pageTitle;
        /// <summary>Панель инструментов</summary>
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt;
        /// <summary>Таблица данных</summary>
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
        /// <summary>Таблица результата (панель)</summary>
        protected System.Web.UI.WebControls.Panel uwg_fundament;
        /// <summary>Кнопка выгрузки в xls</summary>
        protected System.Web.UI.WebControls.Button btForPostBackForExportToExcel;
        /// <summary>Группа элементов</summary>
        protected System.Web.UI.WebControls.Panel pnContainer;
        /// <summary>WEB-форма</summary>
        protected System.Web.UI.HtmlControls.HtmlForm Form2;

        // Документ
        private IForm m_document;

        /// <summary>
        /// Form code used to build the Document, to pick the toolbar, as a hidden field, and in
        /// PrepareData to find the SQL procedure name.
        /// </summary>
        private string m_documentCode = "DOCUMENT_ACC_STATE";
        /// <summary>
        /// Value of the "rn" query parameter; it keys the session view state and the cached
        /// document, and btCalc_Click carries it across the redirect.
        /// </summary>
        private string m_randomNumber;
        /// <summary>
        /// Always "0" after GetRequestParams; InitWebForm sends "-1" to the client in its place.
        /// </summary>
        private string m_documentLink;
        private string m_documentMode;
        /// <summary>
        /// Width and height strings from the "w" and "h" query values, defaulting to "850" and
        /// "580"; they are handed to the document controls before Draw.
        /// </summary>
        private string m_width;
        private string m_height;
        /// <summary>
        /// True only when the query has rd=1, which makes the first GET after a redirect run
        /// CalculateAccState.
        /// </summary>
        private bool m_isRedirect;
        /// <summary>
        /// Caret-separated opening values in the order written by btCalc_Click: account text,
        /// account value, corr text, corr value, date, draft text; empty when "dvl" is absent.
        /// </summary>
        private string m_startingValues;
        /// <summary>
        /// Client function name from "funcOnload", passed on as the functionOpenFormEdit hidden
        /// field.
        /// </summary>
        private string m_jsOpenFunction;

        /// <summary>
        /// Сессия профиля с доп.информацией о пользователе
        /// </summary>
        protected DefaultProfile Profile
        {
            get
            {
                // The direct cast throws InvalidCastException if the context profile is not a
                // DefaultProfile.
                return (DefaultProfile)this.Context.Profile;
            }
        }
        /// <summary>
        /// Экземпляр приложения
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }

        /// <summary>
        /// View state is read from the session instead of the page. The key adds the "rn" value, so
        /// several copies of this form in one session keep separate state; with no "rn" the key is
        /// just the prefix.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session["AccountStateViewState" + Request.QueryString["rn"]];
        }

        /// <summary>
        /// Counterpart of LoadPageStateFromPersistenceMedium; both must build the key the same way
        /// or state is lost between requests.
        /// </summary>
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["AccountStateViewState" + Request.QueryString["rn"]] = viewState;
        }

        #region Grid

        /// <summary>
        /// Настройка грида
        /// </summary>
        private void SetupGrid()
        {
            // Callers run this only after DataBind, so the column collection it walks already
            // exists.
            Logger.Info("Настройка отображения таблицы состояния ЛС исполнения БО");

            // схема грида
            FormSchema gridSchema = WBCache.Get("AccState_gridSchema") as FormSchema;
            // The schema is cached by CalculateAccState, so this method fails unless a calculation
            // has run in this or an earlier request.
            if (gridSchema == null)
            {
                throw new Exception("Не извлечена схема грида из кеша");
            }

            foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn ugc in this.uwg.Columns)
            {
                // Keys are lowercased because later code looks up the check column by the
                // lowercase key "checked".
                ugc.BaseColumnName = ugc.BaseColumnName.ToLower();
                ugc.Key = ugc.Key.ToLower();

                // Decimal columns get a footer total, right alignment and a two-decimal format
                // with space-separated groups.
                if (ugc.DataType == "System.Decimal")
                {
                    ugc.FooterTotal = Infragistics.WebUI.UltraWebGrid.SummaryInfo.Included;
                    ugc.CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    ugc.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
                    ugc.Format = "# ### ### ### ### ##0.00";
                }
                // Dates are shown as day.month.year.
                if (ugc.DataType == "System.DateTime")
                {
                    ugc.Format = "dd.MM.yyyy";
                    ugc.CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    ugc.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
                }

                // Sets the header text and visibility from the schema before the saved layout is
                // applied below.
                SetGridColumnName(ugc, gridSchema);

                // This is the Boolean CHECKED column that CalculateAccState adds when the data
                // lacks it.
                if (Utils.IsStringsEqual(ugc.Key, "checked"))
                {
                    ugc.Type = Infragistics.WebUI.UltraWebGrid.ColumnType.CheckBox;
                }
            }

            // атрибуты и настройки  грида 
            string script1 = gridSchema.ValueInSchemaProperties("ATTRIBUTES");
            ControlAttributes.SetAttributes(uwg, null, pnContainer);

            // общее форматирование таблицы

            string script3 = gridSchema.ValueInSchemaProperties("GRID_SETTINGS");
            // Applies the GRID_SETTINGS XML that SaveGridSettings stores, after the per-column
            // loop has set headers and visibility.
            UwgWrapper.SetGridSettings(this.uwg, script3, GridSettings.MODE.XML, 1);
            // Width is forced to 100% after the saved settings are applied.
            uwg.Width = Unit.Percentage(100);

            Logger.Info("Закончена настройка отображения таблицы состояния ЛС исполнения БО");
        }

        /// <summary>
        /// Получение имени колонки из схемы
        /// </summary>
        /// <param name="ugc">Колонка грида</param>
        /// <param name="gridSchema">Схема грида</param>
        private void SetGridColumnName(Infragistics.WebUI.UltraWebGrid.UltraGridColumn ugc, FormSchema gridSchema)
        {
            // A column is shown only when an edit field has FIELD_DATA equal to the key and an
            // ASPTYPE starting with "gc_". For example, ASPTYPE "gc_text" shows the column under
            // its TITLE, while "edit" hides it.
            if (gridSchema != null)
            {
                // The lowercased key is placed inside a DataTable filter expression.
                DataRow[] rows = gridSchema.EditFields.Select(
                    string.Format("FIELD_DATA='{0}'", ugc.Key)
                    );

                if (rows.Length > 0 && !Utils.IsStringEmpty(rows[0]["ASPTYPE"]))
                {
                    if (rows[0]["ASPTYPE"].ToString().StartsWith("gc_") || rows[0]["ASPTYPE"].ToString().StartsWith("gc_checkbox"))
                    {
                        ugc.HeaderText = rows[0]["TITLE"].ToString();
                        ugc.Hidden = false;
                        return;
                    }
                }
            }

            // Reached for a null schema, no matching row, an empty ASPTYPE or a non-"gc_" type;
            // all of these hide the column.
            ugc.Hidden = true;
        }

        #endregion

        /// <summary>
        /// Create
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Turns off response caching so every request rebuilds the form and grid.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Регистрация класса для ajax
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormAzAccState)); // для панели инструментов
            // FormEdit is registered too, so its AJAX methods can be called from this page's
            // client script.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormEdit));       // для возможности подобрать источник

            // Must run first: the "rn" value it reads is part of the cache key on the next line.
            GetRequestParams();            
            
            // строки, сформированные прежним запросом (для экспорта в эксель)
            IForm formed = IsPostBack ? WBCache.Get("document" + m_randomNumber) as IForm : null;

            // Документ
            m_document = new Document(m_documentCode, m_documentLink, m_documentMode, m_randomNumber);
            // Size must be set before Draw, which builds the controls into pnContainer.
            m_document.Controls.FormHeight = m_height;
            m_document.Controls.FormWidth = m_width;
            // Controls are drawn on every request, postbacks included, so the calculate button
            // exists when its click event is raised.
            m_document.Draw(pnContainer);
           
            if (!IsPostBack)
            {
                // параметры открытия формы
                if(!Utils.IsStringEmpty(m_startingValues))
                {
                    // Example: "A^1^B^2^D^P" gives account text A and value 1, corr text B and
                    // value 2, date D and draft P.
                    string[] fields = m_startingValues.Split(new char[] { '^' });

                    // With fewer than six fields the values are ignored and the controls keep
                    // their defaults.
                    if (fields.Length >= 6)
                    {
                        m_document.SaveNoGridOneControl("COLUMN_DOC_ACC_STATE_ACCOUNT", fields[0], fields[1]); 
                        m_document.SaveNoGridOneControl("COLUMN_DOC_ACC_STATE_CORR", fields[2], fields[3]); 
                        // The date and the draft have a single field each, so it is passed as both
                        // text and value.
                        m_document.SaveNoGridOneControl("COLUMN_DOC_ACC_STATE_DATE", fields[4], fields[4]);
                        m_document.SaveNoGridOneControl("COLUMN_DOC_ACC_STATE_DRAFT", fields[5], fields[5]);
                    }
                }

                // Filling and caching happen only on the first GET; postbacks reuse the cached
                // rows instead.
                m_document.Fill();
                m_document.CacheData();
            }
            else if (formed != null)
            {
                // On postback, table 2 of the document is replaced by the rows cached by the
                // previous request, so the export handler sees the calculated data.
                m_document.Data.Values = Utils.DataTableReplaceInDS(m_document.Data.Values, formed.Data.CurrentTable("2"), 2);
            }

            // настройка страницы
            InitWebForm();

            // Cached on every request; the next postback reads it back as "formed".
            WBCache.Set(m_document, "document" + m_randomNumber);

            // перезагрузка документа
            if (m_isRedirect && !IsPostBack)
            {
                // The calculation runs only on the GET that follows btCalc_Click's redirect.
                CalculateAccState();
            }
            // Runs on every request; it returns at once until a calculation has cached the grid
            // schema.
            SetGridAttrbutes();
        }

        /// <summary>
        /// Принятие параметров из request
        /// </summary>
        private void GetRequestParams()
        {
            m_documentLink = "0";
            m_documentMode = "0";
            m_randomNumber = Request.QueryString["rn"];
            m_width = Utils.IsStringEmpty(Request.QueryString["w"]) ? "850" : Request.QueryString["w"];
            m_height = Utils.IsStringEmpty(Request.QueryString["h"]) ? "580" : Request.QueryString["h"];
            m_jsOpenFunction = Request.QueryString["funcOnload"];
            // Any rd value other than "1", or none, leaves the flag false.
            m_isRedirect = Utils.IsStringsEqual(Request.QueryString["rd"], "1") ? true : false;
            // The UTF-8 bytes of the query value are converted to code page 1251 and decoded as
            // UTF-8, the reverse of the conversion done in btCalc_Click.
            m_startingValues = Utils.IsStringEmpty(Request.QueryString["dvl"]) ? "" :
                System.Text.Encoding.UTF8.GetString(
                    System.Text.Encoding.Convert(
                    System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251),
                    System.Text.Encoding.UTF8.GetBytes(Request.QueryString["dvl"])
                ));
        }
        
        /// <summary>
        /// После загрузки страницы
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoadComplete(EventArgs e)
        {
            // Runs after Page_Load, so m_document and its schema already exist; the form name is
            // shown in square brackets.
            pageTitle.Text = "["+m_document.Schema.Properties.Name+"]";
        }

        /// <summary>
        /// Инициализация страницы
        /// </summary>
        private void InitWebForm()
        {
            // id формы
            ClientScript.RegisterHiddenField("m_documentCode", this.m_documentCode);            // код формы
            // Sends the "rn" value to the client.
            ClientScript.RegisterHiddenField("m_randomNumber", this.m_randomNumber);            // Уникальное имя формы
            ClientScript.RegisterHiddenField("m_documentLink", this.m_documentLink != "0" ? this.m_documentLink : "-1");            // бланк заказа
            // Sum attributes are joined with "|" into one hidden value.
            ClientScript.RegisterHiddenField("m_SumAttributes", string.Join("|", m_document.SumAttributes.ToArray()));
            ClientScript.RegisterHiddenField("functionOpenFormEdit", m_jsOpenFunction);
            ClientScript.RegisterHiddenField("m_documentMode", this.m_documentMode);              // режим формы

            // id tab'ов, списка всех полей, уникальное имя формы
            ClientScript.RegisterHiddenField("tabIDs", Document.TabIDs(m_document.Controls));
            ClientScript.RegisterHiddenField("fullGridsInfo", Document.FullGridIDsInfo(m_document as Document));
            ClientScript.RegisterHiddenField("ObjFieldDatas", Document.ControlIDs(m_document.Controls));

            // текущая рабочая дата
            UserSqlDates dtUser = UserSqlDates.Instance;
            // The hidden date is written only when a UserSqlDates instance exists, in the form
            // "current [begin - end]".
            if (dtUser != null)
            {
                string str = String.Format("{0} [{1} - {2}]", 
                    CustomDateTime.ConvertToDMYP(dtUser.Current, CustomDateTime.DF.YMD),
                    CustomDateTime.ConvertToDMYP(dtUser.Begin, CustomDateTime.DF.YMD),
                    CustomDateTime.ConvertToDMYP(dtUser.End, CustomDateTime.DF.YMD)
                    );
                ClientScript.RegisterHiddenField("currentDate", str);
            }

            // Панель инструментов
            uwt.Items.Clear();
            // The toolbar is cleared and rebuilt on every request for this form code in edit mode.
            ToolBar.SetToolBar(uwt, this.m_documentCode, ToolBar.MODE.EDIT);

            // кнопка
            ControlTemplate tmplBtn = m_document.Controls["column_doc_acc_state_button"] as ControlTemplate;

            // The button must be among the controls built by Draw; without it the page stops with
            // an exception.
            if (!(tmplBtn is ControlTemplate))
            {
                throw new Exception("Не обнаружена кнопка (column_doc_acc_state_button)");
            }

            Button ctl = tmplBtn.ThisControl as Button;

            // The handler is attached again on every request because Draw recreates the button
            // each time.
            ctl.Click += new EventHandler(this.btCalc_Click);   

            // параметры грида
            uwg.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;
            uwg.DisplayLayout.Images.ImageDirectory="images/ig/";
            uwg.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free; 
            uwg.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
            uwg.DisplayLayout.StationaryMargins = Infragistics.WebUI.UltraWebGrid.StationaryMargins.Footer;
            uwg.DisplayLayout.SelectTypeColDefault = Infragistics.WebUI.UltraWebGrid.SelectType.NotSet;
            uwg.DisplayLayout.SelectTypeRowDefault = Infragistics.WebUI.UltraWebGrid.SelectType.Single;
            uwg.DisplayLayout.CellClickActionDefault = 
                Infragistics.WebUI.UltraWebGrid.CellClickAction.RowSelect;
            uwg.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
            uwg.DisplayLayout.HeaderClickActionDefault = Infragistics.WebUI.UltraWebGrid.HeaderClickAction.NotSet;  
            uwg.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
            uwg.DisplayLayout.SelectedRowStyleDefault.BackColor = System.Drawing.Color.Bisque;
            uwg.DisplayLayout.SelectedRowStyleDefault.ForeColor = System.Drawing.Color.Black;
            uwg.DisplayLayout.RowAlternateStyleDefault.BackColor = System.Drawing.Color.FromArgb(220, 255, 220);

            uwg.DisplayLayout.JavaScriptFileName = "ks_scripts/ig_WebGrid.js";
            uwg.DisplayLayout.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";

            uwg.Font.Size = FontUnit.Parse("8pt");
            uwg.Font.Name = "Verdana";

            uwg.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Parse("8pt");
            uwg.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";

            // The grid is hidden until CalculateAccState or the export handler makes it visible.
            uwg.Visible = false;

            // скрыть экспортную кнопку
            btForPostBackForExportToExcel.Style[HtmlTextWriterStyle.Visibility] = "hidden";
            // Created empty here; the export handler later writes the workbook URL into it.
            Utils.CreateHiddenField("pathExcelFile", "", this.pnContainer.Controls);

            // The grid panel is absolutely positioned 100px from the top and drawn above the form
            // at z-index 109.
            uwg_fundament.Style[HtmlTextWriterStyle.Top] = "100px";
            uwg_fundament.Style[HtmlTextWriterStyle.Left] = "0px";
            uwg_fundament.Style[HtmlTextWriterStyle.Width] = "95%";
            uwg_fundament.Style[HtmlTextWriterStyle.Height] = "100px";
            uwg_fundament.Style[HtmlTextWriterStyle.ZIndex] = "109";
            uwg_fundament.Style[HtmlTextWriterStyle.Position] = "absolute";
        }

        /// <summary>
        /// Установка атрибутов таблицы
        /// </summary>
        private void SetGridAttrbutes()
        {
            try
            {
                // Present only after CalculateAccState has cached the grid schema.
                FormSchema _schema = WBCache.Get("AccState_gridSchema") as FormSchema;

                if (_schema == null)
                {
                    return;
                }

                // NewRow only creates a row with the EditFields columns; the row is used as a
                // descriptor for WGrid and is never added to the table.
                DataRow dr = m_document.Schema.EditFields.NewRow();
                dr["OBJ_CODE"] = _schema.Properties.Code;
                dr["CLASS_NAME"] = "grid_class";
                dr["ATTRIBUTES"] = _schema.ValueInSchemaProperties("ATTRIBUTES");
                WGrid item = new WGrid(dr);
                // The WGrid wraps the page's grid and the document controls, so the attributes can
                // refer to other form controls.
                item.ThisControl = uwg as Infragistics.WebUI.UltraWebGrid.UltraWebGrid;
                item.DocumentControls = m_document.Controls;
                // Установка атрибутов для грида
                ControlAttributes.SetAttributes(item.ThisControl as WebControl, item, uwg_fundament);
            }
            catch (Exception ex)
            {
                String str = String.Format("Ошибка установки атрибутов грида \r\n {0}", ex.Message);
                Logger.Error(str);
                throw ex;
            }
        }

        /// <summary>
        /// Формирование состояния ЛС
        /// </summary>
        private void CalculateAccState()
        {
            // Made visible before any checks so the NoDataMessage of each early return is shown.
            uwg.Visible = true;

            Hashtable fieldsTypes, fieldsVarCharSizes;
            DataSet ds = PrepareData(out fieldsTypes, out fieldsVarCharSizes);
            
            // Four checks return early with their own message: no dataset or tables, no grid code
            // in the first cell of table 0, no data table, or a data table with no rows.
            if (ds == null || ds.Tables.Count == 0)
            {
                this.uwg.DisplayLayout.NoDataMessage = "Сервер не вернул данные";
                this.uwg.DataSource = null;
                this.uwg.DataBind();
                return;
            }
            if (ds.Tables[0].Rows.Count == 0 || Utils.IsStringEmpty(ds.Tables[0].Rows[0][0]))
            { 
                this.uwg.DisplayLayout.NoDataMessage = "Сервер не вернул данные - не определен код таблицы";
                this.uwg.DataSource = null;
                this.uwg.DataBind();
                return; 
            }
            if(ds.Tables.Count == 1)
            {
                this.uwg.DisplayLayout.NoDataMessage = "Сервер не вернул данные - не определена таблица данных";
                this.uwg.DataSource = null;
                this.uwg.DataBind();
                return;
            }
            if (ds.Tables[1].Rows.Count == 0)
            {
                this.uwg.DisplayLayout.NoDataMessage = "Нет данных";
                this.uwg.DataSource = null;
                this.uwg.DataBind();
                return;
            }

            // получаем настройки для матрицы
            string gridObjCode = string.Format("{0}", ds.Tables[0].Rows[0][0]);
            FormSchema gridSchema = FormSchema.GetSchema(gridObjCode);

            // данные
            DataTable dt = ds.Tables[1];

            // Adds a Boolean CHECKED column when the procedure did not return one; SetupGrid
            // renders it as a check box.
            if (!dt.Columns.Contains("CHECKED"))
            {
                dt.Columns.Add("CHECKED", System.Type.GetType("System.Boolean"));
            }

            // запись схемы грида
            WBCache.Set(gridSchema, "AccState_gridSchema");
            // запись данных из грида
            m_document.Data.Values = Utils.DataTableReplaceInDS(m_document.Data.Values, dt, 2);

            // The lowercase "checked" key gets type "Int" unless the procedure already reported
            // one.
            if (!fieldsTypes.ContainsKey("checked"))
            {
                fieldsTypes.Add("checked", "Int");
            }
            // The field types and varchar sizes from the procedure are added to the document's own
            // metadata.
            Utils.HashtableAddData(m_document.Data.FieldsTypes, fieldsTypes);
            Utils.HashtableAddData(m_document.Data.FieldsVarCharSizes, fieldsVarCharSizes);
            
            this.uwg.DataSource = dt;
            this.uwg.DataBind();

            // SetupGrid runs after DataBind because it configures the columns that binding
            // creates.
            SetupGrid();
        }

        /// <summary>
        /// Определение данных для формирования состояния ЛС
        /// </summary>
        /// <param name="fieldsTypes">Типы полей для грида</param>
        /// <param name="fieldsVarCharSizes">Размерности полей для грида</param>
        /// <returns>Данные из запроса на сервер</returns>
        private DataSet PrepareData(out Hashtable fieldsTypes, out Hashtable fieldsVarCharSizes)
        {
            // имя процедуры
            FormSchema gridSchema = FormSchema.GetSchema(m_documentCode);
            // The procedure name comes from the SAVE_OBJECT_METHOD_SQL property of this form's own
            // schema, not the grid schema.
            string procName = gridSchema.ValueInSchemaProperties("SAVE_OBJECT_METHOD_SQL");

            // заполнение
            StringCollection sqlSectorCreate = m_document.Data.SQLScriptsCreate;
            // шапка формы
            StringCollection sqlSectorInsert = m_document.Data.SQLScriptsInsertForOneTable(m_document.Data.Values.Tables[1]);

            try
            {
                StringCollection sqls = new StringCollection();
                
                // шапка формы (для подбора источника)
                sqls.Add(sqlSectorCreate[0]);
                // шапка формы
                sqls.Add(sqlSectorInsert[0]);

                // Both scripts go in one collection, and the result carries the data together with
                // column types and sizes.
                DataSetInfo dataInfo = SqlCommon.ExecuteDataSetByDataReader(procName, new StringCollection[] { sqls });

                // параметры для таблицы
                fieldsTypes = dataInfo.FieldTypes;
                fieldsVarCharSizes = dataInfo.FieldSizes;

                return dataInfo.Data;
            }
            catch (SqlException sqlex)
            {
                // Both catches log and throw a new Exception whose message holds the procedure
                // name and the full text of the original exception, which is not attached as an
                // inner exception.
                string str = String.Format("SQL ошибка определения данных для построения таблицы [{0}{1}]", procName, sqlex);
                Logger.Error(str);
                throw new Exception(str);
            }
            catch (Exception ex)
            {
                String str = String.Format("Ошибка определения данных для построения таблицы [{0}{1}]", procName, ex);
                Logger.Error(str);
                throw new Exception(str);
            }
        }

        /// <summary>
        /// Обработка клика
        /// </summary>
        protected void btCalc_Click(object sender, EventArgs e)
        {
            // Builds the caret string in the order Page_Load reads it; the date adds only its
            // value, and the draft adds only its text with no trailing caret.
            string retVal = "";

            // счет
            ControlTemplate ct = m_document.Controls["COLUMN_DOC_ACC_STATE_ACCOUNT"] as ControlTemplate;
            retVal = String.Format("{0}^", ct.Text);
            retVal += String.Format("{0}^", ct.Value);

            // корр счет
            ct = m_document.Controls["COLUMN_DOC_ACC_STATE_CORR"] as ControlTemplate;
            retVal += String.Format("{0}^", ct.Text);
            retVal += String.Format("{0}^", ct.Value);

            // датачки
            ct = m_document.Controls["COLUMN_DOC_ACC_STATE_DATE"] as ControlTemplate;
            retVal += String.Format("{0}^", ct.Value);

			// проект
            ct = m_document.Controls["COLUMN_DOC_ACC_STATE_DRAFT"] as ControlTemplate;
            retVal += String.Format("{0}", ct.Text);

            // кодирование строки
            retVal = System.Text.Encoding.GetEncoding(1251).GetString(
                    System.Text.Encoding.Convert(
                    System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8,
                    System.Text.Encoding.GetEncoding(1251).GetBytes(retVal)
                    ));

            // The redirect makes the next request a GET, so IsPostBack is false, rd=1 triggers the
            // calculation, and keeping "rn" keeps the same session and cache keys.
            Response.Redirect("FormAzAccState.aspx?rd=1&dvl=" + HttpUtility.UrlEncode(retVal, System.Text.Encoding.GetEncoding(1251))
                + "&rn=" + m_randomNumber);
        }

        /// <summary>
        /// Экспорт в эксель
        /// </summary>
        protected void btForPostBackForExportToExcel_Click(object sender, System.EventArgs e)
        {
            // Splitting an empty string yields one empty element, so both labels below fall back
            // to "не определено".
            string[] startingValues = m_startingValues.Split(new char[] { '^' });

            // Index 2 is the corr account text and index 4 is the date, as packed by btCalc_Click.
            string lsInfo = startingValues.Length > 3 ? startingValues[2] : "не определено";
            string dtInfo = startingValues.Length > 4 ? startingValues[4] : "не определено";

            uwg.Visible = true;

            // Binds the rows that Page_Load restored from the previous request's cached document.
            this.uwg.DataSource = m_document.Data.CurrentTable("2");
            this.uwg.DataBind();

            SetupGrid();

            // The check column is hidden for the export and shown again after the file is written.
            if (this.uwg.Columns.FromKey("checked") != null)
            {
                this.uwg.Columns.FromKey("checked").Hidden = true;
            }

            // конфигурируем параметры вывода таблицы в excel
            Logger.Info("Настройка параметров импорта в excel.");
            Infragistics.WebUI.UltraWebGrid.ExcelExport.UltraWebGridExcelExporter exporter =
                new Infragistics.WebUI.UltraWebGrid.ExcelExport.UltraWebGridExcelExporter("exex");

            DateTime dt = DateTime.Now;
            // The name is the user name and the unpadded hour, minute and second; for example,
            // 9:05:07 gives "<name>_957.xls".
            string fileName = String.Format("{0}_{1}{2}{3}.xls",
                                            UserID.Current.Name, dt.Hour, dt.Minute, dt.Second);
            string pathDoc = PathProvider.Current.MapUserPhisical("REPORT");
            Infragistics.Excel.Workbook book = new Infragistics.Excel.Workbook(
                            Infragistics.Excel.WorkbookPaletteMode.CustomOnDemand);
            book.Worksheets.Add("Лист1");

            // The grid is written from row 5, leaving the rows above free for the title lines set
            // below.
            book = exporter.Export(this.uwg, book.Worksheets[0], 5, 0);

            Infragistics.Excel.Worksheet mySheet = book.Worksheets[0];
            int j = 1;
            // Styles cell 1 of rows 1 and 2, the two title lines written next.
            for (int i = 1; i <= 2; i++)
            {
                mySheet.Rows[i].Cells[j].CellFormat.Font.Bold = Infragistics.Excel.ExcelDefaultableBoolean.True;
                mySheet.Rows[i].Cells[j].CellFormat.Alignment = Infragistics.Excel.HorizontalCellAlignment.Left;
                mySheet.Rows[i].Cells[j].CellFormat.FillPattern = Infragistics.Excel.FillPatternStyle.None;
                mySheet.Rows[i].Cells[j].CellFormat.FillPatternBackgroundColor = System.Drawing.Color.Red;
                mySheet.Rows[i].Cells[j].CellFormat.FillPatternForegroundColor = System.Drawing.Color.Green;
            }
            mySheet.Rows[1].Cells[j].Value = "Состояние лицевого счета на: " + dtInfo;
            mySheet.Rows[2].Cells[j].Value = lsInfo;

            int k = 0;
            // k advances only for visible decimal grid columns, so the number format goes to sheet
            // columns 0, 1 and so on, one per such column.
            for (int i = 0; i < this.uwg.Columns.Count; i++)
            {
                if (this.uwg.Columns[i].Hidden || this.uwg.Columns[i].DataType != "System.Decimal")
                    continue;

                // более человеческий формат числа
                mySheet.Columns[k].CellFormat.FormatString = "# ### ### ### ### ##0.00";
                k++;
            }

            // The file is written into the user's physical REPORT folder.
            Infragistics.Excel.BIFF8Writer.WriteWorkbookToFile(book,
                            String.Format(@"{0}\{1}", pathDoc, fileName));

            Logger.Info(
                String.Format("Отчет о состоянии ЛС или выполнения БО сохранен в [{0}\\{1}]",
                                pathDoc, fileName)
                        );

            // The virtual path of the same folder gives the URL the browser uses to fetch the
            // file.
            string virtualPathDoc = PathProvider.Current.MapUserVirtual("REPORT");
            string pathForExcel = String.Format("{0}/{1}", virtualPathDoc, fileName);

            if (this.uwg.Columns.FromKey("checked") != null)
            {
                this.uwg.Columns.FromKey("checked").Hidden = false;
            }

            // путь к экселю и его открытие
            (this.pnContainer.FindControl("pathExcelFile") as HtmlInputHidden).Value = pathForExcel;

            Logger.Info(string.Format("URL для скачки отчета [{0}]", pathForExcel));
        }

        /// <summary>
        /// Работа с пользовательскими настойками грида, сохранение в XML
        /// </summary>
        /// <param name="columnNames">Список имен колонок</param>
        /// <param name="columnWidths">Список ширин</param>
        /// <param name="columnVisibles">Список видимости колонок</param>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
        public static void SaveGridSettings(ArrayList columnNames, ArrayList columnWidths, ArrayList columnVisibles)
        {
            Logger.Info("AJAX :: Сохранение настроек таблицы справочника.");

            try
            {
                // XML строка
                string val = GridSettings.XMLSettings(columnNames, columnWidths, columnVisibles, "");

                // GridSettings.XMLSettings signals a failure by returning the string "ERROR".
                if (Utils.IsStringsEqual(val, "ERROR"))
                {
                    throw new Exception("Ошибка формирования XML-строки настройки таблицы");
                }

                // схема грида
                FormSchema gridSchema = WBCache.Get("AccState_gridSchema") as FormSchema;
                if (gridSchema == null)
                {
                    throw new Exception("Не извлечена схема грида из кеша");
                }

                // The XML is written through FormSchema and then through SqlCommon with
                // set_val_grid_settings; SetupGrid later reads it back as GRID_SETTINGS.
                FormSchema.SaveSchemaProperty(gridSchema.Properties.Code, 
                    gridSchema, "GRID_SETTINGS", val);
                SqlCommon.SetObjectPropertyValue("set_val_grid_settings", 
                    gridSchema.Properties.Code, "GRID_SETTINGS", val);

                Logger.Info(String.Format("AJAX :: Настройки для состояния л/с сохранены [{0}].", val));
            }
            catch (Exception ex)
            {
                // Single quotes are removed from the message before it is logged and thrown back
                // to the AJAX caller.
                string msg = String.Format("Ошибка при сохраении настроек таблицы состояния л/с \r\n {0}", ex.Message.Replace("'", ""));
                Logger.Error(msg);
                throw new Exception(msg);
            }
        }
    }
}
