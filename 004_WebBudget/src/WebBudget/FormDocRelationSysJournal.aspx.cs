/*
 * Shows a read-only, paged grid of one document's system journal, built from the code and link
 * query parameters. On first load the journal object is created and stored in WBCache under
 * "sysJournal" plus the rn parameter. Postbacks and grid events read it back with that key.
 * InitWebForm configures the grid and hooks the data-source event, which binds doc.Data. The
 * layout event then sets column captions and hides columns from the same cached object.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Infragistics.WebUI.UltraWebGrid;
using System.Data.SqlClient;
using System.Xml.Xsl;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using Infragistics.Excel;

namespace WebBudget
{
    //страница предназначена для работы с системным журналом
    public partial class FormDocRelationSysJournal : System.Web.UI.Page
    {
        /// <summary>
        /// Read on every request before any grid event builds the cache key, so each rn value
        /// addresses its own cached journal.
        /// </summary>
        private string rn;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            string code = Request.QueryString["code"];
            string link = Request.QueryString["link"];
            rn = Request.QueryString["rn"];

            // Only the first load builds the journal; postbacks reuse the cached one instead of
            // rebuilding it.
            if (!Page.IsPostBack)
            {
                DocRelationSysJournal doc = new DocRelationSysJournal(code, link);
                WBCache.Set(doc,"sysJournal" + rn);
            }

            InitWebForm();
        }

        private void InitWebForm()
        {
            nameD.Text = Request.QueryString["name"];
           


            uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
            uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
            uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
            uwg.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
            uwg.DisplayLayout.AllowSortingDefault = AllowSorting.OnClient;
            uwg.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;


            uwg.DisplayLayout.Pager.AllowPaging = true;
            uwg.DisplayLayout.Pager.StyleMode = PagerStyleMode.CustomLabels;
            uwg.DisplayLayout.Pager.QuickPages = 5;

            btExit.Attributes["onclick"] = "window.close();return false;";

            // InitWebForm runs on every request, so the handler is attached again on postbacks as
            // well.
            uwg.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(uwg_InitializeDataSource);
        }

        void uwg_InitializeDataSource(object sender, UltraGridEventArgs e)
        {
            DocRelationSysJournal doc = WBCache.Get("sysJournal"+rn) as DocRelationSysJournal;
            // If the cache entry is gone, doc is null and this line throws.
            this.uwg.DataSource = doc.Data;
        }

        protected void uwg_InitializeLayout(object sender, LayoutEventArgs e)
        {
            DocRelationSysJournal doc = WBCache.Get("sysJournal" + rn) as DocRelationSysJournal;

            uwg.DisplayLayout.Pager.AllowPaging = true;
            // PageSize and RowsRange are both 15, so 40 journal rows show as 3 pages.
            uwg.DisplayLayout.Pager.PageSize = 15;
            uwg.DisplayLayout.RowsRange = 15;

        
             foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn th in uwg.Columns)
            {
                if (th != null)
                {
                    string Name = th.BaseColumnName;
                    th.Header.Caption = doc.Title(Name);
                    // Columns that doc.Visible rejects stay in the bound data but are not shown.
                    if (!doc.Visible(Name))
                        th.Hidden = true;
                }
            }
        }
    }
}
