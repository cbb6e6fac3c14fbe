/*
 * Shows a grid of column settings taken from an object in the application cache, and the client
 * reorders, marks or restores them before sending the result back through script. The page's view
 * state is kept in the session instead of the page. Page_Load needs a posted cacheLink and looks
 * the object up in WBCache. It wraps the object in DataColumnsSettings, binds that object's
 * dataSettings table to the grid and points each button at a client-side function. InitUWG runs
 * last because it looks columns up by key and walks the rows, and both exist only after DataBind.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebGrid;

namespace WebBudget
{
    public class FormDataColumnsSettings : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected ImageButton btUp;
        protected ImageButton btDown;
        protected ImageButton btRestore;
        protected Label lbTitle;
        protected UltraWebGrid uwg;
        protected Button btExecute;
        protected Button btExit;
        protected HtmlForm Form1;

        /// <summary>
        /// View state is read from and written to one fixed session key, so every instance of this
        /// page open in the same session shares that single slot and the last save wins.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session["DataColumnSettingsViewState"];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["DataColumnSettingsViewState"] = viewState;
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // The cache key comes from the posted form, not the query string, so every request to
            // this page, postbacks included, must POST a non-empty cacheLink or the page throws
            // before anything is bound.
            string cacheLink = Request.Form["cacheLink"];
            if (Utils.IsStringEmpty(cacheLink))
                throw new Exception("Пустая ссылка на объект в кеше [cacheLink пуст]");

            object o = WBCache.Get(cacheLink);
            // Whatever WBCache returns, null included, goes straight to the DataColumnsSettings
            // constructor, which supplies both the grid data and the title.
            DataColumnsSettings dcSettings = new DataColumnsSettings(o);

            uwg.DataSource = dcSettings.dataSettings;
            uwg.DataBind();

            // кнопки
            btExit.Attributes["onclick"] = "window.returnValue = ''; window.close(); return false;";
            // The save and the close happen in the browser; the trailing return false cancels the
            // button's own postback, so the server never sees this click.
            btExecute.Attributes["onclick"] = "DataColumnSettings_DoSave(); window.close(); return false;";
            // Up and Down share one client function, and the numeric argument (1 or 2) tells it
            // which button was pressed.
            btUp.Attributes["onclick"] = "DataColumnSettings_Go(1); return false;";
            btDown.Attributes["onclick"] = "DataColumnSettings_Go(2); return false;";
            btRestore.Attributes["onclick"] = "DataColumnSettings_Restore(); return false;";

            lbTitle.Text = dcSettings.title;
            // Must follow DataBind, because InitUWG hides columns by key and assigns per-row
            // images, and neither columns nor rows exist before binding.
            InitUWG();
        }

        private void InitUWG()
        {
            // uwg
            uwg.Browser = BrowserLevel.Xml;
            // Rows are rendered in full with the page rather than fetched on demand, and only one
            // row can be selected at a time; adding, deleting and editing are all turned off.
            uwg.DisplayLayout.LoadOnDemand = LoadOnDemand.NotSet;
            uwg.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
            uwg.DisplayLayout.JavaScriptFileName = "tortenix/ig_WebGrid.js";
            uwg.DisplayLayout.JavaScriptFileNameCommon = "tortenix/ig_shared.js";
            uwg.DisplayLayout.ImageUrls.ImageDirectory = "images/ig/";
            uwg.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
            uwg.DisplayLayout.AllowDeleteDefault = AllowDelete.No;
            uwg.DisplayLayout.AllowAddNewDefault = AllowAddNew.No;
            uwg.DisplayLayout.ColWidthDefault = Unit.Empty;
            // The client restores the active row when the layout initialises, and a double-click
            // is handed to the client function that changes a row's mode.
            uwg.DisplayLayout.ClientSideEvents.InitializeLayoutHandler = "DataColumnSettings_SetActiveRow";
            uwg.DisplayLayout.ClientSideEvents.DblClickHandler = "DataColumnSettings_ChangeMode";

            FontUnit fnt = FontUnit.Point(8);
            uwg.Font.Size = fnt;
            uwg.Font.Name = "Verdana";
            uwg.DisplayLayout.FrameStyle.Font.Size = fnt;
            uwg.DisplayLayout.FrameStyle.Font.Name = "Verdana";
            uwg.DisplayLayout.HeaderStyleDefault.Font.Size = fnt;
            uwg.DisplayLayout.HeaderStyleDefault.Font.Name = "Verdana";
            uwg.DisplayLayout.RowStyleDefault.Font.Size = fnt;
            uwg.DisplayLayout.RowStyleDefault.Font.Name = "Verdana";

            // MODE, NAMECOLUMN and ORDER are hidden but stay in every row; MODE is read below to
            // choose each row's icon, and PICTURE is the only narrow column that shows it.
            uwg.Columns.FromKey("MODE").Hidden = true;
            uwg.Columns.FromKey("NAMECOLUMN").Hidden = true;
            uwg.Columns.FromKey("ORDER").Hidden = true;
            uwg.Columns.FromKey("PICTURE").Width = 20;

            // расставляем картинки 
            foreach (UltraGridRow row in uwg.Rows)
            {
                // The icon depends on the MODE cell's text: for example a row with MODE "2" gets
                // subtotal.ico, and any value other than "1" to "4", including empty text, falls
                // to empty.ico.
                switch (row.Cells.FromKey("MODE").Text)
                {
                    case "1":
                        row.Cells.FromKey("PICTURE").Style.BackgroundImage = "images/skin/galka.ico";
                        break;
                    case "2":
                        row.Cells.FromKey("PICTURE").Style.BackgroundImage = "images/skin/subtotal.ico";
                        break;
                    case "3":
                        row.Cells.FromKey("PICTURE").Style.BackgroundImage = "images/skin/Up.ico";
                        break;
                    case "4":
                        row.Cells.FromKey("PICTURE").Style.BackgroundImage = "images/skin/down.ico";
                        break;
                    default:
                        row.Cells.FromKey("PICTURE").Style.BackgroundImage = "images/skin/empty.ico";
                        break;
                }
                // The icon is drawn as a single, centred background image so it does not tile
                // across the 20-pixel cell.
                row.Cells.FromKey("PICTURE").Style.CustomRules = "Background-repeat:no-repeat;background-position-x:center";
                // Clearing the bound text leaves only the background image visible in the PICTURE
                // cell.
                row.Cells.FromKey("PICTURE").Text = "";
            }
        }

        #region Profile & ApplicationInstance
        /// <summary>
        /// Typed access to the request's profile and application object, cast from the current
        /// HttpContext.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }
        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
        #endregion

    }
}
