/*
 * Page that builds the related-documents list from query values: vl is the link variable, gr the
 * group flag, cf a field, rn the cache id, dt the object code and mode the list mode. It
 * constructs the list, which loads and caches itself, adds a toolbar and a title, and passes the
 * list model and link variable to client script as JSON arrays.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;
using ExtJSPattern;
using Allabex.Core;
using Allabex.Core.Configuration;
using Allabex.Core.Logging;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.Identifiers;
using Allabex.Core.MetaData;
using Allabex.Webservice.Lib;
using Allabex.Budget.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;

namespace WebBudget
{
    /// <summary>
    /// Страница для формирования списка документов
    /// </summary>
    public partial class AccStateMovePage : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Страница. Связанные документы
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string linkVar = Request.QueryString["vl"];
            string grp = Request.QueryString["gr"];
            string field = Request.QueryString["cf"];
            string cacheId = Request.QueryString["rn"];
            string objectCode = Request.QueryString["dt"];
            string mode = Request.QueryString["mode"];
            Logger.Info("Создаем список документов.");
            // IsGrp is true only when gr is exactly 1; any other or missing value gives false.
            ListParameters listParameters = new ListParameters
            {
                ObjectCode = objectCode,
                LinkVar = linkVar,
                IsGrp = grp == "1",
                Field = field,
                CacheID = cacheId,
                ModeList = ListParameters.MODELIST.DL,
                Mode = mode
            };
            AccStateMove list = new AccStateMove(listParameters);
            // The link variable reaches the toolbar as an int only when Utils.IsNumber accepts it;
            // otherwise null is passed.
            list.ExtToolBar = 
                new ExtToolBar(listParameters.ObjectCode, ToolbarAdapter.Visible.dl, 0xFFFF, 0, Utils.IsNumber(listParameters.LinkVar) ? (int?)int.Parse(listParameters.LinkVar) : null);
            // An empty cf gives the general account-movement title, and a non-empty one gives the
            // title for the current indicator.
            Header.Title = Utils.IsStringEmpty(field) ? "Движение по счету" : "Движение по счету по текущему показателю";
            DocumentListClient docListClient = new DocumentListClient(list);
            ClientScript.RegisterArrayDeclaration("_dlModel", UtilsConvert.ConvertJsonNS(docListClient));
            ClientScript.RegisterArrayDeclaration("_varLink", UtilsConvert.ConvertJsonNS(listParameters.LinkVar));
        }
    }
}
