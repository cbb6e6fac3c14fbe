using System;
using System.Web;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
    /// <summary>
    /// Список документов узла навигатора: ProxyNavigator.aspx передает узел (link), кэш (rn), код
    /// объекта (go), тип узла (nt) и переменную (vl). Написан по вызывающим (ProxyNavigator,
    /// A_FormPrimaryList) и по FormDocList, которому отдает тот же список.
    /// </summary>
    public class A_FormDocList : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            ListParameters lpm = new ListParameters
            {
                ObjectCode = Request.QueryString["go"],
                LinkVar = Request.QueryString["vl"],
                ModeList = ListParameters.MODELIST.DL,
                CacheID = Request.QueryString["rn"],
                RemoveUnusedColumns = true
            };
            DocumentList dl = new DocumentList(lpm);
            dl.ExtToolBar = new ExtToolBar(dl.ListParams.ObjectCode, Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.TOOLBAR, 65535, 0, Utils.IsStringEmpty(lpm.LinkVar) ? (int?)null : Convert.ToInt32(lpm.LinkVar));
            ClientScript.RegisterArrayDeclaration("_dlModel", UtilsConvert.ConvertJsonNS(new DocumentListClient(dl)));
        }
    }
}
