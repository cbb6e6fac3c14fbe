/*
 * Shows the fields of a report grouping in a grid and saves the user's choices back to the
 * database. Page_Load picks a connection string, reads the grouping rows under the "link" query
 * value and adds an empty "picture" column. If that finds no rows, it builds the user's grouping
 * and reads again. If there are still no rows, it reads the base grouping instead. The grid's
 * layout and row events hide the technical columns and draw a check icon from each row's "checked"
 * value. Client script reorders and toggles the rows and then calls the AJAX method SaveGroup,
 * which writes each row's order and checked flag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;
using System.Data.SqlClient;

namespace WebBudget
{
	/// <summary>
	/// Окно настройки колонок данных
	/// </summary>
	public class FormReportGroup : System.Web.UI.Page
	{
		#region Конфигурация

		/// <summary>
		/// Set in Page_Load and used for every query made while the page loads; SaveGroup does not
		/// read it and runs on the default connection.
		/// </summary>
		private string connectionString;

		
		/// <summary>
		/// Page state is kept in the session under a key of its own, so a postback restores
		/// whatever this page saved last in the same session.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["DataColumnSettingsViewState"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["DataColumnSettingsViewState"] = viewState;
		}

		#endregion

		#region Элементы управления

		protected System.Web.UI.WebControls.ImageButton sep1;

		protected System.Web.UI.WebControls.ImageButton btUp;

		protected System.Web.UI.WebControls.ImageButton btDown;

		protected System.Web.UI.WebControls.ImageButton sep2;

		protected System.Web.UI.WebControls.Label lbTitle;

        /// <summary>
        /// Grid of grouping fields; its columns are set in uwg_InitializeLayout and its per-row
        /// icons in uwg_InitializeRow.
        /// </summary>
        protected UltraWebGrid uwg;

		protected System.Web.UI.WebControls.Button btExecute;

		protected System.Web.UI.WebControls.Button btExit;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#endregion

		/// <summary>
		/// Загружает данные на страницу
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // время кеширования - немедленное. тем самым предлагаем делать измененные данные клиентского скрипта, остававшегося необновленным
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Registers the class with AjaxPro so that client script can call SaveGroup.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormReportGroup));

            // When corrMap is given and a Maps object is cached, the grouping belongs to another
            // map, and its connection string is looked up by index; a corrMap that is not a number
            // makes Convert.ToInt32 throw.
            string corrMapIndex = Request.QueryString["corrMap"];
            Maps map = (Maps)WBCache.Get("Map");
            //если пришел запрос с группировкой для другой карты, то определяем карту, иначе используем карту пользователя
            if (corrMapIndex != null && map != null)
            {
                connectionString = map.ConnectionString(Convert.ToInt32(corrMapIndex));
            }
            else
                connectionString = UserID.Current.ConnectionString;

            // Puts the grouping link on the page as a hidden field named groupLink so that client
            // script can read it.
            ClientScript.RegisterHiddenField("groupLink", Request.QueryString["link"]);

             string link = Request.QueryString["link"];

             DataSet dataSet = new DataSet();
           
             // Returns one row per tree node under the link, ordered by "orders": FIELD (the
             // node's SQUERY_FIELD_CODE value as text), orders, name and checked; a link that is
             // not a number becomes NULL and matches no rows.
             dataSet =SqlCommon.ExecuteDataSet(connectionString, string.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders",ToSqlNumber(link)));
            
             //если группировка не созадана для отчетов пользователя, то создадим ее и ее структуру
             if (dataSet.Tables[0].Rows.Count ==0)
             {
                 // No rows means the user's grouping does not exist yet; link_self of the same
                 // object_var record names the report to build it from.
                 object retScalarQuery = SqlCommon.GetScalar("select link_self from object_var where link=" + ToSqlNumber(link), connectionString);

                 if (retScalarQuery == DBNull.Value || retScalarQuery==null)
                     Logger.Error("При отображении группировки не удалось получить линк на отчет");
                 else
                 {
                     // The stored procedure is given the report link and builds the grouping,
                     // after which the same select is run again.
                     SqlCommon.ExecuteNonQuery(connectionString, "EXECUTE M_UPDATE_SQUERY_GROUP " + retScalarQuery);
                     dataSet = SqlCommon.ExecuteDataSet(connectionString, string.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", ToSqlNumber(link)));
                 }
             }

             //если группировка не найдена для пользователя, то найдем группировку базовую и заполним таблицу
             if (dataSet.Tables[0].Rows.Count == 0)
             {
                 // Fallback to the base grouping: link_state of the record is used as the parent
                 // link in place of the user's link.
                 object retScalarQuery = SqlCommon.GetScalar("select link_state from object_var where link=" + ToSqlNumber(link), connectionString);

                 if (retScalarQuery == DBNull.Value || retScalarQuery==null)
                     Logger.Error("При отображении группировки не удалось получить линк на базовую группировку");
                 else
                 {
                     // Same select as before, with the base grouping link put into the query as
                     // the scalar returned.
                     dataSet = SqlCommon.ExecuteDataSet(connectionString, string.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", retScalarQuery));
                 }
             }
             
             // Extra empty column that holds no data; uwg_InitializeRow fills it with a background
             // icon.
             dataSet.Tables[0].Columns.Add("picture");
             uwg.DataSource = dataSet;
             uwg.DataBind();
             uwg.DataBind();
             // An empty Unit leaves the default column width unset; uwg_InitializeLayout sets the
             // widths as percentages.
             uwg.DisplayLayout.ColWidthDefault = new Unit(""); // задаем ширину колонки по умолчанию (измерять можно по пиксели и проценты)

             uwg.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
             uwg.DisplayLayout.JavaScriptFileName = "ks_scripts/ig_WebGrid.js";
             uwg.DisplayLayout.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
             uwg.DisplayLayout.ImageUrls.ImageDirectory = "images/ig/";
             // XML browser level together with manual load-on-demand controls how the grid sends
             // its data to the client.
             uwg.Browser = BrowserLevel.Xml;
             uwg.DisplayLayout.LoadOnDemand = LoadOnDemand.Manual;

             // Editing, deleting and adding rows are all turned off in the grid; changes happen
             // only through the client handlers and the buttons below.
             uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
             uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
             uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
               
			// установить обработчик изменения активной строки и обработчик смены режима отображения колонок при двойном щелчке на строке
			uwg.DisplayLayout.ClientSideEvents.InitializeLayoutHandler = "DataColumnSettings_SetActiveRow";
			// Both handlers are names of client functions, so they must exist in the page's
			// script.
			uwg.DisplayLayout.ClientSideEvents.DblClickHandler = "DataColumnSettings_ChangeMode";

			// кнопка ОТМЕНА
			btExit.Attributes["onclick"] = "window.returnValue = ''; window.close(); return false;";

			// кнопка ОТОБРАЗИТЬ
			btExecute.Attributes["onclick"] = "DataColumnSettings_DoSave(); window.close(); return false;";

			// кнопка ВВЕРХ
			btUp.Attributes["onclick"] = "DataColumnSettings_Go(1); return false;";

			// кнопка ВНИЗ
			btDown.Attributes["onclick"] = "DataColumnSettings_Go(2); return false;";

			// разделители
			sep1.Attributes["onclick"] = "return false;";
			sep2.Attributes["onclick"] = "return false;";
		}

		#region Код, автоматически добавленный конструктором WebForm

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 	Required method for Designer support - do not modify
		/// 	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.uwg.InitializeRow += new Infragistics.WebUI.UltraWebGrid.InitializeRowEventHandler(this.uwg_InitializeRow);
            this.uwg.InitializeLayout += new Infragistics.WebUI.UltraWebGrid.InitializeLayoutEventHandler(this.uwg_InitializeLayout);
            this.uwg.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(this.uwg_InitializeDataSource);        
		}
		#endregion

        private void uwg_InitializeDataSource(object sender, UltraGridEventArgs e)
        {
        }

        private void uwg_InitializeLayout(object sender, LayoutEventArgs e)
        {
            // The icon column becomes the first column, at 10% width.
            uwg.Columns.FromKey("picture").Width = new Unit(10, UnitType.Percentage);
            uwg.Columns.FromKey("picture").Move(0);
            uwg.Columns.FromKey("name").Width  = new Unit(60,UnitType.Percentage);
            // These columns are hidden but not removed, so their values still stay with each row.
            uwg.Columns.FromKey("FIELD").Hidden = true;
            uwg.Columns.FromKey("orders").Hidden = true;
            uwg.Columns.FromKey("checked").Hidden = true;

            uwg.Columns.FromKey("picture").HeaderText = "Выбрать";
            uwg.Columns.FromKey("name").HeaderText = "Наименование";
        }

		/// <summary>
		/// Runs for each bound row: a checked value of "1" gives the check icon, and any other
		/// value, including an empty one, gives the blank icon.
		/// </summary>
		private void uwg_InitializeRow(object sender, RowEventArgs e)
		{
            UltraGridRow row = e.Row;
            string trueIcon = @"images/skin/galka.ico";
            string falseIcon = @"images/skin/empty.ico";
            if (row.Cells.FromKey("checked").Value.ToString() == "1")
                row.Cells.FromKey("picture").Style.BackgroundImage = trueIcon;
            else
                row.Cells.FromKey("picture").Style.BackgroundImage = falseIcon;

            // Shows the icon once, centred, as the cell background.
            row.Cells.FromKey("picture").Style.CustomRules = "Background-repeat:no-repeat;background-position-x:center";
            // Clears the text so that only the background icon shows in the cell.
            row.Cells.FromKey("picture").Text = "";
        }

        /// <summary>
        /// Expects values shaped like "Sum:1|Date:0|", with one trailing separator that is cut off.
        /// That example gives two items, which are written as orders 1 and 2 in list order. Each
        /// item updates the object_var_tree row whose name equals the part before ':' and sets
        /// checked to the part after it. An empty values string, or an item without ':', throws.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void SaveGroup(string values, string link)
        {
            var cutValues = values.Substring(0, values.Length - 1);

            string[] arrayValue = cutValues.Split('|');
            string insertQuery = "";

            int orderInt = 1;

            string connStr = UserID.Current.ConnectionString;

            foreach (var item in arrayValue)
            {
                string field= (item.Split(':')[0]);
                string checkValue= (item.Split(':')[1]);

                //если не найден линк на группировку пользователя то используем базовую группировку
                DataSet dataSet = SqlCommon.ExecuteDataSet(string.Format(@"select * from object_var_tree where link_up={0} order by orders"
              , ToSqlNumber(link)));
                // When the user's link has no tree rows, the update is aimed at the base grouping
                // found through link_state.
                if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count==0)
                {

                    object retScalarQuery = SqlCommon.GetScalar("select link_state from object_var where link=" + ToSqlNumber(link));

                    if (retScalarQuery == DBNull.Value || retScalarQuery==null)
                        Logger.Error("При отображении группировки не удалось получить линк на отчет");
                    else
                    {
                        insertQuery = string.Format(@"update object_var_tree set checked={0},orders={1} where name='{2}' and link_up={3}", ToSqlNumber(checkValue), orderInt, field.Replace("'", "''"),
                            retScalarQuery);
                    }
                }
                else
                {
                    insertQuery = string.Format(@"update object_var_tree set checked={0},orders={1} where name='{2}' and link_up={3}", ToSqlNumber(checkValue), orderInt, field.Replace("'", "''"),
                        ToSqlNumber(link));
                }
              

                SqlCommon.ExecuteNonQuery(insertQuery);
                // The order counter goes up for every item, so orders always follow the position
                // in the posted list.
                orderInt++;
            } 
            
        }

        /// <summary>
        /// Приводит значение к числу для подстановки в запрос
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            // Turns text into a number literal, or into NULL when it is not a whole number: "42"
            // gives 42, and "4x" or null gives NULL.
            long number;
            return long.TryParse(value, out number) ? number.ToString() : "NULL";
        }
	}
}
