/*
 * Lets the user tick grouping entries stored in object_var_tree under the parent record given by
 * the link query parameter, and saves their state and order. On first load it reads those entries
 * with their field code and order. If there are none, it finds the owning report through
 * object_var.link_self, runs M_UPDATE_SQUERY_GROUP for it and reads again. The grid is then
 * styled, bound and shown on a single page. On save, each grid row writes its checked text and its
 * position back. Query values enter SQL text only through ToSqlNumber and ToSqlText.
 */
namespace WebBudget
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Infragistics.WebUI.UltraWebGrid;

    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;

    public partial class ReportGroup : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;


        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            
            if (!(this.Page.IsPostBack))
            {
                UserID uid = UserID.Current;
                // link is either a plain integer or the literal NULL, so it can be spliced into
                // both queries below.
                string link = ToSqlNumber(Request.QueryString["link"]);

                DataSet fm = new DataSet();
                // FIELD is the largest SQUERY_FIELD_CODE value stored for the record, converted to
                // text. It is bound but hidden.
                fm = SqlHelper.ExecuteDataset(uid.ConnectionString, CommandType.Text, "select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up=" + link + " order by ovt.orders", UserID.CmdTimeout);
                
                // An empty result triggers one rebuild attempt. If the second read also returns no
                // rows, the grid is shown empty.
                if (fm.Tables[0].Rows.Count == 0)
                {
                    object rep_link = SqlHelper.ExecuteScalar(uid.ConnectionString, CommandType.Text, "select link_self from object_var where link=" + link, UserID.CmdTimeout);
                    // A null result means no row was found, and DBNull means the column was NULL.
                    // In either case the report link is unknown, so the case is only logged and fm
                    // stays empty.
                    if (rep_link == DBNull.Value || rep_link == null)
                    {
                        Logger.Error("При отображении группировки не удалось получить линк на отчет");
                    }
                    else
                    {
                        SqlHelper.ExecuteNonQuery(uid.ConnectionString, CommandType.Text, "EXECUTE M_UPDATE_SQUERY_GROUP " + rep_link, UserID.CmdTimeout);
                        fm = SqlHelper.ExecuteDataset(uid.ConnectionString, CommandType.Text, "select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up=" + link + " order by ovt.orders", UserID.CmdTimeout);
                    }
                }

                // The preset is loaded first so that the layout settings that follow override
                // whatever it sets.
                uwg1.LoadPreset(System.Web.HttpContext.Current.Server.MapPath("presets/default.xml"), true);
                //загрузили настройки, но начали редактировать только формы или какие-то свойства
                uwg1.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;
                uwg1.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
                uwg1.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
                uwg1.DisplayLayout.TableLayout = Infragistics.WebUI.UltraWebGrid.TableLayout.Auto;
                uwg1.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
                uwg1.DisplayLayout.AllowDeleteDefault = Infragistics.WebUI.UltraWebGrid.AllowDelete.No;
                uwg1.DisplayLayout.AllowAddNewDefault = Infragistics.WebUI.UltraWebGrid.AllowAddNew.No;
                uwg1.DisplayLayout.GroupByBox.Hidden = true;
                uwg1.DisplayLayout.ColWidthDefault = new Unit(100);
                uwg1.DisplayLayout.HeaderStyleDefault.BackColor = System.Drawing.Color.FromArgb(14540253);
                uwg1.DisplayLayout.HeaderStyleDefault.Font.Size = FontUnit.Point(7);
                uwg1.DisplayLayout.HeaderStyleDefault.ForeColor = System.Drawing.Color.Black;
                uwg1.DisplayLayout.HeaderStyleDefault.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
                uwg1.DisplayLayout.HeaderStyleDefault.Wrap = true;
                uwg1.DisplayLayout.RowSelectorsDefault = RowSelectors.No;
                uwg1.DisplayLayout.HeaderStyleDefault.Height = new Unit(100);
                // Page size and rows range both equal the row count, so all entries appear on one
                // page.
                uwg1.DisplayLayout.Pager.PageSize = fm.Tables[0].Rows.Count;
                uwg1.DisplayLayout.RowsRange = fm.Tables[0].Rows.Count;

                uwg1.BorderWidth = new Unit(1);
                uwg1.BorderColor = System.Drawing.Color.FromArgb(7829367);
                uwg1.BorderStyle = BorderStyle.Solid;


                uwg1.DataSource = fm;
                uwg1.DataBind();
                // Column settings come after DataBind because the columns are created from the
                // DataSet. checked becomes the only editable column and is moved to the front.
                uwg1.Columns.FromKey("checked").Type = ColumnType.CheckBox;
                uwg1.Columns.FromKey("checked").AllowUpdate = AllowUpdate.Yes;
                uwg1.Columns.FromKey("checked").Width = new Unit(10,UnitType.Percentage);
                uwg1.Columns.FromKey("checked").Move(0);
                uwg1.Columns.FromKey("name").Width = new Unit(60, UnitType.Percentage);
                
                uwg1.Columns.FromKey("FIELD").Hidden = true;
                uwg1.Columns.FromKey("orders").Hidden = true;
                uwg1.Columns.FromKey("checked").HeaderText = "Выбрать";
                uwg1.Columns.FromKey("name").HeaderText = "Наименование";
                uwg1.Columns.FromKey("name").AllowUpdate = AllowUpdate.No;
                
                
            }

        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// This method is required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        /// <summary>
        /// Writes back every row in its current grid order. ii numbers the rows 1, 2, 3…, so the
        /// third row gets orders = 3. Rows are matched by name within the link parent. If two rows
        /// share a name, each update hits both records, and the values of the later row remain.
        /// </summary>
        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            string sql1 = "";
            int ii = 1;
            UserID uid = UserID.Current;
            foreach (Infragistics.WebUI.UltraWebGrid.UltraGridRow browserow in uwg1.Rows)
            {
                    // checked is stored as the cell's display text inside quotes. name is quoted
                    // after ToSqlText doubles its apostrophes.
                    sql1 = String.Format("update object_var_tree set checked='{0}',orders={1} where name='{2}' and link_up={3}", ToSqlText(browserow.Cells.FromKey("checked").GetText()), ii ,ToSqlText(browserow.Cells.FromKey("name").GetText()), ToSqlNumber(Request.QueryString["link"]));
                    SqlHelper.ExecuteNonQuery(uid.ConnectionString, CommandType.Text, sql1, UserID.CmdTimeout);
                ii = ii + 1;
            }

        
        }

        /// <summary>
        /// Parses the trimmed value as a long with the invariant culture and prints it back, so "
        /// 42 " becomes 42. Null, empty or non-numeric input such as 4x becomes the SQL literal
        /// NULL.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            long number;
            if (value != null && long.TryParse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s. Null
        /// becomes an empty string.
        /// </summary>
        private static string ToSqlText(string value)
        {
            if (value == null) return "";
            return value.Replace("'", "''");
        }

        /// <summary>
        /// View state is read from and written to the session key ReportGroup instead of the page.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            object stateObject = Session["ReportGroup"];
            return stateObject;
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {

            Session.Add("ReportGroup", viewState);

        }


    }
}
