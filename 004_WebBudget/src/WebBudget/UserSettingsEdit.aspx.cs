/*
 * Page for viewing and changing the settings object named by the oc query value. The settings data
 * and schema are wrapped in a generic Document to get its model, whose grid is then reshaped. The
 * model and the encoded code go to the client, and the toolbar buttons call client functions to
 * change a value, restore the default or close the window.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.MetaData;
using ExtJSPattern;

namespace WebBudget
{
    /// <summary>
    /// Summary description for WebForm1.
    /// </summary>
    public partial class UserSettingsEdit : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string oc = Request.QueryString["oc"];

            UsersSettings settings = new UsersSettings(oc);
            // объект для редактирования свойств
            Document doc = new Document();
            doc.Data = settings.Data;
            doc.Schema = settings.Schema;
            doc.ExtToolbar = new ExtToolBar();
            doc.ExtToolbar.AddSeparator();
            doc.ExtToolbar.AddMenu("ibEdit", "Изменить", "edit", "USE_ChangeNastrValue()");
            doc.ExtToolbar.AddMenu("ibDefault", "По умолчанию", "undo", "USE_SetDefaultNastrValue()");
            doc.ExtToolbar.AddSeparator();
            doc.ExtToolbar.AddMenu("ibExit", "Выход", "exit", "window.close();");

            DocumentModel documentModel = doc.GetDocumentModel();
            // The grid is taken by position from the fifth control of the model. If that control
            // is not a DocumentGrid, the as cast gives null and reading gridModel throws.
            ExtGridModel gridModel = (documentModel.Controls[4] as DocumentGrid).gridModel;
            ExtColumn icoColumn = gridModel.ExtColumnModelOBJ.MoveExtColumn("ALLOW", 0);
            icoColumn.crenderer = "extColumn_image";
            icoColumn.imgData = ",,images/icons/subdiv.png,,images/icons/changeuser.png";
            icoColumn.width = 30;
            icoColumn.hidden = false;
            icoColumn.header = "";
            gridModel.ExtColumnModelOBJ.ByName("NAME").width = 300;
            gridModel.ExtColumnModelOBJ.ByName("VALUE_X").width = 290;
            gridModel.ID = "grid";
            // Paging runs in the browser at 10000 rows a page, and ArrData holds every row of
            // table 2.
            gridModel.m_sourceMode = ExtGridModel.SOURCEMODE.CLIENTPAGING;
            gridModel.PageSize = 10000;
            gridModel.ArrData = ExtGridModel.GetArrayData(settings.Data.CurrentTable("2"),
                                         gridModel.ExtColumnModelOBJ);

            // structure is registered as JSON
            ClientScript.RegisterArrayDeclaration("documentModel", UtilsConvert.ConvertJsonNS(documentModel));
            // oc is written as a quoted, escaped JavaScript string.
            ClientScript.RegisterArrayDeclaration("codeObj", HttpUtility.JavaScriptStringEncode(oc, true));
        }

    }
}
