/*
 * Builds a summary budget report page from query-string parameters (period, mode, correspondent,
 * name, object) by looking up the object's name and code and running a stored procedure that
 * returns the report rows. initDT splits those rows by section into one read-only grid per tab. It
 * also writes every non-empty section to its own worksheet of an Excel workbook saved in the
 * user's report folder, and caches that file's URL under "fullURL" so the download button can
 * redirect to it. initGrid creates and styles each grid, initGrid1 converts SUMMA columns to
 * decimal, binds the grid and adds its tab, and the InitializeRow handler shows zero or null cells
 * as "0,00". A DataSet already cached under "svodReport" skips the query: it is rendered once and
 * the cache entry cleared. Tab indexing in initDT relies on initGrid1 adding exactly one tab per
 * non-empty section, in section order.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using WebBudget;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebTab;
using System.Xml.Xsl;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using Infragistics.WebUI.WebDataInput;
using Infragistics.Excel;

public partial class FormSelectedReports : System.Web.UI.Page
{
    /// <summary>
    /// Report code sent to the stored procedure; in consolidated mode (mode "1") its "DOCUMENTS_"
    /// part becomes "DOCUMENTS_SVOD_".
    /// </summary>
    private string reportCode;
    /// <summary>
    /// Unmodified report code, used for the DOCUMENT_TYPE property lookup and the grid-settings
    /// query, which both need the original code even in consolidated mode.
    /// </summary>
    private string reportCode1;

    /// <summary>
    /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. a'b
    /// becomes a''b; null stays null.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Marks the response as not cacheable, so the browser asks the server for the page again
        // instead of reusing an old copy.
        Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

        // A DataSet stored under "svodReport" takes priority over the query string: it is rendered
        // and the entry cleared by storing null, so the next load runs the query again.
        DataSet rg = WBCache.Get("svodReport") as DataSet;

        if (rg != null)
        {

            rg = WBCache.Get("svodReport") as DataSet;
            initDT(rg);
            WBCache.Set(null, "svodReport");
            return;
        }




        string corr = System.Web.HttpContext.Current.Request.QueryString["corr"];
        string modeStr = System.Web.HttpContext.Current.Request.QueryString["mode"];
        string endP = System.Web.HttpContext.Current.Request.QueryString["endP"];
        string beginP = System.Web.HttpContext.Current.Request.QueryString["beginP"];
        // Encodes the "name" parameter as UTF-8, converts those bytes to code page 1251 and
        // decodes the result as UTF-8; the parameter must be present, since GetBytes throws on
        // null.
        string nameStr = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(System.Web.HttpContext.Current.Request.QueryString["name"])));


        string objID = System.Web.HttpContext.Current.Request.QueryString["object"];
        object objName = SqlCommon.GetScalar(string.Format("select top 1 name from s_objects where link='{0}'", SqlText(objID)));
        Title = objName.ToString();

        SqlCommon.ExecuteNonQuery("declare @endP varchar(100) set @endP='" + SqlText(endP) + "'");
        // The caption is built back to front: this sets "-end)", the begin date and object name
        // are prepended below, then the budget name, giving e.g. "Name. Object  (begin-end)".
        lbText.Text = "-" + HttpUtility.HtmlEncode(CustomDateTime.ConvertToDMYP(endP, CustomDateTime.DF.YMD)) + ")";
        SqlCommon.ExecuteNonQuery("declare @mode varchar(100) set @mode='" + SqlText(modeStr) + "'");
        string nameStr0;
        // Mode "1" labels the report as the consolidated budget and uses the fixed label instead
        // of the name parameter; the mode parameter must be present because Trim is called on it.
        if (modeStr.Trim() == "1")
        {
            nameStr0 = "Консолидированный бюджет";
        }
        else
        {
            SqlCommon.ExecuteNonQuery("declare @name varchar(100) set @name='" + SqlText(nameStr) + "'");
            nameStr0 = nameStr;
        }
        SqlCommon.ExecuteNonQuery("declare @beginP varchar(100) set @beginP='" + SqlText(beginP) + "'");
        lbText.Text = HttpUtility.HtmlEncode(objName + "  (" + CustomDateTime.ConvertToDMYP(beginP, CustomDateTime.DF.YMD)) + lbText.Text;
        SqlCommon.ExecuteNonQuery("declare @corrN varchar(100) set @corrN='" + SqlText(nameStr0) + "'");
        // An empty budget name adds no "name. " prefix to the caption.
        if (nameStr0 != "")
        {
            lbText.Text = HttpUtility.HtmlEncode(nameStr0 + ". ") + lbText.Text;
        }   
        object docTypeValue = SqlCommon.GetScalar(String.Format("select code from s_objects where link='{0}'", SqlText(objID)));
        // When the object has no code (DBNull), both report code fields stay null.
        if (docTypeValue != DBNull.Value)
        {
            reportCode = docTypeValue.ToString().Trim();
            reportCode1 = docTypeValue.ToString().Trim();
        }

        if (modeStr.Trim() == "1")
        {
            // Replace changes every occurrence, e.g. "DOCUMENTS_X" becomes "DOCUMENTS_SVOD_X".
            reportCode = reportCode.Replace("DOCUMENTS_", "DOCUMENTS_SVOD_");
        }

        object sumNumstr = SqlCommon.GetScalar(String.Format("exec get_sumnumstr '{0}'", SqlText(objID)));
        // An empty sum-number string means the report has no supported layout: the page shows a
        // notice and one empty grid in tab 0, then stops.
        if (sumNumstr.ToString() == "")
        {
            lbText.Text = "Этот отчет не поддерживается в текущей версии";
            UltraWebGrid oDataGrid = initGrid(new DataTable(), 0);

            uwta.Tabs.Add(new Tab("Таб " + 0));
            uwta.SelectedTabIndex = 0;

            uwta.Tabs.GetTab(0).ContentPane.Controls.Add(oDataGrid);
            return;
        }

        uwta.ImageDirectory = "images/ig/";
        uwta.JavaScriptFileName = "ks_scripts/ig_webtab.js";
        uwta.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";

        uwta.Font.Bold = false;
        uwta.DefaultTabStyle.Font.Bold = true;
        uwta.Width = 0;

        // Looks up the DOCUMENT_TYPE property under the original code; if it is missing, the page
        // shows the same notice and empty grid as above.
        object objTypeValue = SqlCommon.GetSystemObjectPropertyValue(reportCode1, "DOCUMENT_TYPE");

        if (objTypeValue == DBNull.Value)
        {
            lbText.Text = "Этот отчет не поддерживается в текущей версии";
            UltraWebGrid oDataGrid = initGrid(new DataTable(), 0);

            uwta.Tabs.Add(new Tab("Таб " + 0));
            uwta.SelectedTabIndex = 0;

            uwta.Tabs.GetTab(0).ContentPane.Controls.Add(oDataGrid);
            return;
        }
        string cmd;
        // Document type "6" calls the procedure without @mode; every other type passes @mode=1. In
        // both calls the report code fills both @codeDoc and @codeDocStr through the repeated {3}.
        if (objTypeValue.ToString().Trim() == "6")
        {
            cmd = String.Format("exec VJ_REPORT_SVOD_VALUE @corr_In = '{0}',@dDateBegin='{1}',@dDateEnd='{2}',@codeDoc='{3}',@codeDocStr='{3}',@sumNumStr='{4}'",
            SqlText(corr), SqlText(beginP), SqlText(endP), SqlText(reportCode), SqlText(sumNumstr.ToString()));
        }
        else
        {
            cmd = String.Format("exec VJ_REPORT_SVOD_VALUE @corr_In = '{0}',@dDateBegin='{1}',@dDateEnd='{2}',@codeDoc='{3}',@codeDocStr='{3}',@sumNumStr='{4}',@mode=1",
            SqlText(corr), SqlText(beginP), SqlText(endP), SqlText(reportCode), SqlText(sumNumstr.ToString()));
        }
        rg = SqlCommon.ExecuteDataSet(cmd);
        initDT(rg);
    }
    protected void downloadURL_Click(object sender, EventArgs e)
    {
        // Reads the URL that initDT cached after saving the workbook; if none was stored, the
        // click does nothing.
        string url = WebBudget.WBCache.Get("fullURL") as string;
        Logger.Info(String.Format("URL для скачки отчета [{0}]", url));

        if (url != null)
        {
            Response.Redirect(url);
        }
    }

    /// <summary>
    /// Splits the first table by its integer "razdel" column into tables 0..max, each sorted by
    /// "orders", then builds a grid tab and an Excel worksheet for each non-empty one. Example:
    /// section values 0 and 2 give three tables; table 1 stays empty and gets no tab or sheet.
    /// </summary>
    private void initDT(DataSet ds)
    {
        if (ds != null && ds.Tables != null && ds.Tables[0] != null)
        {
            // The maximum starts at 0, so rows with a negative section number fall into no table.
            int cntTabs = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (Convert.ToInt32(dr["razdel"]) > cntTabs) cntTabs = Convert.ToInt32(dr["razdel"]);
            }
            DataTable[] dT = new DataTable[cntTabs + 1];

            // Columns are added by name only, so every split table uses string columns whatever
            // the source types were.
            dT[0] = new DataTable();
            foreach (DataColumn dc in ds.Tables[0].Columns)
            {
                dT[0].Columns.Add(dc.ColumnName);
            }

            for (int i = 1; i < dT.Length; i++)
            {
                dT[i] = dT[0].Clone();
            }
            for (int i = 0; i < dT.Length; i++)
            {
                DataRow[] drr = ds.Tables[0].Select("razdel=" + i, "orders");
                foreach (DataRow dr in drr)
                {
                    dT[i].Rows.Add(dr.ItemArray);
                }
            }
            Logger.Info("Настройка параметров импорта в excel.");
            UltraWebGridExcelExporter oExporter = new UltraWebGridExcelExporter("exex");
            oExporter.TypeCoercion = TypeCoercionMode.Always;
            oExporter.ExportMode = ExportMode.DownloadAsFile;
            DateTime dt = DateTime.Now;
            // Gives e.g. "SvodReport_user_957.xls" at 9:05:07; hour, minute and second are not
            // zero-padded.
            String fileName = String.Format("{4}_{0}_{1}{2}{3}.xls", UserID.Current.Name,
                                            dt.Hour, dt.Minute, dt.Second,"SvodReport");

            String fileFolder = PathProvider.Current.MapUserPhisical("REPORT");
            Workbook wb = new Workbook(WorkbookPaletteMode.StandardPalette);

            // j counts only non-empty sections, so it matches the index of the tab initGrid1 just
            // added, while i remains the section number.
            int j = 0;
            for (int i = 0; i < dT.Length; i++)
            {
                if (dT[i].Rows.Count > 0)
                {
                    UltraWebGrid oDataGrid = initGrid(dT[i], i);
                    initGrid1(dT[i], i, oDataGrid);


                    // The same settings string is fetched for every section; the wrapper's return
                    // value becomes the tab caption, with the one-based tab number j + 1 passed
                    // along.
                    string value = SqlCommon.GetScalar(string.Format("get_val_grid_settings '{0}'", SqlText(reportCode1)));
                    if (!string.IsNullOrEmpty(value))
                    {
                        uwta.Tabs[j].Text = WebBudget.UwgWrapper.SetGridSettings(oDataGrid, value, GridSettings.MODE.XML, j + 1);
                    }
                    else
                    {
                        uwta.Tabs[j].Text = "Страница" + i.ToString();
                    }

                    // Tab width is 8 per character plus 40, e.g. a 10-character caption gives 120;
                    // the tab strip's width is the running sum, starting from 0 set in Page_Load.
                    uwta.Tabs[j].Style.Width = uwta.Tabs[j].Text.Length * 8 + 40;
                    uwta.Width = (int)(uwta.Width.Value + uwta.Tabs[j].Style.Width.Value);


                    // Hiding the "link" column here comes before the worksheet loop, which copies
                    // each grid column's Hidden flag.
                    UwgWrapper.HideGridColumns(oDataGrid, "link");

                    wb.Worksheets.Add(uwta.Tabs[j].Text);
                    Worksheet ws = wb.Worksheets[wb.Worksheets.Count - 1];

                    // The caption goes in row 1, column 1 (zero-based); HtmlDecode undoes the
                    // encoding used when the label was built.
                    ws.Rows[1].Cells[1].Value = HttpUtility.HtmlDecode(lbText.Text);
                    ws.Rows[1].Cells[1].CellFormat.WrapText = ExcelDefaultableBoolean.False;
                    ws.Rows[1].Cells[1].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                    for (int colIndex = 0; colIndex < oDataGrid.Columns.Count; colIndex++)
                    {
                        ws.Columns[colIndex].Hidden = oDataGrid.Columns[colIndex].Hidden;
                        if (!ws.Columns[colIndex].Hidden)
                        {
                            // Headers sit in worksheet row 3; the column width is the grid width
                            // times 40, e.g. 100 gives 4000.
                            ws.Rows[3].Cells[colIndex].Value = oDataGrid.Columns[colIndex].HeaderText;
                            ws.Columns[colIndex].Width = Convert.ToInt32(oDataGrid.Columns[colIndex].Width.Value) * 40;
                            ws.Rows[3].Cells[colIndex].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                            ws.Columns[colIndex].CellFormat.Alignment = HorizontalCellAlignment.Left;

                            ws.Columns[colIndex].CellFormat.FillPattern = FillPatternStyle.None;
                            ws.Rows[3].Cells[colIndex].CellFormat.FillPattern = FillPatternStyle.Solid;
                            ws.Rows[3].Cells[colIndex].CellFormat.FillPatternForegroundColor = Color.LightGray;
                            ws.Columns[colIndex].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                            ws.Columns[colIndex].CellFormat.VerticalAlignment = VerticalCellAlignment.Top;

                            //границы
                            ws.Rows[3].Cells[colIndex].CellFormat.BottomBorderColor = Color.Black;
                            ws.Rows[3].Cells[colIndex].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thick;
                            ws.Rows[3].Cells[colIndex].CellFormat.TopBorderColor = Color.Black;
                            ws.Rows[3].Cells[colIndex].CellFormat.TopBorderStyle = CellBorderLineStyle.Thick;
                            ws.Rows[3].Cells[colIndex].CellFormat.LeftBorderColor = Color.Black;
                            ws.Rows[3].Cells[colIndex].CellFormat.LeftBorderStyle = CellBorderLineStyle.Thin;
                            ws.Rows[3].Cells[colIndex].CellFormat.RightBorderColor = Color.Black;
                            ws.Rows[3].Cells[colIndex].CellFormat.RightBorderStyle = CellBorderLineStyle.Thin;

                            if (!ws.Columns[colIndex].Hidden)
                            {
                                // colNum counts data rows: grid row r goes to worksheet row r + 4,
                                // directly under the header, e.g. grid row 0 lands in row 4.
                                for (int colNum = 3; colNum < oDataGrid.Rows.Count + 3; colNum++)
                                {
                                    ws.Rows[colNum + 1].Cells[colIndex].CellFormat.BottomBorderColor = Color.Black;
                                    ws.Rows[colNum + 1].Cells[colIndex].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
                                    ws.Rows[colNum + 1].CellFormat.TopBorderColor = Color.Black;
                                    ws.Rows[colNum + 1].CellFormat.TopBorderStyle = CellBorderLineStyle.Thin;
                                    ws.Rows[colNum + 1].CellFormat.LeftBorderColor = Color.Black;
                                    ws.Rows[colNum + 1].CellFormat.LeftBorderStyle = CellBorderLineStyle.Thin;
                                    ws.Rows[colNum + 1].CellFormat.RightBorderColor = Color.Black;
                                    ws.Rows[colNum + 1].CellFormat.RightBorderStyle = CellBorderLineStyle.Thin;
                                    // GetText copies the displayed text, so "0,00" substitutions
                                    // made by InitializeRow reach the sheet and values are written
                                    // as text.
                                    ws.Rows[colNum + 1].Cells[colIndex].Value = oDataGrid.Rows[colNum - 3].Cells[colIndex].GetText();
                                }
                            }
                        }
                        else
                        {
                            ws.Columns[colIndex].Width = 0;
                        }


                    }

                    //вычисление высоты шапки вкладки
                    int maxHeight = 0;
                    for (int colNum = 0; colNum < oDataGrid.Columns.Count; colNum++)
                    {

                        int height = 0;
                        if (!ws.Columns[colNum].Hidden && ws.Columns[colNum].Width != 0)
                        {
                            // Estimates wrapped header lines as length*350/width (integer
                            // division) plus one, at 275 per line; e.g. 20 characters in width
                            // 4000 gives 7000/4000 = 1, plus 1, so 550.
                            height = (Convert.ToInt32(((oDataGrid.Columns[colNum].HeaderText.Length * 350) / ws.Columns[colNum].Width)) + 1) * 275;
                        }
                        if (height > maxHeight) maxHeight = height;
                    }

                    ws.Rows[3].Height = maxHeight;
                    for (int rowNum = 4; rowNum < oDataGrid.Rows.Count + 3; rowNum++)
                    {
                        maxHeight = 0;
                        for (int colNum = 0; colNum < oDataGrid.Columns.Count; colNum++)
                        {
                            int height = 0;
                            if (!ws.Columns[colNum].Hidden && ws.Columns[colNum].Width != 0)
                            {
                                // Same estimate for data cells with factors 300 and 250; e.g. 30
                                // characters in width 4000 gives 9000/4000 = 2, plus 1, so 750.
                                height = (Convert.ToInt32(ws.Rows[rowNum].Cells[colNum].Value.ToString().Length * 300 / ws.Columns[colNum].Width) + 1) * 250;
                            }
                            if (height > maxHeight) maxHeight = height;

                        }
                        ws.Rows[rowNum].Height = maxHeight;
                    }

                    j++;
                }
            }

            // Saves the workbook in BIFF8 (.xls) format, then caches the matching virtual URL
            // under "fullURL" for downloadURL_Click.
            BIFF8Writer.WriteWorkbookToFile(wb, String.Format("{0}\\{1}", fileFolder, fileName));
            Logger.Info(String.Format("{2} сохранен в [{0}\\{1}]", fileFolder, fileName, HttpUtility.HtmlDecode(lbText.Text)));
            String virtualDir = PathProvider.Current.MapUserVirtualRelative("REPORT");
            String attachUrl = String.Format("{0}/{1}", virtualDir, fileName);
            WebBudget.WBCache.Set(attachUrl, "fullURL");



        }

    }
    /// <summary>
    /// DataSource is set before the SUMMA conversion and DataBind runs after it, so the grid binds
    /// to the decimal columns.
    /// </summary>
    private void initGrid1(DataTable dT, int i, UltraWebGrid uwg)
    {
        uwg.DataSource = dT;

        // Each converted column is put back at the same ordinal, so the index loop still visits
        // every column once; an existing column named "temp" would make the Add below throw a
        // duplicate-name exception.
        for (int colNum = 0; colNum < dT.Columns.Count; colNum++)
        {
            if (dT.Columns[colNum].ColumnName.ToUpper().StartsWith("SUMMA"))
            {
                string tempStr = dT.Columns[colNum].ColumnName;
                int tmpOrdinal = dT.Columns[colNum].Ordinal;
                // Each SUMMA column is replaced by a decimal copy at the same position and under
                // the same name; Convert.ToDecimal parses with the current culture and throws on
                // non-numeric text, while empty values become database nulls.
                dT.Columns.Add("temp", Type.GetType("System.Decimal"));
                foreach (DataRow dr in dT.Rows)
                {
                    dr["temp"] = dr[tempStr].ToString().Trim() == "" ? (object)DBNull.Value : Convert.ToDecimal(dr[tempStr].ToString());

                }
                dT.Columns.Remove(tempStr);
                dT.Columns["temp"].SetOrdinal(tmpOrdinal);
                dT.Columns["temp"].ColumnName = tempStr;

            }
        }
        uwg.DataBind();
        // Adds exactly one tab per call and puts the grid in the last tab, which is the one initDT
        // reaches as Tabs[j].
        uwta.Tabs.Add(new Tab("Таб " + i));
        uwta.SelectedTabIndex = 0;
        uwta.Tabs.GetTab(uwta.Tabs.Count - 1).ContentPane.Controls.Add(uwg);

        // Each SUMMA column gets a numeric editor with at least two decimal places, keyed by the
        // column key, and is typed as double for right-aligned numeric display.
        foreach (UltraGridColumn col in uwg.Columns)
        {
            if (col.HeaderText.ToUpper().StartsWith("SUMMA"))
            {
                col.CellStyle.HorizontalAlign = HorizontalAlign.Right;
                WebNumericEdit weEdit1 = new WebNumericEdit();
                weEdit1.MinDecimalPlaces = MinDecimalPlaces.Two;
                weEdit1.ID = col.Key;
                weEdit1.HorizontalAlign = HorizontalAlign.Right;
                weEdit1.JavaScriptFileName = "ks_scripts/ig_edit.js";
                weEdit1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
                uwg.Controls.Add(weEdit1);
                col.EditorControlID = weEdit1.ID;
                col.Type = ColumnType.Double;


            }
        }
    }
    /// <summary>
    /// Creates a grid with ID "uwg" plus the section number, loads the default preset, then
    /// overrides it: read-only, no group-by box or row selectors, wrapped text and a page size
    /// equal to the row count, so all rows show on one page.
    /// </summary>
    private UltraWebGrid initGrid(DataTable dT, int i)
    {
            uwta.ImageDirectory = "images/ig/";
            uwta.JavaScriptFileName = "ks_scripts/ig_webtab.js";
            uwta.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";

            UltraWebGrid uwg = new UltraWebGrid("uwg" + i.ToString());
            uwg.LoadPreset(HttpContext.Current.Server.MapPath("presets/default.xml"), true);




            uwg.Browser = BrowserLevel.Xml;
            uwg.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
            uwg.DisplayLayout.AllowColSizingDefault = AllowSizing.Fixed;
            uwg.DisplayLayout.TableLayout = TableLayout.Auto;
            uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
            uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
            uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
            uwg.DisplayLayout.GroupByBox.Hidden = true;
            uwg.DisplayLayout.ColWidthDefault = 100;

            uwg.DisplayLayout.HeaderStyleDefault.BackColor = Color.FromArgb(0xDDDDDD);

            uwg.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Point(7);
            uwg.DisplayLayout.HeaderStyleDefault.ForeColor = Color.Black;
            uwg.DisplayLayout.HeaderStyleDefault.BorderStyle = BorderStyle.Solid;
            uwg.DisplayLayout.HeaderStyleDefault.Wrap = true;
            uwg.DisplayLayout.HeaderStyleDefault.Height = 100;

            uwg.DisplayLayout.RowStyleDefault.Wrap = true;
            
            uwg.DisplayLayout.RowSelectorsDefault = RowSelectors.No;
            uwg.DisplayLayout.LoadOnDemand = LoadOnDemand.Xml;
            uwg.DisplayLayout.Pager.PageSize = dT.Rows.Count;
            uwg.DisplayLayout.RowsRange = dT.Rows.Count;
            uwg.BorderWidth = 1;
            uwg.BorderColor = Color.FromArgb(0x777777);
            uwg.BorderStyle = BorderStyle.Solid;
            uwg.InitializeRow += new InitializeRowEventHandler(uwg_InitializeRow);
            uwg.InitializeDataSource += new InitializeDataSourceEventHandler(uwg_InitializeDataSource);
            return uwg;
    }

    private void uwg_InitializeDataSource(object sender, UltraGridEventArgs e)
    {

    }

    /// <summary>
    /// Every cell, not only sums, whose value is null or whose trimmed text is "0" is shown as
    /// "0,00"; empty strings are left as they are.
    /// </summary>
    private void uwg_InitializeRow(object sender, RowEventArgs e)
    {
        UltraWebGrid oGrid = (UltraWebGrid)sender;
        UltraGridRow ugr1 = e.Row;
        for (int i = 0; i < ugr1.Cells.Count; i++)
        {
            string val = ugr1.Cells[i].Value == null ? null : ugr1.Cells[i].Value.ToString().Trim();
            if (val == "0" || val == null)
            {
                val = "0,00";
                ugr1.Cells[i].Value = val;
            }
        }
    }
}
