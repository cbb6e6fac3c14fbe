/*
 * Shows an editable ExtJS grid of failure reasons for the record named by the link and link_up
 * request parameters, and saves it back through an AjaxPro call. Page_Load registers the class for
 * AjaxPro and runs LoadData on every request. LoadData reads the rows and the reason dictionary,
 * builds the column model in GetGridModel and emits both as client-side arrays. SaveDataToBase
 * turns the posted JSON rows into a script that creates and fills #grid, and hands that script to
 * SqlCommon together with the save procedure.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;

using LanvoNo.Procurement.Util;

/// <summary>
/// Форма требований о причинах отказа
/// </summary>
public class FormDemandFailureGrid : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlForm formContractGrid;

    /// <summary>
    /// Registration exposes SaveDataToBase to client script. LoadData then runs on every request,
    /// postbacks included, because nothing checks IsPostBack.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        AjaxPro.Utility.RegisterTypeForAjax(typeof(FormDemandFailureGrid));

        LoadData();
    }

    protected void LoadData()
    {
        string nLink =  Request.Params["link"];
        string nLink_up = Request.Params["link_up"];

        SqlParameter pLink = new SqlParameter("@nLink", nLink); pLink.SqlDbType = SqlDbType.Int;
        SqlParameter pLink_up = new SqlParameter("@nLink_up", nLink_up); pLink_up.SqlDbType = SqlDbType.Int;

        SqlParameter[] pArray = new SqlParameter[]{pLink, pLink_up};

        // The first result set holds the grid rows and the second the combobox choices. Both
        // queries use the current user's connection string and timeout.
        DataSet ds = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString,CommandType.Text, ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_NESTED_GRID_DEMAND_FAILURE", pArray), UserID.Current.CommandTimeout,UserID.ConnStartSQL);
        DataSet dictionaryDS = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, "GZW_SELECT_DICT_FAILURE", UserID.Current.CommandTimeout, UserID.ConnStartSQL);

        ExtJSPattern.ExtGridModel grid = GetGridModel(ds.Tables[0], dictionaryDS.Tables[0]);
        // Every backslash in the JSON text is doubled before the text is serialized again as a
        // string for the client.
        string data = ExtJSPattern.ExtGridModel.GetJsonDataPage(ds.Tables[0], 0, 30).Replace("\\", "\\\\");

        // RegisterArrayDeclaration declares client-side arrays named gridModel and data, each
        // holding its serialized value.
        RegisterArrayDeclaration("gridModel", AjaxPro.JavaScriptSerializer.Serialize(grid));
        RegisterArrayDeclaration("data", AjaxPro.JavaScriptSerializer.Serialize(data));

    }

    /// <summary>
    /// Builds the column model from the row table's columns. table2 is the dictionary whose rows
    /// become the choices for the fail column.
    /// </summary>
    private ExtJSPattern.ExtGridModel GetGridModel(System.Data.DataTable table, System.Data.DataTable table2)
    {
        ExtJSPattern.ExtGridModel grid = new ExtJSPattern.ExtGridModel(table);
        // The ID gridDataList must match the argument passed to AddGridRow and DeleteGridRow in
        // the toolbar buttons below.
        grid.ID = "gridDataList";
        grid.Title = "Причины отказа";

        grid.Height = "600";
        grid.Width = "800";

        grid.ExtToolBar = new ExtToolBar();

        // Only the Save button is conditional. SaveEnabled runs a database query while the model
        // is built, so a read-only document gets a disabled Save button while add, delete and
        // close stay enabled.
        grid.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
        {
            id = "ButtonSave",
            iconCls = "images/icons/save.png",
            enabled = SaveEnabled(),
            execute_js = "SaveDemandFailureGrid()",
            tooltip = "Сохранить",
            icon = "images/icons/save.png",
            xtype = "tbbutton"
        });

        grid.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
        {
            id = "ButtonNewRow",
            iconCls = "images/icons/add_element.png",
            enabled = true,
            execute_js = "AddGridRow('gridDataList')",
            tooltip = "Новая строка",
            icon = "images/icons/add_element.png",
            xtype = "tbbutton"
        });
        grid.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
        {
            id = "ButtonDeleteRow",
            iconCls = "images/icons/delete_element.png",
            enabled = true,
            execute_js = "DeleteGridRow('gridDataList')",
            tooltip = "Удалить строку",
            icon = "images/icons/delete_element.png",
            xtype = "tbbutton"
        });

        grid.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
        {
            id = "ButtonClose",
            iconCls = "images/icons/exit.png",
            enabled = true,
            execute_js = "window.close()",
            tooltip = "Выйти",
            icon = "images/icons/exit.png",
            xtype = "tbbutton"
        });

        foreach (ExtJSPattern.ExtColumn column in grid.ExtColumnModel)
        {
            // Columns whose name starts with an underscore, such as _link, are hidden but stay in
            // the row data. SaveDataToBase reads _link from each posted row.
            column.hidden = column.header.StartsWith("_");
            column.menuDisabled = true;

            // Headers are matched against the raw column names and then replaced with display
            // text. Because of this, the renamed fail column cannot also match the later comment
            // check.
            if (column.header == "fail")
            {
                column.header = "Причина отказа";
   
                column.editor = "extColumn_combobox";
                column.editable = true;
                column.width = 600;
                // The combobox takes its choices from the dictionary table, with link named as the
                // key field. allowEmpty false requires a reason on every row.
                column.cmbxData = ExtJSPattern.ExtGridModel.GetArrayData(table2);
                column.fieldKey = "link";
                column.allowEmpty = false;
                column.locked = false;
            }

            // The comment column stays a plain editable text field and may be left empty.
            if (column.header == "comment")
            {
                column.header = "Объяснение";
                column.editable = true;
                column.width = 300;
                column.allowEmpty = true;
            }
        }

        return grid;
    }

    /// <summary>
    /// Определяет доступно ли сохранение данных на данной форме
    /// </summary>
    /// <returns></returns>
    protected bool SaveEnabled()
    {
        string nLink_up = Request.Params["link_up"];

        int linkUp;
        // A missing or non-integer link_up disables saving. Otherwise only the parsed integer is
        // appended to the query text.
        if (!int.TryParse(nLink_up, out linkUp))
            return false;

        // Если документ закрыт, то сохранение не доступно.
        string Query = "SELECT 1 FROM [dbo].[Credit_Doc] cd, [dbo].[Object_Credit] oc " +
                       "WHERE oc.[link_up] = cd.[link] AND oc.[object_dict] = [dbo].[Obj_ID]('DICTIONARY_ANALITIC') " +
                       "AND Exists(SELECT 1 FROM [dbo].[Get_Val_Rec_User]('DICTIONARY_ANALITIC', 'NASTR_ANALITIC_READONLY', 0) a " +
                       "WHERE a.[record] = oc.[req]) " +
                       "AND cd.[link] = " + linkUp;
        // A row comes back only when an Object_Credit row linked to the document has a req listed
        // by Get_Val_Rec_User for NASTR_ANALITIC_READONLY. A null scalar therefore means saving is
        // allowed.
        object Res = SqlCommon.ExecuteScalar(Query);

        if (Res == null)
            return true;

        return false;
    }

    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string SaveDataToBase(AjaxPro.JavaScriptString data, int link_up, int link)
    {
        SqlCommand cmd = new SqlCommand();
        cmd.CommandTimeout = UserID.Current.CommandTimeout;
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandText = "GZW_SAVE_NESTED_GRID_DEMAND_FAILURE";

        SqlParameter pLink = new SqlParameter("@nLink", link); pLink.SqlDbType = SqlDbType.Int;
        SqlParameter pLink_up = new SqlParameter("@nLink_up", link_up); pLink_up.SqlDbType = SqlDbType.Int;
        SqlParameter pRes = new SqlParameter("@nRes", SqlDbType.BigInt); pRes.SqlDbType = SqlDbType.Int; pRes.Direction = ParameterDirection.Output;

        cmd.Parameters.Add(pLink);
        cmd.Parameters.Add(pLink_up);
        cmd.Parameters.Add(pRes);

        JavaScriptSerializer jss = new JavaScriptSerializer();
        // createInsert collects the script that defines and fills #grid. Its first entry is the
        // CREATE TABLE, so a Count of 1 later means no rows were posted.
        StringCollection createInsert = new StringCollection();

        // таблица для передачи данных
        createInsert.Add("CREATE TABLE #grid ([link] int, [fail] int,[comment] varchar(1000))");

        // заполняем переменную
        object Data = jss.DeserializeObject((string)data);

        // DeserializeObject yields an object array for a JSON array and a Dictionary<string,
        // object> for each JSON object. Any other shape fails on the cast or on the null rowData.
        foreach (object row in (Array)Data)
        {
            Dictionary<string, object> rowData = row as Dictionary<string, object>;

            // An empty _link is written as NULL. fail must parse as an integer, otherwise
            // int.Parse throws before anything is executed. A missing comment becomes an empty
            // string, and quotes are doubled, so it's becomes 'it''s'.
            createInsert.Add(string.Format("INSERT INTO #grid SELECT {0},{1},'{2}'",
                (rowData["_link"].ToString() == "") ? "NULL" : int.Parse(rowData["_link"].ToString()).ToString(),
                int.Parse(rowData["fail"].ToString()).ToString(),
                (rowData.ContainsKey("comment") ? Convert.ToString(rowData["comment"]) : "").Replace("'", "''")));
        }

        // выполнение запроса
        SqlCommon.ExecuteDataSet(cmd, new StringCollection[] { createInsert });

        // Returns "<@nRes>^<message>^". With no rows the message is "Click to change data",
        // otherwise "Filled. Click to change data". For example, result 5 with two rows gives
        // "5^Заполнено. Кликните, чтобы изменить данные^".
        return pRes.Value.ToString() + "^" +( (createInsert.Count == 1) ? "Кликните, чтобы изменить данные^" :"Заполнено. Кликните, чтобы изменить данные^");
    }
}
