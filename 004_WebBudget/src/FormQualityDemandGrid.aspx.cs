/*
 * Builds two editable Ext grids for one demand record and saves them back. On load, LoadData reads
 * both grid tables from one nested-grid query keyed by the link and link_up request values. It
 * shapes a column model for each table and emits both to the page as the two-element script arrays
 * gridModel and data, with the demand grid first. SaveDataToBase is an AjaxPro method: it turns
 * the two JSON row lists from the client into a batch that fills #grid1 and #grid2, runs it with
 * GZW_SAVE_NESTED_GRID and returns the procedure's result code with a status message. SaveEnabled
 * tells whether the linked document is read-only for the current user.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.Procurement.Util;
using AjaxPro;
using System.Web.Script.Serialization;
using ExtJSPattern;
using System.Collections.Generic;
using WebBudget;




public class FormQualityDemandGrid : System.Web.UI.Page
{

    /// <summary>
    /// Both fields are reused for the two grids in LoadData: each value is registered before the
    /// second grid's value overwrites it.
    /// </summary>
    private ExtGridModel gridModel;
    private string data;

    protected System.Web.UI.HtmlControls.HtmlForm formGrid;

    protected void Page_Load(object sender, EventArgs e)
    {
        AjaxPro.Utility.RegisterTypeForAjax(typeof(FormQualityDemandGrid));
        LoadData();
    }

    protected void LoadData()
    {
        string link = Request.Params["link"];
        string link_up = Request.Params["link_up"];

        // These parameters are not run as a command; ProcurementUtil turns them, with the
        // procedure name, into the text that is run below as a plain text command.
        SqlParameter parametr1 = new SqlParameter("@nLink", link);
        parametr1.SqlDbType = SqlDbType.Int;
        SqlParameter parametr2 = new SqlParameter("@nLink_up", link_up);
        parametr2.SqlDbType = SqlDbType.Int;

        SqlParameter[] cmdPars = { parametr1, parametr2 };

        string query = ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_NESTED_GRID", cmdPars);
        // Table 0 holds the demand rows and table 1 the parameter rows; both are read below by
        // index.
        DataSet ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, query, UserID.Current.CommandTimeout, UserID.ConnStartSQL);


        // Supplies the (link, value) rows for the parameter-type combobox.
        DataSet ds2 = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, "SELECT link,value FROM s_note WHERE object=(select dbo.obj_id('REF_GZW_EQ_PARAM')) ", UserID.Current.CommandTimeout, UserID.ConnStartSQL);

        // Key/text table for the izm combobox: key 0 is "Нет" and key 1 is "Да", matching the
        // "(Да, Нет)" column header.
        DataTable dtIndicator = new DataTable();
        dtIndicator.Columns.Add();
        dtIndicator.Columns.Add();

        DataRow newIndicatorRow = dtIndicator.NewRow();
        newIndicatorRow[0] = 0;
        newIndicatorRow[1] = "Нет";
        dtIndicator.Rows.Add(newIndicatorRow);

        newIndicatorRow = dtIndicator.NewRow();
        newIndicatorRow[0] = 1;
        newIndicatorRow[1] = "Да";
        dtIndicator.Rows.Add(newIndicatorRow);

        gridModel = GetDemandGridModel(ds.Tables[0]);
        // Only one page of rows, called with 0 and 30, is embedded. Backslashes are doubled before
        // the JSON text is serialized again as a script string.
        data = ExtGridModel.GetJsonDataPage(ds.Tables[0], 0, 30).Replace("\\", "\\\\");

        // RegisterArrayDeclaration adds to an existing array of the same name, so the second pair
        // of calls below makes the parameter grid element 1 of gridModel and data. Client code
        // depends on this order.
        RegisterArrayDeclaration("gridModel", AjaxPro.JavaScriptSerializer.Serialize(gridModel));
        RegisterArrayDeclaration("data", AjaxPro.JavaScriptSerializer.Serialize(data));

        data = ExtGridModel.GetJsonDataPage(ds.Tables[1], 0, 30).Replace("\\", "\\\\");
        gridModel = GetParamGridModel(ds.Tables[1], ds2.Tables[0], dtIndicator);

        RegisterArrayDeclaration("gridModel", AjaxPro.JavaScriptSerializer.Serialize(gridModel));
        RegisterArrayDeclaration("data", AjaxPro.JavaScriptSerializer.Serialize(data));
    }

    protected void FillDdl()
    {
        SqlConnection connection = new SqlConnection(UserID.Current.ConnectionString);
        connection.Open();
        SqlCommand cmd = new SqlCommand(UserID.ConnStartSQL, connection);
        cmd = new SqlCommand("SELECT link,value FROM s_note WHERE object=(select dbo.obj_id('REF_GZW_EQ_PARAM')) ", connection);
        cmd.CommandType = CommandType.Text;
        cmd.CommandTimeout = UserID.Current.CommandTimeout;
        SqlDataReader reader = cmd.ExecuteReader();
    }

    private ExtGridModel GetDemandGridModel(DataTable table)
    {
        ExtGridModel gridModel = new ExtGridModel(table);
        gridModel.ID = "gridDataList1";
        gridModel.Title = "Требования к качеству, техническим характеристикам";
        gridModel.ExtToolBar = new ExtToolBar();
        gridModel.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB() { id = "ButtonNewRow", iconCls = "images/icons/add_element.png", enabled = true, execute_js = "AddGridRow('gridDataList1')", tooltip = "Новая строка", icon = "images/icons/add_element.png", xtype = "tbbutton" });
        gridModel.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB() { id = "ButtonDeleteRow", iconCls = "images/icons/delete_element.png", enabled = true, execute_js = "DeleteGridRow('gridDataList1')", tooltip = "Удалить строку", icon = "images/icons/delete_element.png", xtype = "tbbutton" });

        // Headers start as the table's column names. Names with a leading underscore, such as
        // _link, become hidden columns, and the known names are replaced by display captions.
        foreach (ExtColumn col in gridModel.ExtColumnModel)
        {
            col.hidden = col.header.StartsWith("_");
            col.menuDisabled = true;
            if (col.header == "number")
            {
                col.header = "Порядковый номер требования";
                col.width = 100;
                col.editable = true;
            }
            if (col.header == "name")
            {
                col.header = "Требования к качеству, техническим характеристикам";
                col.width = 400;
                col.editable = true;
            }
        }

        return gridModel;
    }

    /// <summary>
    /// table2 feeds the type combobox and table3 the izm combobox.
    /// </summary>
    private ExtGridModel GetParamGridModel(DataTable table, DataTable table2, DataTable table3)
    {
        ExtGridModel gridModel = new ExtGridModel(table);
        gridModel.ID = "gridDataList2";
        gridModel.Title = "Параметры эквивалентности";
        gridModel.ExtToolBar = new ExtToolBar();
        gridModel.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB() { id = "ButtonNewRow", iconCls = "images/icons/add_element.png", enabled = true, execute_js = "AddGridRow('gridDataList2')", tooltip = "Новая строка", icon = "images/icons/add_element.png", xtype = "tbbutton" });
        gridModel.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB() { id = "ButtonDeleteRow", iconCls = "images/icons/delete_element.png", enabled = true, execute_js = "DeleteGridRow('gridDataList2')", tooltip = "Удалить строку", icon = "images/icons/delete_element.png", xtype = "tbbutton" });

        foreach (ExtColumn col in gridModel.ExtColumnModel)
        {
            col.hidden = col.header.StartsWith("_");
            col.menuDisabled = true;
            if (col.header == "number")
            {
                col.header = "Порядковый номер параметра";
                col.width = 100;
                col.editable = true;
            }
            else if (col.header == "name")
            {
                col.header = "Наименование параметра";
                col.width = 400;
                col.editable = true;
            }
            else if (col.header == "type")
            {
                col.header = "Тип параметра";
                col.width = 200;
                col.editable = true;
                // The cell keeps the chosen lookup row's key (fieldKey link) and may be left
                // empty.
                col.editor = "extColumn_combobox";
                col.fieldKey = "link";
                col.allowEmpty = true;
                col.cmbxData = ExtGridModel.GetArrayData(table2);

            }
            else if (col.header == "value")
            {
                col.header = "Значение параметра";
                col.width = 200;
                col.editable = true;
            }
            else if (col.header == "izm")
            {
                col.editor = "extColumn_combobox";
                col.header = "Нельзя изменить (Да, Нет)";
                col.width = 200;
                col.editable = true;
                col.fieldKey = "link";
                col.allowEmpty = true;
                col.cmbxData = ExtGridModel.GetArrayData(table3);   
            }
        }

        return gridModel;
    }

    protected bool SaveEnabled()
    {
        // int.Parse throws when link_up is missing or not an integer, so only a number reaches the
        // query text.
        string link = Request.Params["link_up"];
        // Looks for an analytic on this credit document whose req is among the records
        // Get_Val_Rec_User returns for NASTR_ANALITIC_READONLY.
        string query = "SELECT 1 FROM [dbo].[Credit_Doc] cd, [dbo].[Object_Credit] oc WHERE oc.[link_up] = cd.[link] AND oc.[object_dict] = [dbo].[Obj_ID]('DICTIONARY_ANALITIC') AND Exists(SELECT 1 FROM [dbo].[Get_Val_Rec_User]('DICTIONARY_ANALITIC', 'NASTR_ANALITIC_READONLY', 0) a WHERE a.[record] = oc.[req]) AND cd.[link] = " + int.Parse(link);
        object result = SqlCommon.ExecuteScalar(query);
        return (result == null);
    }
    

    /// <summary>
    /// data1 and data2 are JSON arrays of row objects from the demand grid and the parameter grid;
    /// link and link_up identify the record as in LoadData.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string SaveDataToBase(JavaScriptString data1, JavaScriptString data2, int link_up, int link)
    {
        SqlCommand cmdInsert = new SqlCommand();
        cmdInsert.CommandTimeout = UserID.Current.CommandTimeout;
        cmdInsert.CommandType = CommandType.StoredProcedure;
        cmdInsert.CommandText = "GZW_SAVE_NESTED_GRID";

        SqlParameter parametr1 = new SqlParameter("@nLink", link);
        parametr1.SqlDbType = SqlDbType.Int;
        SqlParameter parametr2 = new SqlParameter("@nLink_up", link_up);
        parametr2.SqlDbType = SqlDbType.Int;

        // @nRes is an output parameter; its value after execution becomes the first part of the
        // returned string.
        SqlParameter parametr3 = new SqlParameter("@nRes", SqlDbType.BigInt);
        parametr3.SqlDbType = SqlDbType.Int;
        parametr3.Direction = ParameterDirection.Output;

        cmdInsert.Parameters.Add(parametr1);
        cmdInsert.Parameters.Add(parametr2);
        cmdInsert.Parameters.Add(parametr3);

        StringCollection queries = new StringCollection();

        // Each non-null row of data1 becomes one INSERT. number and name are always quoted, so an
        // empty value is stored as an empty string, and a _link that does not parse as an integer
        // becomes NULL.
        queries.Add("CREATE TABLE #grid1 ([link] int, [number] varchar(20),[name] varchar(500))");
        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
        object dataObjects = serializer.DeserializeObject((string)data1);

        foreach (object obj in ((Array)dataObjects))
        {
            if (obj != null)
            {
                Dictionary<string, object> hash = obj as Dictionary<string, object>;
                queries.Add(string.Format("INSERT INTO #grid1 SELECT {0},'{1}','{2}'",
                    SqlNumber(hash["_link"]),
                    SqlText(hash["number"]),
                    SqlText(hash["name"])
                ));
            }
        }

        // Unlike grid 1, empty number, name and value strings are stored as NULL here. type and
        // izm go through SqlNumber, so a blank combobox yields NULL.
        queries.Add("CREATE TABLE #grid2 ([link] int, [number] varchar(20),[name] varchar(500),[type] int, [value] varchar(1000),[izm] int)");
        dataObjects = serializer.DeserializeObject((string)data2);

        if ((dataObjects as object[]).Length > 0)
        {
            foreach (object obj in ((Array)dataObjects))
            {
                Dictionary<string, object> hash = obj as Dictionary<string, object>;
                queries.Add(string.Format("INSERT INTO #grid2 SELECT {0},{1},{2},{3},{4},{5}",
                    SqlNumber(hash["_link"]),
                    hash["number"].ToString() == "" ? "NULL" : "'" + SqlText(hash["number"]) + "'",
                    hash["name"].ToString() == "" ? "NULL" : "'" + SqlText(hash["name"]) + "'",
                    SqlNumber(hash["type"]),
                    hash["value"].ToString() == "" ? "NULL" : "'" + SqlText(hash["value"]) + "'",
                    SqlNumber(hash["izm"])
                ));
            }

        }
        // The temp-table statements are passed together with the procedure command to
        // SqlCommon.ExecuteDataSet, so the table names and columns above are the layout used
        // alongside GZW_SAVE_NESTED_GRID.
        SqlCommon.ExecuteDataSet(cmdInsert, queries);
        // A count of 2 means only the two CREATE TABLE statements were queued, so both grids were
        // empty. One row in either grid makes the count 3 and selects the "Заполнено" message. The
        // result has the form code^message^.
        return (parametr3.Value.ToString() + "^" + (queries.Count == 2 ? "Кликните, чтобы изменить данные^" : "Заполнено. Кликните, чтобы изменить данные^"));
    }

    /// <summary>
    /// Doubles single quotes so the text stays inside the quotes of the generated literal: it's
    /// becomes it''s.
    /// </summary>
    private static string SqlText(object value)
    {
        return value.ToString().Replace("'", "''");
    }

    /// <summary>
    /// Returns the integer text when the value parses as a long, e.g. "42" gives 42, and returns
    /// NULL for "", "4.5" or any other text.
    /// </summary>
    private static string SqlNumber(object value)
    {
        long number;
        return long.TryParse(value.ToString(), out number) ? number.ToString() : "NULL";
    }
}
