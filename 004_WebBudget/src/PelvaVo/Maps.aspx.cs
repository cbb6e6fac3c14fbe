/*
 * Renders a clickable map page. On load it reads the map settings for a fixed object link code and
 * loads the dictionary rows that tie each region colour to a name and a link. It also turns the
 * map bitmap into a grid of packed RGB integers and stores all of these in WBCache under fixed
 * keys. The Ajax methods read those keys back: GetRaionName turns a cursor pixel into region info,
 * and ClickMouseButton turns a clicked pixel into a report data set and a page to open. Page_Load
 * must therefore run before any Ajax call can find its data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

namespace PelvaVo
{
	/// <summary>
	/// Summary description for Maps.
	/// </summary>
	public class Maps : System.Web.UI.Page
	{
		//Размеры карты
		public int[,] MapPixels = new int[1100, 1100];
		/// <summary>
		/// Settings object for the map, resolved from the fixed link code REPORT_SVOD_MAP in
		/// Page_Load and cached under "MapProperties".
		/// </summary>
		private  ObjectProperties MapProperties;
		/// <summary>
		/// Base address built in Page_Load from server name, port and first URL segment; it is
		/// prefixed to the map image URL and to each grid row URL.
		/// </summary>
		string primaryPath;
		//Путь к корневой папке на сервере
		string FolderServer;
		//Ссылка на документ, содержащий данные о районах
		string MapDictionaryLink;
		//Поле получения содержит поле получения цвета сформированного карты
		string FieldColor;
		//Хранимая процедура, возвращающая информация о районе
		string MapInfoProc; 
		//Код узла, к которому относятся создаваемые системой объекты для района
		string LinkObjCode;
		//Имя файла карты, отправляемое клиенту
		string MapClientPath;
		//Имя файла карты без учета адреса сервера
		string MapServerPath;
		//Заголовок формы
		string MapTitle;
		/// <summary>
		/// Name of the dictionary column whose integer value becomes each region's link, read from
		/// the CLOSE_CODE property.
		/// </summary>
		string CloseCode;

        protected System.Web.UI.WebControls.Label lbDate;
        protected System.Web.UI.WebControls.ImageButton btSet;
        protected System.Web.UI.WebControls.ImageButton btHome;
        protected System.Web.UI.WebControls.Label lbDocumentName;
        protected System.Web.UI.WebControls.Image Map;
        protected System.Web.UI.WebControls.Label KoordXY;
        protected System.Web.UI.WebControls.HyperLink HyperLink3;
        protected System.Web.UI.WebControls.HyperLink HyperLink4;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        #region Web Methods
        /// <summary>
        /// View state comes from Session key "MapsState" instead of the page, so all Maps pages in
        /// one session share it; null is returned until something has been saved.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
		{
			object viewState;
			viewState = Session["MapsState"];
			return viewState;
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			// Session.Add replaces any earlier value under this key, so only the most recently
			// saved state is kept.
			Session.Add("MapsState", viewState);
		}
        #endregion


		#region Event Methods
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Disables caching so the map data, cache entries and period label are rebuilt on
            // every request.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			//Регистрируем страничный метод SaveToSession
			AjaxPro.Utility.RegisterTypeForAjax(typeof(Maps));

			// Returning false stops the image's default click action; MapsClick and MapsMouseMove
			// are script functions on the client page.
			Map.Attributes["onclick"] = "MapsClick();return false;";
			Map.Attributes["onmousemove"] = "MapsMouseMove();return false;";

			//Формируем адрес сервера без имени страницы
			string serverWeb = Request.ServerVariables["SERVER_NAME"];
			string serverPort = Request.ServerVariables["SERVER_PORT"];
			string filter = Request.ServerVariables["URL"];
            string rightFilter = filter.TrimStart('/');
            string fillRoot = rightFilter.Split('/')[0];
			// Example: server "host", port 80 and URL "/app/Maps.aspx" give "http:\\host:80\app",
			// to which later code appends a forward-slash path.
			primaryPath = String.Format(@"http:\\{0}:{1}\{2}", serverWeb, serverPort, fillRoot);
			// Полный путь к папке, относящейся к корню выполняемого приложения 
			FolderServer = HttpContext.Current.Server.MapPath("");

			//Получаем код документа
            string LinkRepMap = "REPORT_SVOD_MAP";

			//Получаем настройки объекта
			MapProperties = ObjectProperties.GetObjectPropertyByObjectLinkCode(LinkRepMap);
			// Each value is read by key from the settings of the map object; together they choose
			// the grid query, colour column, stored procedure, image paths and link column used
			// below.
			MapDictionaryLink = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "DICTIONARY");
			FieldColor = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "FIELD_COLOR");
			MapInfoProc = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "GET_MAP_INFO");
			LinkObjCode = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "LINKED_OBJECT_CODE");
			MapClientPath = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "MAP_CLIENT");
			MapServerPath = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "MAP_SERVER");
			MapTitle = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "TITLE");
			CloseCode = SQLCommon.GetUserObjectPropertyValue(MapProperties.Code, "CLOSE_CODE");

			//Сохраняем в сессии код объекта для формирования документа
			WebBudget.WBCache.Set(LinkObjCode, "LinkObjCode");

			//Получаем список объектов для заполнения таблицы
			CreateGridWithTargetURL();

			//Заполняем массив пикселей карты цветами

			FillPixelsColor();

			//Сохраняем в сессии настройки объекта и карту

			WebBudget.WBCache.Set(MapProperties, "MapProperties");
			// These keys are what the Ajax methods read back: GetRaionName uses "Map",
			// "ColorRaion", "sizeX" and "sizeY", and ClickMouseButton uses "Map", "Links",
			// "ColorRaion" and "LinkObjCode".
			WebBudget.WBCache.Set(MapInfoProc, "MapInfoProc");
			WebBudget.WBCache.Set(FieldColor, "FieldColor");
			WebBudget.WBCache.Set(MapPixels, "Map");
			
			DateTime currentDate = DateTime.Now;
			// Russian culture makes the weekday and month names in the label Russian, e.g. a full
			// weekday, two-digit day, month name and year.
			CultureInfo culture= new CultureInfo("ru-RU");
			lbDocumentName.Text = MapTitle;
			lbDate.Text = currentDate.ToString("dddd, dd MMMM yyyy", culture);

            string begPrd, endPrd;
            // When the user's period can't be read, the label keeps only today's date.
            bool ok = GetViewPeriod(out begPrd, out endPrd);
            if (ok)
            {
                lbDate.Text += " [" + begPrd + " - " + endPrd + "]";
            }

            btSet.ImageUrl = @"images\tools.png";
            btHome.ImageUrl = @"images\lock.png";

            // Goes back one step in browser history without a postback.
            btHome.Attributes["onclick"] = "history.go(-1); return false;";

            btSet.Attributes["onclick"] = "MakeSettings();return false;";

		}


		/// <summary>
		/// Runs the dictionary's select query and fills three parallel arrays by row index: colour
		/// from the FieldColor column, name from NAME_ORG and link from the CloseCode column. They
		/// are cached as "ColorRaion", "NameRaion" and "Links". The arrays always have 100 slots;
		/// slots past the last row stay 0 or null, and the Ajax lookups scan these slots too.
		/// </summary>
		private void CreateGridWithTargetURL()
		{
			ObjectProperties ObjPrps = ObjectProperties.GetObjectPropertyByObjectLinkCode(MapDictionaryLink);
			string qry = SQLCommon.GetUserObjectPropertyValue(ObjPrps.Code, "SELECT_RECORDS_METHOD_SQL").ToString();
			DataTable dt = SQLCommon.ExecuteDataSet(qry).Tables[0];
			DataTable table = new DataTable();
			string[] raion = new string[100];
			int[] color = new int[100];
			int[] link = new int[100];
			int row = dt.Rows.Count;
			int columnNAME_ORG = dt.Columns.IndexOf("NAME_ORG");
			int columnIDORG = dt.Columns.IndexOf(FieldColor);
			int columnLINKDOC = dt.Columns.IndexOf(CloseCode);
			table.Columns.Add("URL", typeof(string));
			table.Columns.Add("NameRaion", typeof(string));
			table.Columns.Add("ColorRaion", typeof(string));
			table.Columns.Add("LINK", typeof(string));
			//Подготовка ссылок для таблицы с районами
			for (int i = 0; i < row; i++)
			{
				color[i] = Convert.ToInt32(dt.Rows[i].ItemArray.GetValue(columnIDORG));
				raion[i] = dt.Rows[i].ItemArray.GetValue(columnNAME_ORG).ToString();
				link[i] = Convert.ToInt32(dt.Rows[i].ItemArray.GetValue(columnLINKDOC));
				// Each row URL opens ProcessDocumentList.aspx for the linked object code, with the
				// row's link as nodeLink; e.g. link 42 ends in "&nodeLink=42".
				table.Rows.Add(new object[] {primaryPath + "/ProcessDocumentList.aspx?link=" + LinkObjCode + "&nodeLink=" + link[i], raion[i], color[i], link[i]});
			}

			WebBudget.WBCache.Set(link, "Links");
			WebBudget.WBCache.Set(color, "ColorRaion");
			WebBudget.WBCache.Set(raion, "NameRaion");
		}

		/// <summary>
		/// Loads the bitmap from the server folder and sizes the image control to match. Each pixel
		/// is stored in MapPixels[x, y] as R*65536 + G*256 + B; e.g. R=1, G=2, B=3 gives 65536 +
		/// 512 + 3 = 66051. Lookups compare dictionary colour values with these integers, so the
		/// colour column must use the same packing. Width and height are cached as "sizeX"/"sizeY"
		/// for GetRaionName's bounds check.
		/// </summary>
		private void FillPixelsColor()
		{
			//Получаем картинку карты
			Map.ImageUrl = primaryPath + MapClientPath;
			Bitmap map = (Bitmap)Bitmap.FromFile(FolderServer + MapServerPath);
			int sizeX = map.Size.Width;
			int sizeY = map.Size.Height;
			WebBudget.WBCache.Set((object)sizeX, "sizeX");
			WebBudget.WBCache.Set((object)sizeY, "sizeY");
			Map.Width = Unit.Pixel(sizeX);
			Map.Height = Unit.Pixel(sizeY);

			for (int i = 0; i < sizeX; i++)
			{
				for (int j = 0; j < sizeY; j++)
				{
					Color pixelColor = map.GetPixel(i, j);
					MapPixels[i, j] = (int)pixelColor.R * 256 * 256 + (int)pixelColor.G * 256 + (int)pixelColor.B;
				}
			}
		}

		/// <summary>
		/// Ajax-callable store of any value under a key chosen by the caller; returns 0 on success,
		/// or -1 after logging when the cache set throws.
		/// </summary>
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public int SaveToSession(string varName, object varVal)
		{
			try
			{
				WebBudget.WBCache.Set(varVal, varName);
			}
			catch(Exception exp)
			{
				WebBudget.Logger.Error(exp.Message);
				return -1;
			}
			return 0;
		}
		

		//Метод для получения названия района при подведении к нему курсора
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public string GetRaionName(int X, int Y)
		{
			// Uses the grid, colour list and size cached by Page_Load; an X or Y at or beyond the
			// image width or height returns null.
			int[,] Pixels = WebBudget.WBCache.Get("Map") as int[,];
			int[] Color = WebBudget.WBCache.Get("ColorRaion") as int[];
			int sizeX = (int)WebBudget.WBCache.Get("sizeX");
			int sizeY = (int)WebBudget.WBCache.Get("sizeY");

			if (X >= sizeX)
				return null;

			if (Y >= sizeY)
				return null;

			int col = Pixels[X, Y];
			int k = 0;

			// The scan stops at the first matching colour; without a match k ends at Length - 1,
			// which is 99 for the 100-slot array, so the k < 99 test below means a match was
			// found.
			for(; k< Color.Length -1;  k++)
			{
				if(Color[k] == col)
					break;
			}

			// Two fixed colour values are excluded here as well, and an unmatched or excluded
			// pixel returns null.
			if (k < 99 && col != 16645886 && col != 16777215)
			{
				//Логгируем факт перемещения мыши по карте
				DateTime dt = DateTime.Now;
				// Seconds since midnight, e.g. 10:02:05 gives 36000 + 120 + 5 = 36125, used as the
				// timestamp of the per-colour cache entry.
				int time = dt.Hour*3600 + dt.Minute*60 + dt.Second;
				if(WebBudget.WBCache.Get("TimeIn"+col.ToString()) == null)
					WebBudget.WBCache.Set(0, "TimeIn"+col.ToString());

				// Region info is cached per colour under "RaionInfo" plus the colour, and it is
				// queried again when missing or when more than 120 seconds have passed since
				// "TimeIn" plus the colour.
				if(WebBudget.WBCache.Get("RaionInfo"+col.ToString()) == null || time - (int)WebBudget.WBCache.Get("TimeIn"+col.ToString()) > 120)
				{
					DataSet ds = new DataSet();

					ObjectProperties mapProperties = ObjectProperties.GetObjectPropertyByObjectLinkCode("REPORT_SVOD_MAP");
					string MapInfoProc = SQLCommon.GetUserObjectPropertyValue(mapProperties.Code, "GET_MAP_INFO");
					// The procedure name comes from the GET_MAP_INFO property and is called with
					// the pixel colour as @varKSiColor.
					string query = "exec "+MapInfoProc + " @varKSiColor = "+ col.ToString();

					DataTable dt2 = SQLCommon.ExecuteDataTable(query);

					int rowCount = dt2.Rows.Count;
					string strOut = "";
					for(int i=0; i<rowCount; i++)
					{
						// The first column of each row is trimmed and followed by '|'; e.g. rows
						// "A" and "B" give "A|B|", and no rows give an empty string.
						strOut += dt2.Rows[i].ItemArray.GetValue(0).ToString().Trim() + "|";
					}
					WebBudget.WBCache.Set(strOut, "RaionInfo"+col.ToString());
					WebBudget.WBCache.Set(time, "TimeIn"+col.ToString());

					return strOut;
				}
				else
				{
					string strOut = WebBudget.WBCache.Get("RaionInfo"+col.ToString()) as string;
					return strOut;
				}
			}
			return null;
		}

		//Метод получения отчета по клику на карте
		[AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
		public string ClickMouseButton(int X, int Y)
		{
			// The clicked pixel's colour is searched over all Links.Length slots of the cached
			// colour list; a hit builds the report and returns the page name, a miss returns null.
			string LinkObjCode = WebBudget.WBCache.Get("LinkObjCode") as string;

			int[] Links = WebBudget.WBCache.Get("Links") as int[];
			int[] Color = WebBudget.WBCache.Get("ColorRaion") as int[];
			int[,] Pixels = WebBudget.WBCache.Get("Map") as int[, ];

			int col = Pixels[X, Y];
			int row = Links.Length;
			int k = 0;

			for(; k < row && Color[k] !=col; k++);

			if(k != row)
			{
				// Before the document list is built, the cached code is replaced by the link of
				// the REPORT_SVOD navigator entry.
				LinkObjCode = SQLCommon.ExecuteScalar("select link from s_navigator where object=(select dbo.obj_id('REPORT_SVOD'))");
				
                DocumentList documentList;
                if (WebBudget.Utils.IsStringEmpty(Links[k].ToString()))
                {
                    WebBudget.Logger.Info(string.Format("Созданием DocumentList(link={0})", LinkObjCode));
                    documentList = new DocumentList(LinkObjCode);
                    WebBudget.Logger.Info(string.Format("Создан DocumentList(link={0})", LinkObjCode));
                }
                else
                {
                    WebBudget.Logger.Info(string.Format("Созданием DocumentList(link={0}, nodetag={1}, TreeNodeLinked)", LinkObjCode, Links[k].ToString()));
                    // Opens the document list tied to the region's node link.
                    documentList = new DocumentList(LinkObjCode, Links[k].ToString(), DocumentList.CreateMode.TreeNodeLinked);
                    WebBudget.Logger.Info(string.Format("Создан DocumentList(link={0}, nodetag={1}, TreeNodeLinked)", LinkObjCode, Links[k].ToString()));
                }
				
				try
				{
                    // The report uses link_saved_form from the first filtered row; any exception
                    // is only logged, the page name is still returned, and an earlier "svodReport"
                    // entry stays in place.
                    Document report = new Document(documentList.FilteredSource.Table.Rows[0]["link_saved_form"].ToString(), LinkObjCode, Links[k].ToString(), Report.TIP.PRINT, "", "", 1);
					DataSet ds = report.report.Values;
					int j = 1;
					// The loop walks a copy because tables are removed from ds during it; removing
					// from the collection being enumerated would throw.
					DataSet ds1 = ds.Copy();
					foreach (DataTable T in ds1.Tables)
					{
						// Keeps only tables whose trimmed, lower-cased name starts with rep_table
						// and numbers them from 1 in a new razdel column; e.g. rep_table1, header,
						// rep_table2 leave two tables with razdel 1 and 2.
						if (!T.TableName.Trim().ToLower().StartsWith("rep_table"))
						{
							ds.Tables.Remove(T.TableName);
						}
						else
						{
							ds.Tables[T.TableName].Columns.Add("razdel");
							foreach (DataRow R in ds.Tables[T.TableName].Rows)
							{
								R["razdel"] = j;
							}
							j++;
						}
					}
					WebBudget.WBCache.Set(ds, "svodReport");
				}
			
				catch(Exception exp)
				{
					WebBudget.Logger.Error(exp.Message);
				}
				return "FormSelectedReports.aspx";
			}
			
			return null;
		}

		#endregion

		#region Set Web Control
		protected override void OnInit(EventArgs e)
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

		}
		#endregion

		private void UWG_InitializeRow(object sender, RowEventArgs e)
		{
			//Формируем отчет и передаем его
			string LinkObjCode = WebBudget.WBCache.Get("LinkObjCode") as string;
			UltraGridCell cell = e.Row.Cells.FromKey("NameRaion");
			// The NameRaion cell's link becomes a CellClick script call with the row's LINK value
			// and the cached linked object code.
			cell.TargetURL = "javascript: CellClick('" + e.Row.Cells.FromKey("LINK").Value.ToString() + "', '" + LinkObjCode + "')";
		}

        /// <summary>
        /// Reads the first row of the current user's dates for the current task. A missing result
        /// set or a failed date conversion returns false with empty strings instead of throwing.
        /// Dates use the current culture's short date pattern.
        /// </summary>
        public static bool GetViewPeriod(out string stBeginPrd, out string stEndPrd)
        {
            try
            {
                DataSetInfo DatesPeriod = SQLCommon.ExecuteDataSetByDataReader("select * from dbo.user_date where Sid=suser_SID()" +
                                                                               " and link_task = (select link from s_objects where code =(select code_task from user_task_info))");
                if (DatesPeriod == null) throw new Exception("Сервер не вернул данные.");
                if (DatesPeriod.Data == null) throw new Exception("Сервер не вернул данные.");
                if (DatesPeriod.Data.Tables.Count == 0) throw new Exception("Сервер не вернул данные.");
                if (DatesPeriod.Data.Tables[0].Rows.Count == 0) throw new Exception("Сервер не вернул данные.");

                DateTime beginDate = Convert.ToDateTime(DatesPeriod.Data.Tables[0].Rows[0]["BEGINDATE"]);
                DateTime endDate = Convert.ToDateTime(DatesPeriod.Data.Tables[0].Rows[0]["ENDDATE"]);

                stBeginPrd = beginDate.ToShortDateString();
                stEndPrd = endDate.ToShortDateString();
                return true;
            }
            catch (Exception exp)
            {
                stBeginPrd = "";
                stEndPrd = "";
                return false;
            }
        }

        protected void ReportSettings_Click(object sender, EventArgs e)
        {
        }

	}
}
