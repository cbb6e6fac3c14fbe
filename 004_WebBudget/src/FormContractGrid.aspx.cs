/*
 * Shows and saves the monthly amounts grid for one contract record, identified by the request
 * parameters link, link_up and year. On load, LoadData runs the GZW_SELECT_CONTRACT_NESTED_GRID
 * query, builds an ExtJS grid model through GetGridModel and writes the model, the first data page
 * and the three identifiers into client-side script arrays. The browser later sends the edited
 * rows and those same identifiers back to the AjaxPro method SaveDataToBase. That method loads the
 * rows into a temporary table and runs GZW_SAVE_CONTRACT_NESTED_GRID. SaveEnabled decides whether
 * the grid's save button is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using AjaxPro;
using ExtJSPattern;
using LanvoNo.Procurement.Util;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;

public partial class FormContractGrid : System.Web.UI.Page
{
  /// <summary>
  /// Built on every load by LoadData and serialized into the page, so it is not reused across
  /// requests.
  /// </summary>
  private ExtGridModel gridModel;
  private string data;

  protected void Page_Load(object sender, EventArgs e)
  {
    // Registers the page with AjaxPro so that client script can call SaveDataToBase through a
    // generated proxy.
    AjaxPro.Utility.RegisterTypeForAjax(typeof(FormContractGrid));

    LoadData();
  }

  /// <summary>
  /// Загрузка данных
  /// </summary>
  protected void LoadData()
  {
    // The three request values feed both the select query and the script arrays written below; all
    // of them must convert to int.
    string param1 = Request.Params["link"];
    string param2 = Request.Params["link_up"];
    string param3 = Request.Params["year"];
    var p1 = new SqlParameter("@nLink", param1) { SqlDbType = SqlDbType.Int };
    var p2 = new SqlParameter("@nLink_up", param2) { SqlDbType = SqlDbType.Int };
    var p3 = new SqlParameter("@nYear", param3) { SqlDbType = SqlDbType.Int };
    SqlParameter[] parameters = new SqlParameter[] { p1, p2, p3 };

    // ProcurementUtil turns the procedure name and parameters into one command text, which is then
    // run as CommandType.Text rather than as a stored procedure.
    string query = ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_CONTRACT_NESTED_GRID", parameters);
    DataSet ds;

    ds = SqlHelper.ExecuteDataset(
      UserID.Current.ConnectionString,
      CommandType.Text,
      query,
      UserID.Current.CommandTimeout,
      UserID.ConnStartSQL
      );

    gridModel = GetGridModel(ds.Tables[0]);
    // Only the page that GetJsonDataPage returns for the arguments 0 and 30 is embedded.
    // Backslashes are doubled because the JSON text is serialized again on the next lines and must
    // come back intact in script.
    data = ExtGridModel.GetJsonDataPage(ds.Tables[0], 0, 30).Replace("\\", "\\\\");
    RegisterArrayDeclaration("gridModel", JavaScriptSerializer.Serialize(gridModel));
    RegisterArrayDeclaration("data", JavaScriptSerializer.Serialize(data));

    // Convert.ToInt32 gives 0 for a missing parameter and throws for text that is not a number, so
    // these arrays always hold integers that SaveDataToBase can receive as int arguments.
    RegisterArrayDeclaration("link", JavaScriptSerializer.Serialize(Convert.ToInt32(param1)));
    RegisterArrayDeclaration("link_up", JavaScriptSerializer.Serialize(Convert.ToInt32(param2)));
    RegisterArrayDeclaration("year", JavaScriptSerializer.Serialize(Convert.ToInt32(param3)));
    
  }

  /// <summary>
  /// Возвращает ExtGridModel
  /// </summary>
  /// <param name="table"></param>
  /// <returns></returns>
  private ExtGridModel GetGridModel(DataTable table)
  {
    ExtGridModel model = new ExtGridModel(table);
    model.ID = "gridDataList";
    model.Title = "Суммы по месяцам";

    model.Height = "600";
    model.Width = "400";

    model.ExtToolBar = new ExtToolBar();
    // The save button's enabled state comes from a separate database query in SaveEnabled, which
    // runs once per page load.
    model.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
    {
      id = "ButtonSave",
      iconCls = "images/icons/save.png",
      enabled = SaveEnabled(),
      execute_js = "SaveDataContractGrid()",
      tooltip = "Сохранить",
      icon = "images/icons/save.png",
      xtype = "tbbutton"
    });

    model.ExtToolBar.extItemsTB.Add(new ExtToolBar.ExtItemTB()
    {
      id = "ButtonClose",
      iconCls = "images/icons/exit.png",
      enabled = true,
      execute_js = "window.close()",
      tooltip = "Выйти",
      icon = "images/icons/exit.png",
      xtype = "tbbutton"
    });


    foreach (ExtColumn column in model.ExtColumnModel)
    {
      // Columns whose header starts with an underscore, such as _link and _num, stay in the row
      // data but are hidden; SaveDataToBase reads them back from every row.
      column.hidden = column.header.StartsWith("_");
      column.width = 100;
      column.menuDisabled = true;
      // Headers are compared under their database names before being replaced with display
      // captions. Only summa and comment become editable, and summa uses the money renderer and
      // editor.
      if (column.header == "summa")
      {
        column.header = "сумма";
        column.editable = true;
        column.crenderer = "extColumn_moneybox";
        column.editor = "extColumn_moneybox";
        
      }
      if (column.header == "comment")
      {
        column.header = "примечание";
        column.editable = true;
        column.width = 300;
      }

      if (column.header == "month")
      {
        column.header = "месяц";
      }


    }

    return model;
  }

  protected bool SaveEnabled()
  {
    string param2 = Request.Params["link_up"];
    string sqlControl = "SELECT 1 FROM [dbo].[Credit_Doc] cd, [dbo].[Object_Credit] oc " +
                        "WHERE oc.[link_up] = cd.[link] " +
                        "AND oc.[object_dict] = [dbo].[Obj_ID]('DICTIONARY_ANALITIC') " +
                        "AND Exists(SELECT 1 FROM [dbo].[Get_Val_Rec_User]('DICTIONARY_ANALITIC', 'NASTR_ANALITIC_READONLY', 0) a WHERE a.[record] = oc.[req]) " +
                        "AND cd.[link] = " + Convert.ToInt32(param2);

    // The check is for existence only: it returns 1 when the Credit_Doc row with link equal to
    // link_up has an analytic Object_Credit entry whose req is in the current user's
    // NASTR_ANALITIC_READONLY list.
    object param4 = SqlCommon.ExecuteScalar(sqlControl);

    // With no matching row the scalar is null and saving is allowed; any match disables the save
    // button.
    if (null == param4)
      return true;
    else
      return false;

  }

  /// <summary>
  /// Сохранение данных таблицы
  /// </summary>
  /// <param name="data"></param>
  /// <returns>возвращает строку вида: "nResult^", где nResult - результат операции
  /// (0 - успешное сохранение, >1 - сообщение об ошибке)</returns>
  [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
  public string SaveDataToBase(JavaScriptString data, int link_up, int  link, int year)
  {

    System.Data.SqlClient.SqlCommand spCmd = new System.Data.SqlClient.SqlCommand();

    spCmd.CommandTimeout = UserID.Current.CommandTimeout;
    spCmd.CommandType = System.Data.CommandType.StoredProcedure;

    spCmd.CommandText = "GZW_SAVE_CONTRACT_NESTED_GRID";

    var p1 = new System.Data.SqlClient.SqlParameter("@nLink", link) { SqlDbType = System.Data.SqlDbType.Int };
    var p2 = new System.Data.SqlClient.SqlParameter("@nLink_up", link_up) { SqlDbType = System.Data.SqlDbType.Int };
    var p3 = new System.Data.SqlClient.SqlParameter("@year", year) { SqlDbType = System.Data.SqlDbType.Int };
    // The procedure writes its status code into this output parameter, and that code becomes the
    // return value.
    var p4 = new System.Data.SqlClient.SqlParameter("@nRes", System.Data.SqlDbType.BigInt)
    {
      SqlDbType = System.Data.SqlDbType.Int,
      Direction = ParameterDirection.Output
    };

    //Добавляем параметры в процедуру
    spCmd.Parameters.Add(p1);
    spCmd.Parameters.Add(p2);
    spCmd.Parameters.Add(p3);
    spCmd.Parameters.Add(p4);

    StringCollection sc = new StringCollection();
    // The statements in sc create and fill #grid1 and are passed together with the command to
    // SqlCommon.ExecuteDataSet. The procedure therefore reads the rows from this temporary table
    // rather than from parameters.
    sc.Add("CREATE TABLE #grid1 ([link] int, [num] int,[month] varchar(20), [summa] money,[comment] varchar(1024) )");

    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
    var list = ser.DeserializeObject((string)data);

    // The data is expected to be a JSON array of row objects, each having _link, _num, month and
    // summa, and optionally comment.
    foreach (var item in (Array)list)
    {
      Dictionary<string, object> dict = item as Dictionary<string, object>;
      // A _link of 0 marks a new row and is written as NULL. Single quotes in text are doubled so
      // they stay inside the SQL literals. In summa, a comma is turned into a dot and the value is
      // re-formatted invariantly, so "1234,50" is written as 1234.50. A missing comment is written
      // as an empty string.
      sc.Add(
        string.Format(
          "INSERT INTO #grid1 SELECT {0},{1},'{2}',{3},'{4}'",
          dict["_link"].ToString() == "0" ? "NULL" : Convert.ToInt32(dict["_link"]).ToString(),
          Convert.ToInt32(dict["_num"]).ToString(),
          dict["month"].ToString().Replace("'", "''"),
          decimal.Parse(dict["summa"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
          dict.ContainsKey("comment") ? dict["comment"].ToString().Replace("'", "''") : ""
          )
      );
    }

    try
    {
      // Any failure while running the batch or the procedure is wrapped by ErrorManager.ErrorAJAX
      // and rethrown to the AJAX caller, and no result string is returned.
      SqlCommon.ExecuteDataSet(spCmd, sc);
    }
    catch (Exception error)
    {
      throw ErrorManager.ErrorAJAX(error, "Ошибка SaveUserInfo()");
    }

    // The client receives the status code followed by a caret, for example "0^".
    return p4.Value.ToString() + "^";
  }
}
