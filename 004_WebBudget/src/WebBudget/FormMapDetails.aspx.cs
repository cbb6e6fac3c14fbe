/*
 * Shows one map item's report values for a period in three tabbed grids. Page_Load reads the
 * correspondent, the period bounds, a display name and a mode from the query string. It resolves
 * which correspondent number to pass to the VJ_REPORT_SVOD_VALUE procedure, runs it, and splits
 * the returned rows by their razdel value into three tables. All three tables share one 56-column
 * layout. Each table is bound to its own UltraWebGrid inside the matching tab of uwta, and
 * uwg_InitializeRow reformats the value cells of every row as the grid binds it.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebTab;


namespace WebBudget
{
	public partial class FormMapDetails : System.Web.UI.Page
	{
		/// <summary>
		/// Label that receives the HTML-encoded heading built from the name and the reordered
		/// period bounds.
		/// </summary>
		protected Label lbText;
		/// <summary>
		/// Tab control whose tabs 0, 1 and 2 each receive one generated grid, so it must already
		/// hold at least three tabs when the page loads.
		/// </summary>
		protected UltraWebTab uwta;
	
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Disables caching, so every request rebuilds the grids from a fresh database call.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            #region Данные из запроса

                // corr is later passed to Convert.ToInt32 and also spliced into SQL text, so a
                // missing or non-numeric value fails further down in Page_Load rather than here.
                string corr = HttpContext.Current.Request.QueryString["corr"];
                string sEnd = HttpContext.Current.Request.QueryString["end"];
                string sStart = HttpContext.Current.Request.QueryString["start"];
                string sMapStr = Encoding.UTF8.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1251), Encoding.UTF8.GetBytes(HttpContext.Current.Request.QueryString["name"])));
                string mode = HttpContext.Current.Request.QueryString["mode"];

            #endregion


            // Reorders characters 6–7, then 4–5, then 0–3, so an eight-character "YYYYMMDD" value
            // becomes "DDMMYYYY" for display; a value shorter than eight characters throws
            // ArgumentOutOfRangeException.
            string dbgDateBegin = sStart.Substring(6, 2) + sStart.Substring(4, 2) + sStart.Substring(0, 4);
            string dbgDateEnd = sEnd.Substring(6, 2) + sEnd.Substring(4, 2) + sEnd.Substring(0, 4);

            lbText.Text = HttpUtility.HtmlEncode(string.Format ("{0} [{1}-{2}]", sMapStr, dbgDateBegin, dbgDateEnd));

            // The three sections are later filled positionally from ItemArray, so their column
            // count and order must match what the procedure returns.
            DataTable dtSection1 = new DataTable();
			DataTable dtSection2 = new DataTable();
			DataTable dtSection3 = new DataTable();

			// Creates C0–C55. Only C1–C3 and C8–C55 get captions; C8–C55 form three blocks of 16
			// value columns, one block per section.
			for (int i = 0; i < 56; i++)
			{
				dtSection1.Columns.Add("C" + i);
			}

			dtSection1.Columns["C1"].Caption = "Наименование показателя";
			dtSection1.Columns["C2"].Caption = "Код строки";
			dtSection1.Columns["C3"].Caption = "Код дохода по КД";

			dtSection1.Columns["C8"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C9"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
			dtSection1.Columns["C10"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C11"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C12"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C13"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C14"].Caption = "Местные бюджеты";
			dtSection1.Columns["C15"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C16"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C17"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
			dtSection1.Columns["C18"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C19"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C20"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C21"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C22"].Caption = "Местные бюджеты";
			dtSection1.Columns["C23"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C24"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C25"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
			dtSection1.Columns["C26"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C27"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C28"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C29"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C30"].Caption = "Местные бюджеты";
			dtSection1.Columns["C31"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C32"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C33"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
			dtSection1.Columns["C34"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C35"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C36"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C37"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C38"].Caption = "Местные бюджеты";
			dtSection1.Columns["C39"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C40"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C41"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
			dtSection1.Columns["C42"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C43"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C44"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C45"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C46"].Caption = "Местные бюджеты";
			dtSection1.Columns["C47"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C48"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
			dtSection1.Columns["C49"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
			dtSection1.Columns["C50"].Caption = "Бюджет субъекта Российской Федерации";
			dtSection1.Columns["C51"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
			dtSection1.Columns["C52"].Caption = "Бюджеты муниципальных районов";
			dtSection1.Columns["C53"].Caption = "Бюджеты городских и сельских поселений";
			dtSection1.Columns["C54"].Caption = "Местные бюджеты";
			dtSection1.Columns["C55"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";

			// Clone copies the columns and captions but no rows, so all three tables share the
			// same 56-column schema.
			dtSection2 = dtSection1.Clone();
			dtSection3 = dtSection1.Clone();

			Maps map = (WBCache.Get("Map") as Maps);
			string strConn = map.ConnectionString(Convert.ToInt32(corr));

            // Looks up the DICTIONARY_COLOR_IMNS value stored for corr; it is the key used by the
            // next query.
            string colorimns = SqlCommon.GetScalar(string.Format( "select value from s_corr_app where link_up={0} AND OBJECT = dbo.obj_id('DICTIONARY_COLOR_IMNS')", corr));
            string corrColor = corr;
            // Finds the REFERENCE_BASE database registered for that colour value. The query then
            // reads the LINK_UP for the same colour from that database's S_CORR_APP, or from the
            // local S_CORR_APP when no base is set, and returns it as the correspondent to report
            // on.
            string corrbase = SqlCommon.GetScalar(string.Format(@"declare @cBase varchar(254), @nCorr int
                                                               select @cBase = (select value
								                                                from s_corr_app
								                                                where link_up = sca.link_up
                                                                                and object = dbo.obj_id('REFERENCE_BASE')
                                                                                and orders=sca.orders) FROM s_corr_app sca where sca.value = '{0}' and sca.object = dbo.obj_id('DICTIONARY_COLOR_IMNS')
                                                        declare @cCmd nvarchar(4000)
                                                        if isnull(@cBase, '') <> ''
                                                         select @cCmd = N'SELECT @nCorr = LINK_UP FROM ' + @cBase + '.dbo.S_CORR_APP WHERE VALUE = ''' + '{0}' + '''  AND OBJECT = dbo.obj_id(''DICTIONARY_COLOR_IMNS'') ' 
                                                        else
                                                         select @cCmd = N'SELECT @nCorr = LINK_UP FROM S_CORR_APP WHERE VALUE = ''' + '{0}' + '''  AND OBJECT = dbo.obj_id(''DICTIONARY_COLOR_IMNS'') ' 
                                                        exec sp_executesql @cCmd, N'@nCorr int OUTPUT', @nCorr OUTPUT
                                                        select @nCorr", colorimns), strConn);
            // Swaps in the number found through the referenced base only when the lookup returned
            // text; otherwise the original corr from the query string is used.
            if (corrbase != null && corrbase != "")
            {
                corrColor = corrbase;
            }

			string cmdText;
            if (mode != null && mode.Trim() == "1")
            {
                // Apostrophes in the dates are doubled so they stay inside their quoted SQL
                // literals. The @group list includes razdel and orders, which the code below needs
                // in order to split and sort the result.
                cmdText = string.Format("exec VJ_REPORT_SVOD_VALUE @linkRep=0, @corr_In={0}, @dDateBegin='{1}', @dDateEnd='{2}', @codeDoc='DOCUMENTS_72N317', @codeDocStr='DOCUMENTS_72N317', @sumNumStr='16|16|16', @fields='r.name, r.code, r.cbkexp, r.razdel, r.bar, r.gr, r.orders', @from='', @where='', @order='', @group='name, code, cbkexp, razdel, bar, gr, orders'", corrColor, sStart.Replace("'", "''"), sEnd.Replace("'", "''"));
            }
            else
            {
                cmdText = string.Format("exec VJ_REPORT_SVOD_VALUE @linkRep=0, @corr_In={0}, @dDateBegin='{1}', @dDateEnd='{2}', @codeDoc='DOCUMENTS_72N317', @codeDocStr='DOCUMENTS_72N317', @sumNumStr='16|16|16', @fields='r.name, r.code, r.cbkexp, r.razdel, r.bar, r.gr, r.orders', @from='', @where='', @order='', @group='name, code, cbkexp, razdel, bar, gr, orders'", corrColor, sStart.Replace("'", "''"), sEnd.Replace("'", "''"));
            }
			
			// The connection string comes from the map entry for corr, while the colour lookups
			// above run through SqlCommon.GetScalar; the corrbase lookup is the only one given
			// strConn explicitly.
			DataSet ds = SqlCommon.ExecuteDataSet(strConn, cmdText);

			if (ds != null && ds.Tables != null && ds.Tables[0] != null)
			{
				// Each section gets only the rows whose razdel equals its number, ordered by the
				// orders column. Rows with any other razdel value are not shown anywhere.
				DataRow[] drSection1 = ds.Tables[0].Select("razdel=1", "orders");
				DataRow[] drSection2 = ds.Tables[0].Select("razdel=2", "orders");
				DataRow[] drSection3 = ds.Tables[0].Select("razdel=3", "orders");
				// Rows.Add(ItemArray) maps values by position onto C0, C1 and so on; a result row
				// with more than 56 values makes Rows.Add throw.
				foreach (DataRow row in drSection1)
					dtSection1.Rows.Add(row.ItemArray);

				foreach (DataRow row in drSection2)
					dtSection2.Rows.Add(row.ItemArray);

				foreach (DataRow row in drSection3)
					dtSection3.Rows.Add(row.ItemArray);


				// These paths are resolved relative to the application and must point to the
				// Infragistics tab images and scripts.
				uwta.ImageDirectory = "images/ig/";
				uwta.JavaScriptFileName = "tortenix/ig_webtab.js";
				uwta.JavaScriptFileNameCommon = "tortenix/ig_shared.js";

				DataTable[] dtArray = new DataTable[] { dtSection1, dtSection2, dtSection3 };

				// Index i ties together the table, the grid id ("uwg0" to "uwg2"), the tab it goes
				// into and the block of value columns it shows.
				for (int i = 0; i < dtArray.Length; i++)
				{
					UltraWebGrid uwg = new UltraWebGrid("uwg" + i);
					// The preset is loaded first, so every setting made below overrides what
					// default.xml specifies.
					uwg.LoadPreset(HttpContext.Current.Server.MapPath(@"presets/default.xml"), true);

					uwg.Browser = BrowserLevel.Xml;
					uwg.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
					uwg.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
					uwg.DisplayLayout.TableLayout = TableLayout.Fixed;
					uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
					uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
					uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
					uwg.DisplayLayout.GroupByBox.Hidden = true;
					uwg.DisplayLayout.ColWidthDefault = Unit.Pixel(100);
					uwg.DisplayLayout.HeaderStyleDefault.BackColor = Color.FromArgb(14540253);
					uwg.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Point(7);
					uwg.DisplayLayout.HeaderStyleDefault.ForeColor = Color.Black;
					uwg.DisplayLayout.HeaderStyleDefault.BorderStyle = BorderStyle.Solid;
					uwg.DisplayLayout.HeaderStyleDefault.Wrap = true;
					uwg.DisplayLayout.HeaderStyleDefault.Height = 100;

					uwg.DisplayLayout.RowSelectorsDefault = RowSelectors.No;
					uwg.DisplayLayout.LoadOnDemand = LoadOnDemand.Xml;
					// Setting the page size and the rows range to the table's row count shows the
					// whole section on one page.
					uwg.DisplayLayout.Pager.PageSize = dtArray[i].Rows.Count;
					uwg.DisplayLayout.RowsRange = dtArray[i].Rows.Count;
					uwg.BorderWidth = 1;
					uwg.BorderColor = Color.FromArgb(7829367);
					uwg.BorderStyle = BorderStyle.Solid;

					// Both handlers are attached before DataBind, so InitializeRow runs for every
					// row during binding.
					uwg.InitializeRow += new InitializeRowEventHandler(uwg_InitializeRow);
					uwg.InitializeDataSource += new InitializeDataSourceEventHandler(uwg_InitializeDataSource);

					uwg.DataSource = dtArray[i];
					uwg.DataBind();

					// Hides all 56 columns so that the next loops can re-show only the ones this
					// section needs.
					for (int z = 0; z < 56; z++)
					{ 
						uwg.Columns[z].Hidden = true;
					}

					// Shows columns 8+16*i through 8+16*i+15. For example, i = 0 shows 8–23, i = 1
					// shows 24–39 and i = 2 shows 40–55.
					for (int z = 0; z < 16; z++)
					{
						uwg.Columns[8 + 16 * i + z].Hidden = false;
						uwg.Columns[8 + 16 * i + z].Width = Unit.Pixel(100);
						uwg.Columns[8 + 16 * i + z].CellStyle.HorizontalAlign = HorizontalAlign.Right;
					}

					// Columns C1–C3 hold the row caption and the two codes and are shown in every
					// section; C0 and C4–C7 stay hidden.
					uwg.Columns[1].Hidden = false;
					uwg.Columns[1].Width = Unit.Pixel(200);
					uwg.Columns[2].Hidden = false;
					uwg.Columns[2].Width = Unit.Pixel(50);
					uwg.Columns[2].CellStyle.HorizontalAlign = HorizontalAlign.Center;
					uwg.Columns[3].Hidden = false;
					uwg.Columns[3].Width = Unit.Pixel(150);

					// GetTab(i) expects a tab at index i; the grid becomes that tab's content.
					uwta.Tabs.GetTab(i).ContentPane.Controls.Add(uwg);
				}
			}
        }

        private void uwg_InitializeDataSource(object sender, UltraGridEventArgs e)
        {
        }
        /// <summary>
        /// Called once per bound row. It rewrites the text of every value column 8–55, including
        /// the columns that this grid hides.
        /// </summary>
        private void uwg_InitializeRow(object sender, RowEventArgs e)
        {
            UltraWebGrid uwg = (UltraWebGrid)sender;
            UltraGridRow row = e.Row;

            for (int c = 8; c < 56; c++)
            {
                // The cell is read through ToString, so a cell whose Value is null would throw
                // here.
                string strtext = row.Cells[c].Value.ToString().Trim();
                // Drops the last two characters of any value longer than two characters. For
                // example, "12345" becomes "123" and "000" becomes "0", while "12" stays
                // unchanged.
                if (strtext.Length > 2)
                {
                    strtext = strtext.Substring(0, strtext.Length - 2);
                    row.Cells[c].Value = strtext;
                }

                // After trimming, a bare "0" is replaced with "0,00". This covers an original "0"
                // and values that trim down to "0", such as "000".
                if (strtext == "0" || strtext == null)
                { 
                    strtext = "0,00";
                    row.Cells[c].Value = strtext;
                }
            }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit, ahead of the page's own Init handling.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

    }
}
