/*
 * Shows the current user's details, account list and document status summary on one page.
 * Page_Load opens a single connection and runs two queries, each in its own try block. If one
 * query fails, only its grid is hidden and a red message is shown, while the other grid still
 * loads. The two Initialize methods configure read-only, single-row-select grids, bind the tables
 * and then keep only the captioned columns visible. DocsInfo is an AJAX method that calls the same
 * DOCS_INFO procedure with a mode and parameter. Clicks on the documents grid are routed to the
 * client handler uwg_SelectDocsInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebGrid;
using AjaxPro;

namespace WebBudget
{
	public class FormUserInfo : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbUser;
		protected System.Web.UI.WebControls.Label lbName;
		protected System.Web.UI.WebControls.Label lbINN;
		protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwgAccounts;
		protected System.Web.UI.WebControls.Label Label2;
		protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwgDocs;
		protected System.Web.UI.WebControls.Label lbErrorAccounts;
		protected System.Web.UI.WebControls.Label lbErrorDocs;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		/// <summary>
		/// View state is kept in the session under one fixed key instead of in the page. There is
		/// one slot per session, so the last page saved overwrites it.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["UserInfoViewState"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["UserInfoViewState"] = viewState;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			// Needed so client script can call the static DocsInfo method.
			AjaxPro.Utility.RegisterTypeForAjax(typeof(FormUserInfo));

			// Управляющие параметры
			lbName.Font.Size = FontUnit.Point(8);
			lbName.Font.Name = "Verdana";
			lbINN.Font.Size = FontUnit.Point(8);
			lbINN.Font.Name = "Verdana";
			lbUser.Font.Size = FontUnit.Point(8);
			lbUser.Font.Name = "Verdana";
			lbErrorAccounts.Font.Size = FontUnit.Point(8);
			lbErrorAccounts.Font.Name = "Verdana";
			lbErrorDocs.Font.Size = FontUnit.Point(8);
			lbErrorDocs.Font.Name = "Verdana";

			// Данные
			using(SqlConnection connection = SqlCommon.NewSqlConnection())
			{
				// Счета пользователя
				try
				{
					string query = "select * from corr_user_data()";
					DataTable dataTable = SqlCommon.ExecuteDataTable(connection, query);
					// The table is reduced through Utils.DistinctDataTableForField on caccount
					// before use. Name and INN are then read from its first row, so an empty
					// result throws here and ends in the catch below.
					dataTable = Utils.DistinctDataTableForField(dataTable, "caccount");
					lbName.Text = string.Format(" {0} ", dataTable.Rows[0]["corr_n"]);
					lbINN.Text = string.Format(" {0} ", dataTable.Rows[0]["ccorr"]);
					lbUser.Text = string.Format(" {0} ", UserID.Current.Name);

					InitializeAccountsGrid(dataTable);
				}
				catch(Exception ex)
				{
					// The same fixed text is shown whatever the cause. The exception itself only
					// goes to the log, and the accounts grid is hidden.
					lbErrorAccounts.Text = string.Format("Невозможно получить информацию о пользователе. "
						+ "Пользователь не входит в группу удаленного доступа.");
					lbErrorAccounts.ForeColor = Color.Red;
					Logger.Error("Ошибка получения инфы о пользователе", ex);
					uwgAccounts.Visible = false;
				}
				
				// Информация по документам
				try
				{
					// This runs even if the accounts query failed, because each block catches its
					// own errors.
					string query = "exec [DOCS_INFO]";
					DataTable dataTable = SqlCommon.ExecuteDataTable(connection, query);
					InitializeDocsGrid(dataTable);
				}
				catch(Exception ex)
				{
					lbErrorDocs.Text = string.Format("Невозможно получить информацию по документам.");
					lbErrorDocs.ForeColor = Color.Red;
					Logger.Error("Ошибка получения инфы по документам", ex);
					uwgDocs.Visible = false;
				}
			}
		}

		private void InitializeAccountsGrid(DataTable datatable)
		{
			// Поведение таблицы
			uwgAccounts.Browser = BrowserLevel.Xml;
			uwgAccounts.DisplayLayout.SelectTypeColDefault = SelectType.NotSet;
			uwgAccounts.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
			uwgAccounts.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
			uwgAccounts.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
			uwgAccounts.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
			uwgAccounts.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
			uwgAccounts.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
			uwgAccounts.DisplayLayout.AllowSortingDefault = AllowSorting.OnClient;
			uwgAccounts.DisplayLayout.HeaderClickActionDefault = HeaderClickAction.NotSet;
			uwgAccounts.DisplayLayout.AllowColSizingDefault = AllowSizing.Fixed;
			uwgAccounts.DisplayLayout.ScrollBar = ScrollBar.Always;
			uwgAccounts.DisplayLayout.ScrollBarView = ScrollBarView.Vertical;

			// Интерфейс
			uwgAccounts.DisplayLayout.SelectedRowStyleDefault.BackColor = Color.Bisque;
			uwgAccounts.DisplayLayout.SelectedRowStyleDefault.ForeColor = Color.Black;
			// RowsRange is set one above the bound row count; for example, 4 rows give 5.
			uwgAccounts.DisplayLayout.RowsRange = datatable.Rows.Count + 1;
			uwgAccounts.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
			uwgAccounts.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";

			FontUnit defaut_size = FontUnit.Point(8);
			uwgAccounts.Font.Size = defaut_size;
			uwgAccounts.Font.Name = "Verdana";
			uwgAccounts.DisplayLayout.FrameStyle.Font.Size = defaut_size;
			uwgAccounts.DisplayLayout.FrameStyle.Font.Name = "Verdana";
			uwgAccounts.DisplayLayout.HeaderStyleDefault.Font.Size = defaut_size;
			uwgAccounts.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
			uwgAccounts.DisplayLayout.RowStyleDefault.Font.Size = defaut_size;
			uwgAccounts.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";
			
			// Columns only exist after DataBind, so captions and hiding are applied in the loop
			// that follows.
			uwgAccounts.DataSource = datatable;
			uwgAccounts.DataBind();

			// Only caccount and corr_n stay visible; any other column returned by corr_user_data
			// is hidden.
			foreach(UltraGridColumn column in uwgAccounts.Columns)
			{
				if(Utils.IsStringsEqual(column.BaseColumnName, "caccount"))
					column.Header.Caption = "Счета пользователя";
				else if(Utils.IsStringsEqual(column.BaseColumnName, "corr_n"))
					column.Header.Caption = "Краткое наименование";
				else
					column.Hidden = true;
			}
		}

		private void InitializeDocsGrid(DataTable datatable)
		{
			// Поведение таблицы
			uwgDocs.Browser = BrowserLevel.Xml;
			uwgDocs.DisplayLayout.SelectTypeColDefault = SelectType.NotSet;
			uwgDocs.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
			uwgDocs.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
			uwgDocs.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
			uwgDocs.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
			uwgAccounts.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
			uwgDocs.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
			uwgDocs.DisplayLayout.AllowSortingDefault = AllowSorting.OnClient;
			uwgDocs.DisplayLayout.HeaderClickActionDefault = HeaderClickAction.NotSet;
			uwgDocs.DisplayLayout.AllowColSizingDefault = AllowSizing.Fixed;
			uwgDocs.DisplayLayout.ScrollBar = ScrollBar.Auto;
			uwgDocs.DisplayLayout.ScrollBarView = ScrollBarView.Both;
			// The pointer cursor marks rows as clickable, since cell clicks go to
			// uwg_SelectDocsInfo.
			uwgDocs.DisplayLayout.RowStyleDefault.Cursor = Cursors.Pointer;

			// Интерфейс
			uwgDocs.DisplayLayout.SelectedRowStyleDefault.BackColor = Color.Bisque;
			uwgDocs.DisplayLayout.SelectedRowStyleDefault.ForeColor = Color.Black;
			uwgDocs.DisplayLayout.RowsRange = datatable.Rows.Count + 1;
			uwgDocs.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
			uwgDocs.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
			uwgDocs.DisplayLayout.ClientSideEvents.CellClickHandler = "uwg_SelectDocsInfo";

			FontUnit defaut_size = FontUnit.Point(8);
			uwgDocs.Font.Size = defaut_size;
			uwgDocs.Font.Name = "Verdana";
			uwgDocs.DisplayLayout.FrameStyle.Font.Size = defaut_size;
			uwgDocs.DisplayLayout.FrameStyle.Font.Name = "Verdana";
			uwgDocs.DisplayLayout.HeaderStyleDefault.Font.Size = defaut_size;
			uwgDocs.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
			uwgDocs.DisplayLayout.RowStyleDefault.Font.Size = defaut_size;
			uwgDocs.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";
			
			uwgDocs.DataSource = datatable;
			uwgDocs.DataBind();

			foreach(UltraGridColumn column in uwgDocs.Columns)
			{
				// Keys are lowercased whatever casing DOCS_INFO returns, so client script can look
				// up columns by lowercase key.
				column.Key = column.Key.ToLower();
				// Only msg and count remain visible, captioned as status and count; all other
				// columns are hidden.
				if(Utils.IsStringsEqual(column.BaseColumnName, "msg"))
					column.Header.Caption = "Статус";
				else if(Utils.IsStringsEqual(column.BaseColumnName, "count"))
					column.Header.Caption = "Количество";
				else
					column.Hidden = true;
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static string DocsInfo(string mode, string param)
		{
			try
			{
				// Null or empty inputs become "" so the Replace calls below never run on null.
				mode = Utils.IsStringEmpty(mode) ? "" : mode;
				param = Utils.IsStringEmpty(param) ? "" : param;
				// Quotes are doubled in both values before they are placed inside the T-SQL
				// literals.
				string query = string.Format("exec [DOCS_INFO] @cModeCode='{0}', @cParam1='{1}'", 
					mode.Replace("'", "''"), param.Replace("'", "''"));
				// The procedure's scalar result, as a string from SqlCommon.GetScalar, is what the
				// client receives.
				return SqlCommon.GetScalar(query);
			}
			catch(Exception e)
			{
				throw ErrorManager.ErrorAJAX(e, string.Format("Ошибка DocsInfo({0},{1})", mode, param));
			}
		}
	}
}
