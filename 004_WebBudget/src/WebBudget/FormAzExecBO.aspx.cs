/*
 * Serves a page that builds a query form from the "BO_EXEC" document definition, runs the SQL
 * stored for that code with the form's values substituted in, and shows the result in a grid with
 * an Excel download. Page_Load rebuilds m_document on every request. PrepareQuery and
 * SetGridColumnName rely on it, so they only work after Load. A click on btCount runs
 * CalculateAccState, which goes PrepareQuery → SqlCommon → grid binding → SetupGrid →
 * SetupExcelExport. The result table, the header text and the download URL are cached through
 * WBCache, and the column-move and download handlers on later postbacks read them back.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.WebSchedule;
using Infragistics.WebUI.NamedStyle;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using Infragistics.Excel;
using Infragistics;
using Allabex.Core;
using Allabex.Core.ServiceHelper;

namespace WebBudget
{
  public class FormAzExecBO : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
  {
    private IForm m_document;
    private string m_code = "BO_EXEC";
    private DataTable m_queryInfo;
    private DataTable m_schemaObj;    
    private DataTable m_schemaGrid;
    private string m_data;
    private string m_corr_name;

    protected System.Web.UI.WebControls.Panel Panel2;
    protected System.Web.UI.WebControls.Button btCount;
    protected System.Web.UI.WebControls.Button downloadURL;
    protected UltraWebGrid uwg1;
    protected HtmlForm Form1;

    // Для заглушки в состоянии ViewState - иначе ошибка.
    protected override object LoadPageStateFromPersistenceMedium()
    {
      // View state is kept in the session under one fixed key rather than in the page. The next
      // postback in the session therefore gets whatever state was saved last.
      return Session["AccountStateViewState"];
    }

    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
      Session["AccountStateViewState"] = viewState;
    }


    /// <summary>
    /// Подсчет состояния л/с или выполнения лимита.
    /// </summary>
    private void CalculateAccState()
    {
      // Формирование запроса.
      string querySql = PrepareQuery();
      // Any '[' left after substitution means a placeholder had no value, because PrepareQuery
      // skips empty or "null" controls. For example, "[acc.value]" stays in the script if that
      // control was left blank. An empty string means there was no script or no account.
      if (querySql.IndexOf('[') != -1 || Utils.IsStringEmpty(querySql))
      {
        downloadURL.Text = "Ошибка составления запроса для получения информации. Пожалуйста, проверьте корректность введенных параметров.";
        downloadURL.ForeColor = System.Drawing.Color.Red;
        downloadURL.Enabled = false;
        Logger.Debug(string.Format("Невозможно получение информации о состоянии Л/C или выполнения БО, некорректно задан запрос [{0}]", querySql));
        return;
      }

      // Получение данных.
      m_queryInfo = new DataTable();            
      try
      {
        m_queryInfo = SqlCommon.ExecuteDataTable(querySql);        
      }
      catch (Exception error)
      {
        downloadURL.Text = "Ошибка получения данных...";
        downloadURL.ForeColor = System.Drawing.Color.Red;
        downloadURL.Enabled = false;
        Logger.Error(string.Format("Ошибка получения состояния лс [{0}]", querySql), error);
        return;
      }

      // With no rows, the grid is rebound to null so that results from an earlier click are
      // cleared.
      if (m_queryInfo == null || m_queryInfo.Rows.Count == 0)
      {
        downloadURL.Text = "Нет данных.";
        downloadURL.ForeColor = System.Drawing.Color.Red;
        downloadURL.Enabled = false;
        Logger.Debug("Получение информации о состоянии Л/C или выполнения БО - возврат пуст.");

        uwg1.DataSource = null;
        uwg1.DataBind();
        return;
      }
      else
      {
        Logger.Debug("Получение информации о состоянии Л/C или выполнения БО - биндинг данных.");

        uwg1.DataSource = m_queryInfo;
        uwg1.DataBind();
        // Columns only exist after DataBind, so SetupGrid must follow it.
        SetupGrid();

        // Caches the first row's account and correspondent as "(CACCOUNT)CORR_NAME", for example
        // "(123)Name". SetupExcelExport reads it back for the sheet header, so this must run
        // before it.
        WBCache.Set(string.Format("({0}){1}", m_queryInfo.Rows[0]["CACCOUNT"], m_queryInfo.Rows[0]["CORR_NAME"]), "acst_corr_name");

        SetupExcelExport();
        // The cached table is what uwg1_ColumnMove checks before regenerating the Excel file.
        WBCache.Set(m_queryInfo, "AccountState");

        downloadURL.Enabled = true;

        Logger.Debug("Получение информации о состоянии Л/C или выполнения БО - ЗАВЕРШЕНО.");
      }
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
      Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);//eCm1190
      AjaxPro.Utility.RegisterTypeForAjax(typeof(FormEdit));
      // The button is disabled on the client to stop double submits. A disabled button is not
      // posted, so the postback is raised explicitly through GetPostBackEventReference.
      btCount.Attributes.Add("onclick",
      string.Format("javascript:{0}.disabled=true;{1}", btCount.ClientID,
      ClientScript.GetPostBackEventReference(btCount, null)));

      // Инициализация грида (настройка шрифтов и др. свойств).
      uwg1.DisplayLayout.Images.ImageDirectory = "images/ig/";
      uwg1.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
      uwg1.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnClient;
      uwg1.DisplayLayout.StationaryMargins = StationaryMargins.HeaderAndFooter;
      uwg1.Font.Size = FontUnit.Parse("8pt");
      uwg1.Font.Name = "Verdana";
      uwg1.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Parse("8pt");
      uwg1.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";

      ClientScript.RegisterHiddenField("m_documentCode", m_code);

      this.Header.Title = "Исполнение бюджетных обязательств.";
      // Rebuilt on each request, so the control values read in PrepareQuery come from the postback
      // being handled.
      m_document = new Document(m_code, "0", "null", "0");

      // Скроем лишние вогдеты поиска для колонок грида в выводе на экран.
      foreach (ControlTemplate ct in m_document.Controls)
      {
        if (ct is WGridColumn)
        {
          WGridColumn wgc = ct as WGridColumn;
          wgc.HideExtraControls();
        }
      }

      m_document.Draw(Panel2);
    }

    #region Configure ui

    /// <summary>
    /// Настраивает грид для проведения excel-ймпорта.
    /// </summary>    
    private void SetupExcelExport()
    {
      Logger.Info("Настройка параметров импорта в excel.");

      // Генерим экселевский файл и выдаем его на скачку.
      UltraWebGridExcelExporter uwgee = new UltraWebGridExcelExporter("exex");
      // The file name is the user name plus hour, minute and second without zero padding. For
      // example, 9:05:03 gives "name_953.xls". Two exports by the same user within the same second
      // write to the same file.
      DateTime dt = DateTime.Now;
      string fileName = string.Format("{0}_{1}{2}{3}.xls", UserID.Current.Name, dt.Hour, dt.Minute, dt.Second);
      string filePath = PathProvider.Current.MapUserPhisical("REPORT");

      Workbook wb = new Workbook(WorkbookPaletteMode.StandardPalette);
      wb.Worksheets.Add("Лист1");
      // The grid lands starting at sheet row 5, column 0, which leaves rows 1–2 of column 1 free
      // for the header text set below.
      wb = uwgee.Export(uwg1, wb.Worksheets[0], 5, 0);

      //Определяем внешний вид
      Worksheet worksheet = wb.Worksheets[0];

      //++ 11-08-2008 ECM5-1067 Верхний не заголовочный ряд шапки должен быть отформатирован как шапка
      int columnIndex = 1;
      for (int i = 1; i <= 2; i++)
      {
        worksheet.Rows[i].Cells[columnIndex].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
        worksheet.Rows[i].Cells[columnIndex].CellFormat.Alignment = HorizontalCellAlignment.Left;
        worksheet.Rows[i].Cells[columnIndex].CellFormat.FillPattern = FillPatternStyle.None;
        worksheet.Rows[i].Cells[columnIndex].CellFormat.FillPatternBackgroundColor = System.Drawing.Color.Red;
        worksheet.Rows[i].Cells[columnIndex].CellFormat.FillPatternForegroundColor = System.Drawing.Color.Green;
      }
      //-- ECM5-1067
      //++ 11-08-2008 ECM5-1067 текст заголовка
      Infragistics.Excel.WorksheetCell wcell = worksheet.Rows[1].Cells[columnIndex];
      wcell.Value = "Исполнение договоров (бюджетных обязательств) на: " + DateTime.Now.ToShortDateString();
      // The text comes from the "acst_corr_name" cache entry set in CalculateAccState, or from an
      // earlier run when called from uwg1_ColumnMove.
      worksheet.Rows[2].Cells[columnIndex].Value = WBCache.Get("acst_corr_name") as string;
      //-- ECM5-1067
      //++ 31-10-2008 ECM5-1196, выравнимаю введенные столбцы по правому краю
      int columncount = 0;
      // columncount advances only for visible decimal grid columns. The n-th such column gives the
      // number format to sheet column n−1, starting from sheet column 0.
      for (int i = 0; i < uwg1.Columns.Count; ++i)
      {
        if ((!uwg1.Columns[i].Hidden) && (uwg1.Columns[i].DataType == "System.Decimal"))
        {
          worksheet.Columns[columncount].CellFormat.FormatString = "# ### ### ### ### ##0.00";
          ++columncount;
        }
      }
      //-- ECM5-1196, выравнимаю введенные столбцы по правому краю
      BIFF8Writer.WriteWorkbookToFile(wb, string.Format("{0}\\{1}", filePath, fileName));

      Logger.Info(string.Format("Отчет о состоянии ЛС или выполнения БО сохранен в [{0}\\{1}]", filePath, fileName));

      string urlPart = PathProvider.Current.MapUserVirtualRelative("REPORT");
      string url = string.Format("{0}/{1}", urlPart, fileName);
      // downloadURL_Click reads this cached URL later to redirect the browser to the file.
      WBCache.Set(url, "NavigateUrl");
      downloadURL.ForeColor = System.Drawing.Color.Black;
      downloadURL.Text = "Скачать отчет в *.XLS формате (Excel)";

      Logger.Info(string.Format("URL для скачки отчета [{0}]", url));

      uwg1.Visible = true;
    }

    private void SetupGrid()
    {
      Logger.Info("Настройка отображения таблицы состояния ЛС исполнения БО");

      foreach (UltraGridColumn ugc in uwg1.Columns)
      {
        // Decimal columns get a footer sum and right-aligned amounts, using the same number format
        // as the Excel sheet.
        if (ugc.DataType == "System.Decimal")
        {
          ugc.FooterTotal = Infragistics.WebUI.UltraWebGrid.SummaryInfo.Sum;
          ugc.CellStyle.HorizontalAlign = HorizontalAlign.Right;
          ugc.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
          ugc.Format = "# ### ### ### ### ##0.00";
        }

        if (ugc.DataType == "System.DateTime")
        {
          ugc.Format = "dd.MM.yyyy";
          ugc.CellStyle.HorizontalAlign = HorizontalAlign.Right;
          ugc.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
        }

        // This also decides visibility: a column with no matching grid-column control stays
        // hidden.
        SetGridColumnName(ugc);
      }

      // Апплим настройки грида из Load'а (сюда - для верной подвязки).
      UwgWrapper.SetGridSettings(uwg1 ,m_code , "GRID_SETTINGS_EDIT");

      Logger.Info("Закончена настройка отображения таблицы состояния ЛС исполнения БО");
    }

    /// <summary>
    /// Walks the document controls in order, and the first WGridColumn whose FieldData matches the
    /// column key supplies the header caption.
    /// </summary>
    private void SetGridColumnName(UltraGridColumn ugc)
    {
      foreach (ControlTemplate ct in m_document.Controls)
      {
        if (ct is WGridColumn)
        {
          WGridColumn wgc = ct as WGridColumn;
          wgc.HideExtraControls();
        }

        // Matching stops at the first hit, so a later duplicate FieldData never replaces the
        // caption.
        if (Utils.IsStringsEqual(ugc.Key, ct.FieldData) && ct is WGridColumn)
        {
          ugc.Header.Caption = ct.Title;
          ugc.Hidden = false;
          return;
        }
      }
      ugc.Hidden = true; // Скроем те колонки, для которых не создан контрол.
    }

    #endregion Configure ui

    /// <summary>
    /// Формируем SQL-скрипт для получения информации о состоянии л/с или выполнения БО.
    /// </summary>
    private string PrepareQuery()
    { 
      string account = "";
      // The whole script is lowercased before substitution, so substituted values keep their own
      // case. Placeholders have the form "[ObjCode.text]" or "[ObjCode.value]".
      string scriptQuery = SqlCommon.GetSystemObjectPropertyValue(m_code, "SELECT_RECORDS_METHOD_SQL").ToLower();
      Logger.Info(string.Format("Получена строка запроса для получения инфы о состоянии ЛС или выполнения БО [{0}]", scriptQuery));
      if (Utils.IsStringEmpty(scriptQuery))
      {
        Logger.Info("Cтрока запроса для получения инфы о состоянии ЛС или выполнения БО не задана.");
        return string.Empty;
      }

      foreach (ControlTemplate ct in m_document.Controls)
      {
        // Controls whose AspType starts with "gc_" are skipped, so any placeholders for them stay
        // in the script.
        if (ct.AspType.StartsWith("gc_"))
          continue;

        if (ct.ThisControl is WebDateTimeEdit || ct.ThisControl is WebDateChooser)
        {
          if (!Utils.IsStringEmpty(ct.Text) && !Utils.IsStringsEqual(ct.Text, "null"))
          {
            // ct.Text записан в формате dd,MM,yyyy ЧЧ:мм:сс, а нужно вставлять в формате yyyyMMdd
            string date = CustomDateTime.ConvertToYMD(ct.Text.ToString(), CustomDateTime.DF.DMYP);
            // Date values are reformatted to yyyyMMdd and wrapped in single quotes. For example, a
            // date of 5 March 2024 becomes '20240305'.
            scriptQuery = scriptQuery.Replace(string.Format("[{0}.text]", ct.ObjCode), String.Format("'{0}'", EscapeSqlLiteral(CustomDateTime.ConvertToYMD(ct.Text, CustomDateTime.DF.DMYP))));
          }
          if (!Utils.IsStringEmpty(ct.Value) && !Utils.IsStringsEqual(ct.Value, "null"))
          {
            scriptQuery = scriptQuery.Replace(string.Format("[{0}.value]", ct.ObjCode), String.Format("'{0}'", EscapeSqlLiteral(CustomDateTime.ConvertToYMD(ct.Value.ToString(), CustomDateTime.DF.DMYP))));
          }
        }
        else
        {
          if (!Utils.IsStringEmpty(ct.Text) && !Utils.IsStringsEqual(ct.Text, "null"))
          {
            // Non-date values go in without added quotes, so the script itself must supply quoting
            // where the column needs it. Embedded single quotes are still doubled.
            scriptQuery = scriptQuery.Replace(string.Format("[{0}.text]", ct.ObjCode), EscapeSqlLiteral(ct.Text));
          }
          if (!Utils.IsStringEmpty(ct.Value) && !Utils.IsStringsEqual(ct.Value, "null"))
          {
            scriptQuery = scriptQuery.Replace(string.Format("[{0}.value]", ct.ObjCode), EscapeSqlLiteral(ct.Value.ToString()));
          }

          // Отдельно разбираемся с важными параметрами (если значения незаполнены - выходим).
          if (ct.FieldKey.Equals("account", StringComparison.InvariantCultureIgnoreCase))
          {
            account = ct.Value.ToString();
          }
        }
      }

      if (Utils.IsStringEmpty(account))
      {
        return string.Empty;
      }

      Logger.Info(string.Format("Подготовлен окончательный скрипт для получения инфы о состоянии ЛС или выполнения БО [{0}]", scriptQuery));

      return scriptQuery;
    }

    /// <summary>
    /// Экранирует одинарные кавычки в значении, подставляемом в SQL-скрипт.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
      // Doubles each single quote, so O'Neil becomes O''Neil. Null passes through unchanged.
      return value == null ? null : value.Replace("'", "''");
    }

    #region Web Form Designer generated code.
    protected System.Web.Profile.DefaultProfile Profile
    {
      get
      {
        return (System.Web.Profile.DefaultProfile)Context.Profile;
      }
    }
    protected ASP.global_asax ApplicationInstance
    {
      get
      {
        return (ASP.global_asax)Context.ApplicationInstance;
      }
    }
    protected override void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      // InitializeComponent wires btCount.Click before base.OnInit runs the rest of
      // initialization.
      base.OnInit(e);
    }

    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.btCount.Click += new System.EventHandler(this.btCount_Click);      
    }
    #endregion

    private void btCount_Click(object sender, System.EventArgs e)
    {
      // m_document is already built here, because ASP.NET raises Load before postback events.
      CalculateAccState();
    }

    protected void downloadURL_Click(object sender, EventArgs e)
    {
      string url = WBCache.Get("NavigateUrl") as string;
      // If no report has been generated in this cache yet, the click does nothing.
      if (url != null)
      {
        Response.Redirect(url);
      }
    }

    protected void uwg1_ColumnMove(object sender, Infragistics.WebUI.UltraWebGrid.ColumnEventArgs e)
    {
      if (Page.IsPostBack)
      {
        // Saves the new column layout under the same code and key that SetupGrid applies, so the
        // order persists for this user.
        UwgWrapper.SaveGridSettings(uwg1, UserID.Current, m_code, "GRID_SETTINGS_EDIT");

        // Обновляем грид с учетом настроек.
        m_queryInfo = WBCache.Get("AccountState") as DataTable;
        // The cached table is only checked to see whether a query has run. SetupExcelExport reads
        // the grid itself, so the regenerated file follows the moved columns.
        if (m_queryInfo != null)
        {
          SetupExcelExport();
        }
      }
    }
	}
}
