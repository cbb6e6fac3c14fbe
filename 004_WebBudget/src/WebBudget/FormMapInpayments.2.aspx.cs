/*
 * Shows every row of the otrasl table as a checkbox grid and passes the checked ids back to
 * FormMapInpayments.aspx. On first load the grid is bound from the table, and checked is preset to
 * 1 for the ids listed in the user's MAPCHART\nastr.xml setting. The save handler copies the
 * current query string, replaces its otrasl parameter with the checked ids joined by ';', and
 * redirects. View state is kept in the session instead of the page, so checkbox edits made in the
 * browser reach the handler on postback.
 */
namespace WebBudget
{
    using System;
    using System.Data;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Infragistics.WebUI.UltraWebGrid;
    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;

    public partial class SelectOtrasl : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Binding happens only on the first request. On postback the grid is rebuilt from view
            // state, so the user's ticks are not overwritten.
            if (!(this.Page.IsPostBack))
            {
                
                UserID uid = UserID.Current;

                DataSet fm = new DataSet();
                fm = SqlCommon.ExecuteDataSet("select 0 as checked,id,name from otrasl");

                string pth = String.Format("{0}\\MAPCHART", PathProvider.Current.UserPhisical);

                if (Directory.Exists(pth) && File.Exists(pth + @"\nastr.xml"))
                {
                    DataSet dsNastr = new DataSet();
                    dsNastr.ReadXml(pth + @"\nastr.xml");

                    if (dsNastr.Tables.Count > 0 && dsNastr.Tables[0].Rows.Count > 0)
                    {
                        string otr="";
                        foreach (DataRow dr in dsNastr.Tables[0].Rows)
                        {
                            // If several rows are named otrasl, the last one wins. If there is
                            // none, otr stays empty and nothing is pre-checked.
                            if (dr["name"].ToString().Trim() == "otrasl") otr = dr["value"].ToString();
                        }

                        // For example, the value "3;7;" gives {"3","7"}, so the rows with id 3 and
                        // 7 get checked = 1. Empty pieces from a trailing or doubled ';' are
                        // dropped.
                        string[] ots = otr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (DataRow dr in fm.Tables[0].Rows)
                        {
                            foreach(string ot in ots)
                            {
                                if (dr["id"].ToString().Trim() == ot) dr["checked"] = 1;
                            }
                        }
                    }
                }

                uwg1.DataSource = fm;
                uwg1.DataBind();
                // Column settings come after DataBind because the columns are created from the
                // bound DataSet's columns.
                uwg1.Columns.FromKey("checked").Type = ColumnType.CheckBox;
                uwg1.Columns.FromKey("checked").AllowUpdate = AllowUpdate.Yes;
                uwg1.Columns.FromKey("id").Hidden = true;
                uwg1.Columns.FromKey("checked").HeaderText = "Выбрать";
                uwg1.Columns.FromKey("name").HeaderText = "Наименование";
                uwg1.Columns.FromKey("name").AllowUpdate = AllowUpdate.No;


            }

        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            // Диаграмма строится заново по параметрам, с которыми открыт выбор, и по отмеченным отраслям
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(Request.Url.Query);
            // The parameter is reset first so that ids from the incoming query are dropped.
            // Checked ids 3 and 7 give otrasl=3;7; with a trailing separator.
            query["otrasl"] = "";
            foreach (UltraGridRow row in uwg1.Rows)
                if (Convert.ToInt32(row.Cells.FromKey("checked").Value) == 1)
                    query["otrasl"] += row.Cells.FromKey("id").Value + ";";
            Response.Redirect("FormMapInpayments.aspx?" + query);


        }

        /// <summary>
        /// Reads view state back from the session key that SavePageStateToPersistenceMedium writes,
        /// rather than from the page.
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
