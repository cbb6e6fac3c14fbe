/*
 * A popup page that shows the analytic signs for a set of linked documents and saves the user's
 * choices back through an AJAX call. Page_Load reads the document code ("dc") and the
 * comma-separated "links" from the request, loads the signs through one SQL batch, and fills the
 * grid with a three-state image per row. It then wires the buttons to client script and puts the
 * document code and links into WBCache. SaveSigns, called later from the client, reads them back
 * from WBCache, so it depends on Page_Load having run first. Both SQL batches build temporary
 * tables, run a stored procedure chosen by the document's class, and drop the tables again.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using AjaxPro;
using WebBudget;

public class FormAnalitics : System.Web.UI.Page
{
	protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid analiticGrid;
	protected System.Web.UI.WebControls.Button SetButton;
	protected System.Web.UI.WebControls.Button QuitButton;
	protected System.Web.UI.WebControls.Button SelectAllButton;
	protected System.Web.UI.WebControls.Button DeselectAllButton;

    protected System.Web.UI.HtmlControls.HtmlForm form1;
    private DataTable m_analiticsData;
    private string[] m_links;
    private string m_docCode;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }

    }
    /// <summary>
    /// View state is kept in Session under one fixed key instead of in the page, so every instance
    /// of this page in one session shares the same slot and the last save wins.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
        return this.Session["FormAnaliticsViewState"];
    }

    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
        this.Session["FormAnaliticsViewState"] = viewState;
    }
	
	protected void Page_Load(object sender, System.EventArgs e)
	{
        this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

        AjaxPro.Utility.RegisterTypeForAjax(typeof(FormAnalitics));
        Logger.Debug("Открытие формы аналитических признаков");
        // A missing or empty "dc" only registers the error field and stops, leaving the grid empty
        // and the buttons in their markup state.
        m_docCode = Request.Params["dc"];
        if (m_docCode == null || m_docCode == "")
        {
            CreateErrorMessage("Не задан документ");
            return;
        }

        string links = Request.Params["links"];
        if (links == null || links == "")
        {
            CreateErrorMessage("Не выбраны документы для простановки признаков");
            return;
        }
        // Commas at either end are trimmed before splitting, so ",12,15," gives {"12","15"}; an
        // inner ",," still yields an empty entry that is inserted as-is.
        m_links = links.Trim(new char[] { ',' }).Split(',');

        GetAnaliticsData();
        
        // GetAnaliticsData sets the table to null on any failure, and that null is the only error
        // signal checked here.
        if (m_analiticsData == null)
        {
            CreateErrorMessage("Ошибка получения аналитических данных");
            return;
        }
                
        ShowAnaliticSigns();
        // All three selection buttons are enabled only when the query returned at least one row.
        SetButton.Enabled = m_analiticsData.Rows.Count > 0;
        SelectAllButton.Enabled = SetButton.Enabled;
        DeselectAllButton.Enabled = SetButton.Enabled;

        // onclick
        SelectAllButton.Attributes["onclick"] =   "SetAll(true);return false;";
        DeselectAllButton.Attributes["onclick"] = "SetAll(false);return false;";
        SetButton.Attributes["onclick"] =         "SetSigns();return false;";
        QuitButton.Attributes["onclick"] =        "window.close();return false;";
        
        // cache for ajax
        WBCache.Set(m_docCode, "analitics_doc_code");
        // WBCache.Set takes the value first and the key second; these keys are the ones SaveSigns
        // reads.
        WBCache.Set(m_links, "analitics_links");
	}

    private void CreateErrorMessage(string message)
    {
        // The message goes into a hidden field named "analiticsError" so that client script on the
        // page can pick it up.
        this.ClientScript.RegisterHiddenField("analiticsError", message);
        Logger.Error("Ошибка: " + message);
    }
    
    private void GetAnaliticsData()
    {
        string sql = "";
        try
        {
            Logger.Debug("Получаем значения аналитических признаков");

            // A '#' name makes a session-local temporary table; it is dropped at the end of the
            // batch, and PrepareTempTableSql also drops any leftover one first.
            const string TempLinksTable = "#TEMP_SELECT_ANALITIC";
            string pos1sql = PrepareTempTableSql(TempLinksTable, "LINK int", m_links);


            // {0} is the table creation and inserts, {1} the temp table name, {2} the
            // quote-escaped document code; the four listed document classes go to the _CREDIT
            // procedure and every other class to the general one.
            sql = String.Format("{0}" + 
                                " IF dbo.obj_class_code('{2}') <> 'DOCUMENT_GZ_CLASS' " + 
                                " AND dbo.obj_class_code('{2}') <> 'DOCUMENT_RRO_CLASS' " + 
                                " AND dbo.obj_class_code('{2}') <> 'DOCUMENT_CREDIT_CLASS' " + 
                                " AND dbo.obj_class_code('{2}') <> 'DOCUMENT_BUDGET_CLASS' " +
                                " EXEC DOC_ANALITIC_SELECT {1}, '{2}' " +
                                " ELSE EXEC DOC_ANALITIC_SELECT_CREDIT {1}, '{2}' "
                            , pos1sql, TempLinksTable, SqlText(m_docCode));
            sql += String.Format(" DROP TABLE {0}", TempLinksTable);

            m_analiticsData = WebBudget.SqlCommon.ExecuteDataTable(sql);
        }
        catch (System.Data.SqlClient.SqlException sqlex)
        {
            // An error with severity 16 and state 1 is logged with its message only; any other SQL
            // error is logged with the full batch text and the exception.
            if (sqlex.State == 1 && sqlex.Class == 16) { Logger.Error("Ошибка получения аналичических признаков. " + sqlex.Message); }
            else { Logger.Error("Ошибка получения аналитических признаков [" + sql + "]", sqlex); }
            m_analiticsData = null;
        }
        catch (Exception ex)
        {
            Logger.Error("Ошибка получения аналитических признаков [" + sql + "]", ex);
            m_analiticsData = null;
        }
    }

    private void ShowAnaliticSigns()
    {        
        for (int i = 0; i < m_analiticsData.Rows.Count; i++)
        {
            // Rows are added and then addressed by index i, which assumes the grid starts with no
            // rows.
            analiticGrid.Rows.Add();
            string imageId4Js = String.Format("Image{0}", i);
            string img2show = "";
            // The "checked" value 0, 1 or 2 picks the unchecked, checked or middle image; any
            // other value leaves the image source empty.
            string chk = m_analiticsData.Rows[i]["checked"].ToString();
            switch (chk)
            {
                case "0": img2show = "images/FormAnalitics/unchecked.gif"; break;
                case "1": img2show = "images/FormAnalitics/checked.gif"; break;
                case "2": img2show = "images/FormAnalitics/middle.gif"; break;
            }

            // Each image gets id "Image{i}" and passes that id and the row index to CheckClick;
            // cell 1 keeps the raw state, and cells 2 and 3 hold NOTE and CNOTE.
            analiticGrid.Rows[i].Cells[0].Value = String.Format("<img id='{0}' src='{1}' onclick=\"CheckClick('{0}', {2})\">", imageId4Js, img2show, i);
            analiticGrid.Rows[i].Cells[1].Value = chk;
            analiticGrid.Rows[i].Cells[2].Value = m_analiticsData.Rows[i]["NOTE"].ToString();
            analiticGrid.Rows[i].Cells[3].Value = m_analiticsData.Rows[i]["CNOTE"].ToString();
        }
    }

    /// <summary>
    /// Each field is a "name type" definition whose first token is the column name used in the
    /// INSERT. For example, fields {"LINK int"} and rows {{"12"},{"15"}} give a DROP-if-exists,
    /// "CREATE TABLE #T (LINK int)", then one "INSERT INTO #T (LINK) VALUES ('12')" per row. Every
    /// row needs at least fields.Length values, and with no rows only the table is created.
    /// </summary>
    private static string PrepareTempTableSql(string tableName, string[] fields, string[][] values)
    {
        string insert_fields = "";
        
        string pos1sql = "";
        pos1sql = String.Format("IF object_id('tempdb..{0}') is not null DROP TABLE {1}", tableName, tableName);
        pos1sql += String.Format(" CREATE TABLE {0} (", tableName);
        for (int i = 0; i < fields.Length; i++)
        {
            string[] tokens = fields[i].Split(' ');
            pos1sql += String.Format("{0},", fields[i]);
            insert_fields += String.Format("{0},", tokens[0]);
        }
        // The trim removes the comma left after the last field definition.
        pos1sql = String.Format("{0})", pos1sql.Trim(new char[] { ',' }));

        insert_fields = insert_fields.Trim(new char[] { ',' });

        for (int i = 0; i < values.Length; i++)
        {
            string insert_values = "";
            for (int j = 0; j < fields.Length; j++)
                insert_values += String.Format("'{0}',", SqlText(values[i][j]));

            // Every value is quoted as text, so SQL Server converts it to the column type, for
            // example '12' to int.
            pos1sql += String.Format(" INSERT INTO {0} ({1}) VALUES ({2})", tableName, insert_fields, insert_values.Trim(new char[] { ',' }));
        }

        return pos1sql;
    }

    /// <summary>
    /// Wraps each value in its own one-column row and delegates to the general overload.
    /// </summary>
    private string PrepareTempTableSql(string tableName, string field, string[] fieldValues)
    {
        string[] fields = new string[] { field };
        string[][] values = new string[fieldValues.Length][];
        for (int i = 0; i < fieldValues.Length; i++)
        {
            values[i] = new string[1];
            values[i][0] = fieldValues[i];
        }

        return PrepareTempTableSql(tableName, fields, values);
    }

    private static string SqlText(string value)
    {
        // Doubles single quotes; a null stays null, which String.Format then writes as an empty
        // string, giving ''.
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Each data entry is "checked;NOTE", for example "1;42" gives checked 1 and NOTE 42. The split
    /// runs before the try, and an entry with fewer than two parts throws later inside the try,
    /// where it gets wrapped.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool SaveSigns(string[] data)
    {
        // If the cache no longer holds the links, the null reaches PrepareTempTableSql, throws,
        // and is wrapped by the catch below.
        string docCode = WBCache.Get("analitics_doc_code") as string;
        string[] links = WBCache.Get("analitics_links") as string[];

        string sql = ""; 
        string[][] values = new string[data.Length][];
        for (int i = 0; i < data.Length; i++)
            values[i] = data[i].Split(';');

        try
        {
            Logger.Debug("Сохраняем значения аналитических признаков");

        	const string TempLinksTable = "#TEMP_SELECT_LINKS";
            string pos1sql = this.PrepareTempTableSql(TempLinksTable, "LINK int", links);

            string[] checkFields = new string[]
                {
                    "checked int", "NOTE int"

                };

        	const string TempTable = "#TEMP_SELECT_CHECKS";
            string pos2sql = PrepareTempTableSql(TempTable, checkFields, values);
            
            // {0} and {1} create and fill the links and checks tables, {2} is the links table, {3}
            // the escaped document code and {4} the checks table; the class test is the same as in
            // GetAnaliticsData.
            sql = String.Format(@"{0} {1} IF dbo.obj_class_code('{3}') <> 'DOCUMENT_GZ_CLASS' " +
                                    " AND dbo.obj_class_code('{3}') <> 'DOCUMENT_RRO_CLASS' " +
                                    " AND dbo.obj_class_code('{3}') <> 'DOCUMENT_CREDIT_CLASS' " +
                                    " AND dbo.obj_class_code('{3}') <> 'DOCUMENT_BUDGET_CLASS' " +
                                    " EXEC DOC_ANALITIC_SAVE {2}, '{3}', {4} " +
                                    " ELSE EXEC DOC_ANALITIC_SAVE_CREDIT {2}, '{3}', {4}"
                                                                , pos1sql, pos2sql, TempLinksTable,
                                                                SqlText(docCode), TempTable);
            sql += String.Format(" DROP TABLE {0} DROP TABLE {1}", TempLinksTable, TempTable);

            WebBudget.SqlCommon.ExecuteNonQuery(sql);
            return true;
        }
        catch (Exception e)
        {
            // The method never returns false: it returns true on success, and any failure is
            // rethrown as an AJAX error that carries the SQL text.
            throw ErrorManager.ErrorAJAX(e, String.Format("Ошибка сохранения аналитических признаков [{0}]", sql));
        }
    }
}
