/*
 * Builds a tree-shaped primary-document list from query-string parameters and gives it to client
 * script. The parameters are collected in a ListParameters, wrapped as a PrimaryList inside a
 * DocumentListPrimaryClient, and that client object is serialized to JSON as _dlModel.
 */
using System;
using System.Web;
using System.Web.UI;

namespace WebBudget
{
public partial class FormPrimaryList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

        ListParameters listParams = new ListParameters();

        listParams.ObjectCode = "DOCUMENT_MODE_PRIMARY_IMAGE";
        // The "link" value uses "_szp_" in place of commas, so "A_szp_B" becomes "A,B".
        listParams.Links = Request.QueryString["link"].Replace("_szp_", ",");
        listParams.CacheID = Request.QueryString["rn"];
        listParams.ModeList = ListParameters.MODELIST.PRIMARY;
        listParams.CallerCode = Request.QueryString["documentCode"];
        listParams.ParamNames = "@ModeCode";
        // Only the mode "primrellist" selects getRelDocTree; any other value, or none, selects
        // getListDocTree, passed as @ModeCode.
        listParams.ParamValues = Request.QueryString["mode"] == "primrellist" ? "getRelDocTree" : "getListDocTree";
        listParams.RemoveUnusedColumns = false;
        listParams.IsTree = true;
        DocumentListPrimaryClient primMClient = new DocumentListPrimaryClient(new PrimaryList(listParams));
            
        ClientScript.RegisterArrayDeclaration("_dlModel", UtilsConvert.ConvertJsonNS(primMClient));
    }
}
}
