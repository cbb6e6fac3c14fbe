/*
 * Sets up the page that checks received documents. On load the class is registered with AjaxPro,
 * and the document code and package id are copied into hidden fields for the client script. A
 * missing package id throws, while a missing document code only logs a warning. The client then
 * calls Import, which takes the file list cached under the package id, runs SmartImport on it,
 * saves the resulting HTML protocol, and returns its URL. Failures are rethrown as AJAX errors
 * with a Russian description.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
public partial class FormSmartImport : System.Web.UI.Page
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    protected System.Web.UI.WebControls.HiddenField protocolUrl;
    protected System.Web.UI.WebControls.HiddenField h_packageID;
    protected System.Web.UI.WebControls.HiddenField h_objectCode;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    /// <summary>
    /// Holds the importer between the try block in Import and the return statement that reads its
    /// HtmlCode.
    /// </summary>
    private SmartImport sm;
    
    /// <summary>
    /// Set only in Page_Load. Import works from its own packageID parameter instead.
    /// </summary>
    private string packageID;

    /// <summary>
    /// Страница установки "Контроля приема документов".
    /// 2018-07-10
    /// </summary>		
    protected void Page_Load(object sender, EventArgs e)
    {
        // Registration lets AjaxPro generate the client proxy through which the page script calls
        // Import.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(FormSmartImport));
        this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        string documentCode = Request["documentCode"];
        h_objectCode.Value = documentCode;

        if (Utils.IsStringEmpty(documentCode))
            Logger.Warn("Не задан код документа.");

        packageID = Request["packageID"];
        h_packageID.Value = packageID;

        if (Utils.IsStringEmpty(packageID))
        {
            Logger.Error("Не задан идентификатор посылки.");
            throw new Exception("Не задан идентификатор посылки.");
        }
    }

    /// <summary>
    /// "Умный импорт" файлов посылки, которые FormUploadDocument положил в кеш под packageID.
    /// Возвращает URL протокола импорта.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string Import(string documentCode, string packageID)
    {
        try
        {
            if (Utils.IsStringEmpty(packageID))
                throw new Exception("Не задан идентификатор посылки.");
            // The cache entry must be a List<string>. An entry of any other type reads as null and
            // is reported the same way as a missing package.
            List<string> files = WBCache.Get(packageID) as List<string>;
            if (files == null)
                throw new Exception(string.Format("Не найдены файлы посылки [{0}].", packageID));
            sm = new SmartImport(documentCode, "", files);
            sm.Import();
        }
        catch (Exception ex)
        {
            throw ErrorManager.ErrorAJAX(ex, "Ошибка импорта документов посылки.");
        }
        // Saving runs outside the try block, so its failures are wrapped only by the catch in
        // SaveProtocolAndReturnUrl.
        return SaveProtocolAndReturnUrl(documentCode, sm.HtmlCode);
    }

    /// <summary>
    /// Запысь результата контроля приема документов.
    /// 2014-11-26
    /// </summary>
    /// <param name="documentCode"></param>
    private string SaveProtocolAndReturnUrl(string documentCode, string protocol)
    {
        try
        {
            // The protocol is written under the document code with extension "htm" and kind
            // "EOD_PROTOCOL", and only the resulting URL is kept.
            string url = App_Code.WebSigner.WebSignerCommon.WriteDataAndReturnPaths(documentCode, "htm", "EOD_PROTOCOL", protocol).Url;

            Logger.Info(string.Format("HTML-отображение записано. Возвращаем клиенту URL. [{0}]", url));

            return url;
        }
        catch (Exception ex)
        {
            throw ErrorManager.ErrorAJAX(ex, "Ошибка при записи результата контроля приема документов.");
        }
    }
}
}
