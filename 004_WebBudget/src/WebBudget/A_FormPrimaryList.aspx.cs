/*
 * Builds a list of primary documents from query-string parameters and hands its data to the
 * browser's script. Page_Load registers this page and A_FormDocList with AjaxPro, then constructs
 * a PrimaryList and attaches a toolbar to it. It emits the list's tree data and a serialized
 * client model as script arrays, then stores the list in WBCache under the role name.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using AjaxPro;
using Microsoft.ApplicationBlocks.Data;
using Allabex.Core.DomainObjects.Adapters;

namespace WebBudget
{
    public class A_FormPrimaryList : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off response caching so every request rebuilds the list.
            Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            Utility.RegisterTypeForAjax(typeof(A_FormPrimaryList));
            Utility.RegisterTypeForAjax(typeof(A_FormDocList));

            // Any missing parameter comes back as null and is passed to PrimaryList unchecked.
            string roleName = Request.QueryString["rn"];
            string documentCode = Request.QueryString["documentCode"];
            string link = Request.QueryString["link"];
            string mode = Request.QueryString["mode"];

            Logger.Info("Создаем список первичек.");

            PrimaryList DocListObject = new PrimaryList(link, roleName, documentCode, mode);
            DocListObject.ExtToolBar = new ExtToolBar(DocListObject.ListParams.ObjectCode, BaseToolbarAdapter.Visible.dl, 0xFFFF, 0);

            Header.Title = DocListObject.Schema.ValueInSchemaProperties("TITLE");

            RegisterArrayDeclaration("_dlData", DocListObject.GetJSONTreeData());

            RegisterArrayDeclaration("_dlModel", JavaScriptSerializer.Serialize(new DocumentListClient(DocListObject)));
            
            WBCache.Set(DocListObject, roleName);
        }
    }
}
