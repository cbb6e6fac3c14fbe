/*
 * Shows a table of results from the database in a read-only grid popup, saves the same table as an
 * Excel file, and hands the file's URL to the page in a hidden field. Page_Load picks one of three
 * data sources from the query string: a data set and a column-name string already stored in
 * WBCache (mks=1), the RN_GET_MAP_INFO procedure (map=1), or a stored procedure run over a list of
 * link ids taken from WBCache. Every path then runs the same steps in order: PrepareProtocolData
 * renames the columns, the grid is bound, and SetupExcelExport writes the file. The ProtocolsData
 * and columnNameToBig fields carry state from Page_Load into the grid's layout and row events.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using System.IO;

using Infragistics.Excel;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using WebBudget;

namespace PelvaVo
{
	/// <summary>
	/// Summary description for Message.
	/// </summary>
	public class Message : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		
		/// <summary>
		/// Result set shared by Page_Load, PrepareProtocolData and the grid events. Only table 0 is
		/// shown and exported.
		/// </summary>
		private DataSet ProtocolsData;
		private ToolbarButton tbButton;
		private string stButton;
		/// <summary>
		/// Key suffix for the comma-separated link list in WBCache, read as "Links_" plus this
		/// value.
		/// </summary>
		private string stRandom;
		private string tipDoc;
		private string linksIN;
		private string callerRN;
		protected System.Web.UI.WebControls.ImageButton btToExcel;
		protected System.Web.UI.WebControls.ImageButton btClose;
		protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		private string docCode = ""; // раздел документа 
		/// <summary>
		/// New display name of the column that the server sent as res or cdoc. PrepareProtocolData
		/// sets it, and uwg_InitializeLayout widens the grid column with this name.
		/// </summary>
		private string columnNameToBig = "";

		new protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; } }
		new protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)this.Context.ApplicationInstance; } }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// trap events so that the browser does not allow pages to be cached
			Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

			if (Utils.IsStringsEqual(Request.QueryString["mks"], "1"))
			{
				InitWebForm();

				btClose.Attributes["onclick"] = "window.close(); return false;";
				btToExcel.Attributes["onclick"] = "OpenExcelFormat(); return false;";

				this.RegisterHiddenField("isMKS", "1");
				// Both cache entries are used without a null check, so they must be stored before
				// this page opens in mks mode.
				ProtocolsData = WBCache.Get("mksData") as DataSet;
				string stColNames = WBCache.Get("mksColNames") as string;

				PrepareProtocolData(stColNames);

				uwg.DataSource = ProtocolsData.Tables[0];
				uwg.DataBind();

				SetupExcelExport();
			}
			else if (Utils.IsStringsEqual(Request.QueryString["map"], "1"))
			{
				InitWebForm();

				btClose.Attributes["onclick"] = "window.close(); return false;";
				btToExcel.Attributes["onclick"] = "OpenExcelFormat(); return false;";

				string mode = Request.QueryString["mode"];
				// A non-empty mode is wrapped in single quotes with inner quotes doubled, so
				// O'Neil becomes 'O''Neil'. An empty or missing mode puts nothing after the
				// procedure name.
				string sql = string.Format("exec RN_GET_MAP_INFO {0}",
					string.IsNullOrEmpty(mode) ? mode : "'" + mode.Replace("'", "''") + "'");
				ProtocolsData = SQLCommon.ExecuteDataSet(sql);

				// The second result table holds the &-separated column names in its first cell.
				PrepareProtocolData(ProtocolsData.Tables[1].Rows[0][0].ToString());

				uwg.DataSource = ProtocolsData.Tables[0];
				uwg.DataBind();

				SetupExcelExport();
			}
			else
			{
				DefineRequestParameters();

				InitToolBar();

				InitWebForm();

				// With no toolbar button, InitToolBar has already hidden the Excel button, so the
				// page shows an empty grid and stops here.
				if (tbButton == null) // не удалось определить процедуру для пакетного формирования документов
					return;

				UserID User = UserID.Current;

				string storedProcName = tbButton.sqlProc;

				string stLinkList = WBCache.Get("Links_" + stRandom) as string;
				// The cached list is split without a null check, so a missing "Links_" entry for
				// this random value fails here.
				string[] links = stLinkList.Split(',');

				// create table
				string tableName = "#ftf_docslinks";
				// A single batch creates the temp table and inserts each id that parses as an int.
				// For "12,abc,7" the batch gets inserts for 12 and 7 only.
				string sqlDeclareTable = string.Format("create table {0} (link int)", tableName);
				foreach (string id in links)
				{
					int link;
					if (int.TryParse(id, out link))
						sqlDeclareTable += string.Format(" insert {0} (link) select {1}", tableName, link);
				}

				// Both commands use this one connection because a #-prefixed temp table exists
				// only in the session that created it. The procedure finds the links through the
				// table name passed to it.
				using (SqlConnection connection = SQLCommon.NewSqlConnection())
				{
					SqlCommand command;
					command = new SqlCommand(sqlDeclareTable, connection);
					command.CommandTimeout = WebBudget.UserID.CmdTimeout;
					try
					{
						command.ExecuteNonQuery();
					}
					catch (SqlException e1)
					{
						// Each SQL error is added to HelpLink together with the failing batch
						// text, and the same exception is then rethrown.
						string strErrors = "";
						foreach (SqlError err in e1.Errors)
						{
							strErrors += string.Format("Message: {0} LineNumber: {1}  Source: {2} Procedure: {3} <br>",
								err.Message, err.LineNumber, err.Source, err.Procedure);
						}
						e1.HelpLink += string.Format("<br>Ошибка создания таблицы с линками. {0}.<br>{1}",
							command.CommandText, strErrors);
						throw e1;
					}
					catch (Exception e2)
					{
						e2.HelpLink += string.Format("<br>Ошибка создания таблицы с линками. {0}",
							e2.Message);
						throw e2;
					}

					command = new SqlCommand(storedProcName, connection);
					command.CommandType = CommandType.StoredProcedure;
					command.CommandTimeout = WebBudget.UserID.CmdTimeout;
					command.Parameters.Add(new SqlParameter("@varKStableName", SqlDbType.VarChar, 100));
					command.Parameters["@varKStableName"].Direction = ParameterDirection.Input;
					command.Parameters["@varKStableName"].Value = tableName;

					command.Parameters.Add(new SqlParameter("@varDocCode", SqlDbType.VarChar, 100));
					command.Parameters["@varDocCode"].Direction = ParameterDirection.Input;
					command.Parameters["@varDocCode"].Value = docCode;

					// Output parameter that receives the &-separated column names passed on to
					// PrepareProtocolData.
					command.Parameters.Add("@cText", SqlDbType.VarChar, 2500);
					command.Parameters["@cText"].Direction = ParameterDirection.Output;

					// @cTables is sent only when tipdoc is edittree and linksIN is non-empty, with
					// trailing commas removed.
					if (tipDoc == "edittree" && linksIN != null && linksIN != "")
					{
						command.Parameters.Add(new SqlParameter("@cTables", SqlDbType.VarChar, 1000));
						command.Parameters["@cTables"].Direction = ParameterDirection.Input;
						command.Parameters["@cTables"].Value = linksIN.TrimEnd(',');
					}

					SqlDataAdapter da = new SqlDataAdapter(command);

					try
					{
						ProtocolsData = new DataSet();
						da.Fill(ProtocolsData);

						// A procedure that returns no result set leaves nothing to bind or export,
						// so this case is raised as an error.
						if (ProtocolsData.Tables.Count == 0)
							throw new Exception("Сервер не вернул данные");

						string stColNames = command.Parameters["@cText"].Value.ToString();

						PrepareProtocolData(stColNames);

						uwg.DataSource = ProtocolsData.Tables[0];
						uwg.DataBind();

						SetupExcelExport();
					}
					catch (SqlException e1)
					{
						string strErrors = "";
						foreach (SqlError err in e1.Errors)
						{
							strErrors += string.Format("Message: {0} LineNumber: {1}  Source: {2} Procedure: {3} <br>",
								err.Message, err.LineNumber, err.Source, err.Procedure);
						}
						e1.HelpLink += string.Format("<br>Ошибка выполнения пакетной операции. {0} - ({1}).",
							command.CommandText, strErrors);
						throw e1;
					}
					catch (Exception e2)
					{
						e2.HelpLink += string.Format("<br>Ошибка выполнения пакетной операции. {0}. {1}",
							command.CommandText, e2.Message);
						throw e2;
					}
				}
			}
		}

		/// <summary>
		/// Renames the columns of table 0 by position from an &amp;-separated list, so
		/// "Code&amp;Result" renames columns 0 and 1. It then removes upper-case &lt;B&gt; tags
		/// from the text cells.
		/// </summary>
		void PrepareProtocolData(string stColNames)
		{
			string[] arrColNames = stColNames.Split("&".ToCharArray());
			for (int ii = 0; ii < arrColNames.Length; ii++)
			{
				// The check uses the server's original column name. If both res and cdoc are
				// present, the later one decides which column gets widened.
				if (ProtocolsData.Tables[0].Columns[ii].ColumnName.ToLower() == "res" ||
					ProtocolsData.Tables[0].Columns[ii].ColumnName.ToLower() == "cdoc" )
				{
					columnNameToBig = arrColNames[ii];
				}
				ProtocolsData.Tables[0].Columns[ii].ColumnName = arrColNames[ii];
			}

			// выкидываем тэг <B>
			foreach (DataColumn c in ProtocolsData.Tables[0].Columns)
			{
				if (c.DataType == typeof(string))
				{
					foreach (DataRow r in ProtocolsData.Tables[0].Rows)
					{
						// DBNull passes this check and becomes an empty string through ToString.
						// Only upper-case <B> is removed here; uwg_InitializeRow handles the
						// lower-case form.
						if (r[c] != null)
							r[c] = r[c].ToString().Replace("<B>", "");
					}
				}
			}
		}

		void DefineRequestParameters()
		{
			stButton = Request["bt"];
			stRandom = Request["random"];
			tipDoc = Request["tipdoc"];
			linksIN = Request["linksIN"];
			callerRN = Request["callerrn"];
		}

		void InitToolBar()
		{
			btClose.Attributes["onclick"] = "window.close(); return false;";
			btToExcel.Attributes["onclick"] = "OpenExcelFormat(); return false;";

			// Without a resolved toolbar button no file is exported, so the Excel button is
			// hidden.
			if (tbButton == null)
			{
				btToExcel.Visible = false;
			}
		}
		
		/// <summary>
		/// Sets up the grid with XML load-on-demand, single-row selection and no editing. It also
		/// sets free column sizing and 8-point Verdana for the grid, frame, headers and rows.
		/// </summary>
		void InitWebForm()
		{
			uwg.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;
			uwg.DisplayLayout.LoadOnDemand = Infragistics.WebUI.UltraWebGrid.LoadOnDemand.Xml;
			uwg.DisplayLayout.SelectTypeColDefault = Infragistics.WebUI.UltraWebGrid.SelectType.NotSet;
			uwg.DisplayLayout.SelectTypeRowDefault = Infragistics.WebUI.UltraWebGrid.SelectType.Single;
			uwg.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
			uwg.DisplayLayout.CellClickActionDefault = Infragistics.WebUI.UltraWebGrid.CellClickAction.RowSelect;
			uwg.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
			uwg.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
			uwg.DisplayLayout.HeaderClickActionDefault = Infragistics.WebUI.UltraWebGrid.HeaderClickAction.NotSet;
			uwg.DisplayLayout.TableLayout = Infragistics.WebUI.UltraWebGrid.TableLayout.Auto;

			uwg.DisplayLayout.RowSelectorStyleDefault.HorizontalAlign = HorizontalAlign.Center;
			uwg.DisplayLayout.RowSelectorStyleDefault.Padding.Left = Unit.Pixel(0);

			uwg.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
			uwg.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";

			FontUnit fntSize = FontUnit.Point(8);
			uwg.Font.Size = fntSize;
			uwg.Font.Name = "Verdana";

			uwg.DisplayLayout.FrameStyle.Font.Size = fntSize;
			uwg.DisplayLayout.FrameStyle.Font.Name = "Verdana";

			uwg.DisplayLayout.HeaderStyleDefault.Font.Size = fntSize;
			uwg.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";

			uwg.DisplayLayout.RowStyleDefault.Font.Size = fntSize;
			uwg.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";
		}

		void SetupExcelExport()
		{
			UserID curUser = UserID.Current;
			DateTime curDateTime = DateTime.Now;
			// Hour, minute and second are not zero-padded, so a user named ivanov at 9:05:07 gets
			// ivanov_957.xls.
			string strFileName = string.Format("{0}_{1}{2}{3}.xls", curUser.Name, curDateTime.Hour, curDateTime.Minute, curDateTime.Second);
			string sPath = UserID.TempFolder + @"Protocols";
			
			UltraWebGridExcelExporter exporter = new UltraWebGridExcelExporter("exex");

			Workbook workbook = new Workbook(Infragistics.Excel.WorkbookPaletteMode.StandardPalette);
			workbook.Worksheets.Add("Лист1");

			// The grid is written starting at row 3, column 0, which leaves the rows above it free
			// for the title.
			workbook = exporter.Export(uwg, workbook.Worksheets[0], 3, 0);

			Worksheet sheet1 = workbook.Worksheets[0];

			int ii = 1;

			// Cells in column 1 of rows 1 and 2 are set bold and left-aligned, and row 1 then
			// receives the title with today's date.
			for (int jj = 1; jj <= 2; jj++)
			{
				sheet1.Rows[jj].Cells[ii].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
				sheet1.Rows[jj].Cells[ii].CellFormat.Alignment = HorizontalCellAlignment.Left;
				sheet1.Rows[jj].Cells[ii].CellFormat.FillPattern = FillPatternStyle.None;
				sheet1.Rows[jj].Cells[ii].CellFormat.FillPatternBackgroundColor = Color.Red;
				sheet1.Rows[jj].Cells[ii].CellFormat.FillPatternForegroundColor = Color.Green;
			}
			
			WorksheetCell cellDate = sheet1.Rows[1].Cells[ii];
			cellDate.Value = "Протокол контроля на: " + DateTime.Now.ToShortDateString();

			// The Protocols subfolder of the temp folder is created on first use so that the file
			// write does not fail.
			DirectoryInfo dInfo = new DirectoryInfo(sPath);
			if (!dInfo.Exists)
			{
				dInfo.Create();
			}

			BIFF8Writer.WriteWorkbookToFile(workbook, String.Format("{0}\\{1}", sPath, strFileName));
			string urlSource = string.Format("{0}/Temp/{2}/Protocols/{1}",
				curUser.RealServerAddress, strFileName, "2.2.0.0");

			// The client-side OpenExcelFormat handler set on btToExcel runs in the same page that
			// receives this urlProtocol field.
			Utils.CreateHiddenField("urlProtocol", urlSource, Page.Controls);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
			this.uwg.InitializeRow += new Infragistics.WebUI.UltraWebGrid.InitializeRowEventHandler(this.uwg_InitializeRow);
			this.uwg.InitializeLayout += new Infragistics.WebUI.UltraWebGrid.InitializeLayoutEventHandler(this.uwg_InitializeLayout);
			this.uwg.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(this.uwg_InitializeDataSource);
		}
		#endregion

		/// <summary>
		/// With XML load-on-demand the grid asks for its source again, and this handler hands it
		/// the same table 0.
		/// </summary>
		private void uwg_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
		{
			uwg.DataSource = ProtocolsData.Tables[0];
		}

		private void uwg_InitializeLayout(object sender, Infragistics.WebUI.UltraWebGrid.LayoutEventArgs e)
		{
			e.Layout.Pager.AllowPaging = true;
			// Page size is set to the row count, so all rows fit on a single page.
			e.Layout.Pager.PageSize = ProtocolsData.Tables[0].Rows.Count;
			e.Layout.RowsRange = ProtocolsData.Tables[0].Rows.Count;

			foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn c in uwg.Columns)
			{
				if (c.BaseColumnName == columnNameToBig)
				{
					c.Width = Unit.Pixel(700);
					break;
				}
			}
		}

		/// <summary>
		/// Turns the HTML markup inside each cell into grid styling. Text that contains &lt;b&gt;
		/// becomes bold, and text that contains a red font tag becomes red, with the opening tags
		/// removed from the text.
		/// </summary>
		private void uwg_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
		{
			Infragistics.WebUI.UltraWebGrid.UltraGridRow r = e.Row;

			foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn c in uwg.Columns)
			{
				Infragistics.WebUI.UltraWebGrid.UltraGridCell cell = r.Cells.FromKey(c.BaseColumnName);

				if (cell != null && cell.Text != null)
				{
					// A lower-case copy makes both tag searches case-insensitive, while the
					// replacements below act on the original text.
					string str = cell.Text.ToLower();

					if (str.IndexOf("<b>") != -1)
					{
						cell.Style.Font.Bold = true;
						cell.Text = cell.Text.Replace("<b>", "").Replace("<B>", "");
					}

					if (str.IndexOf("<font color=\"#ff0000\"") != -1)
					{
						cell.Style.ForeColor = Color.Red;
						// Only the opening tag with lower-case ff0000 is removed from the text.
						cell.Text = cell.Text.Replace("<font color=\"#ff0000\">", "");
					}
				}
			}
		}
	}
}
