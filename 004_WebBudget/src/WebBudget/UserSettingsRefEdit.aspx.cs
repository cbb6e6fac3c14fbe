/*
 * Shows a grid of REFER elements for a user-settings parameter and lets the user mark and save
 * them. On first load it reads the query parameters and builds a toolbar that depends on the
 * parameter type. It then builds the grid through UserSettingsRefLogic and caches that object, the
 * user id and the model code in WBCache. Client script later calls SaveRefersChecks through
 * AjaxPro, which reads those cached values back, saves the checked values and returns either the
 * new property value or an error marker. The non-postback load must therefore run first, or the
 * cached logic object is null when the save runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AjaxPro;
using Infragistics.WebUI.Misc;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebToolbar;
using Infragistics.WebUI.WebCombo;
using Infragistics.WebUI.WebDataInput;
using Allabex.Core.Functions;

namespace WebBudget
{
    /// <summary>
    /// Страничка просмотра REFER элементов или одиночного REFER - со свойством что у REFER может быть только одно значение
    /// </summary>
    public partial class UserSettingsRefEdit: System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        /// <summary>
        /// Passes the grid's check-field key to client script, or the "$_REFERERROR_$" marker if
        /// setup failed.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenValue;
        protected System.Web.UI.WebControls.Button btOk;
        protected System.Web.UI.WebControls.Button btCancel;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

	
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Postbacks skip all setup. Later work relies only on the WBCache entries written on
            // first load.
            if (IsPostBack)
                return;

            Logger.Info("Открываем форму данных типа REFER");
            // Registers this page type so client script can call the AjaxMethod below.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsRefEdit));

            // The three buttons run client functions, and "return false" stops them from
            // submitting the form.
            btCancel.Attributes["onclick"] = "Cancel();return false;" ;
            btOk.Attributes["onclick"] = "OkPress();return false;" ;
            btSave.Attributes["onclick"] = "SaveData();return false;" ;
            try
            {
                // Codes come straight from the query string: dc is the model, pc the parameter, pt
                // its type, dl the document and uid the user. Any of them may be null.
                string sModelCode = Request.QueryString["dc"];
                string sParamCode = Request.QueryString["pc"];
                string sParamType = Request.QueryString["pt"];
                string sDocumentCode = Request.QueryString["dl"];
                string sUserId = Request.QueryString["uid"];

                UserSettingsRefLogic usrl = new UserSettingsRefLogic();

                string[][] buttons;
                switch (sParamType)
                {
                    // A single-value parameter gets no selection commands (invert, mark all, range
                    // marking, unmark), since only one value can be chosen.
                    case "SINGLE_REFER":
                        buttons = new string[][] {
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_SAVE", "save", "SaveData();", "Сохранить", ""},
                                                new string[] {"---", "", "", "", ""},
                                                
                                                new string[] {"BUTTON_SORT", "sort", "SortData();", "Сортировка", ""},
                                                new string[] {"BUTTON_TOTAL", "TOTAL", "SumData();", "Итоги", ""},
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_SEARCH", "search", "SearchData();", "Поиск", ""},
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_EXIT", "exit", "window.close();", "Выход", ""},
                                            };
                        break;
                    // Any other type, including a null "pt", gets the full set with the selection
                    // commands.
                    default:
                        buttons = new string[][] {
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_SAVE", "save", "SaveData();", "Сохранить", ""},
                                                new string[] {"---", "", "", "", ""},

                                                new string[] {"BUTTON_GALKA", "galka", "GridInverseSelection('uwg1');", "Инверсия", ""},

                                                new string[] {"BUTTON_INVERT", "", "GridInverseSelection('uwg1');", "Инверсия", "GALKA_SUBMENU"},
                                                new string[] {"BUTTON_SELECT_ALL", "", "GridSelectAll('uwg1');", "Пометить все", "GALKA_SUBMENU"},
                                                new string[] {"BUTTON_TO_CURRENT", "", "GridSelectToCurrent('uwg1');", "С начала до текущей", "GALKA_SUBMENU"},
                                                new string[] {"BUTTON_FROM_CURRENT", "", "GridSelectToEnd('uwg1');", "С текущей до конца", "GALKA_SUBMENU"},
                                                new string[] {"BUTTON_BEETWEEN", "", "GridSelectBeetween('uwg1');", "Между отмеченными", "GALKA_SUBMENU"},
                                                new string[] {"BUTTON_UNMARK", "unmark", "GridSelectNone('uwg1');", "Разметить все", ""},
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_SORT", "sort", "SortData();", "Сортировка", ""},
                                                new string[] {"BUTTON_TOTAL", "TOTAL", "SumData();", "Итоги", ""},
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_SEARCH", "search", "SearchData();", "Поиск", ""},
                                                new string[] {"---", "", "", "", ""},
                                                new string[] {"BUTTON_EXIT", "exit", "window.close();", "Выход", ""},
                                            };
                        break;
                }

                // Each row holds five strings: a code, an image name, a client script, a caption
                // and a last entry. In the default set, that last entry is "GALKA_SUBMENU" for the
                // selection rows. "---" rows carry no data.
                UserSettingsCommon.SimpleMakeToolBar(uwt, buttons);

                // A cached DocumentCode replaces "dl" only when it is one of these two
                // dictionaries.
                string docCode1 = WBCache.Get("DocumentCode") as string;
                if( docCode1 == "DICTIONARY_ACCOUNT" || docCode1 == "DICTIONARY_CORR") 
                    sDocumentCode = docCode1;

                usrl.MakeReferGrid(sModelCode, sParamCode, sParamType, sDocumentCode, sUserId, uwg1);

                hiddenValue.Value = usrl.GetCheckFieldKey();
                // These keys are read back in SaveRefersChecks. "refDocCode" holds the model code
                // (dc), not the document code.
                WBCache.Set(usrl, "usrl");
                WBCache.Set(sUserId, "uid");
                WBCache.Set(sModelCode, "refDocCode");
            }
            catch(Exception ex)
            {
                // Any failure in setup is logged and replaced by the marker. Steps done before the
                // failure, such as the toolbar, remain.
                Logger.Error("Ошибка открытия формы просмотра данных типа REFER", ex);
                hiddenValue.Value = "$_REFERERROR_$";
            }
        }
	

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion

        /// <summary>
        /// Called from client script with the checked values. Session state is requested read-write
        /// for this call.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string SaveRefersChecks(string[] strValues)
        {
            Logger.Debug("Подготавливаемся к сохранению выбранных REFER элементов");

            // Run with the model code cached at load, before the save.
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("refDocCode") as string);
            UserSettingsRefLogic usrl = WBCache.Get("usrl") as UserSettingsRefLogic;
            string uid = WBCache.Get("uid") as string;
            // The save uses the DocumentCode currently in WBCache, not the "dl" parameter. Success
            // returns the property value for the cached user, and failure returns
            // "$_SAVE_ERROR_$".
            if( usrl.SaveRefers(WBCache.Get("DocumentCode") as string, uid, strValues) )
                return usrl.GetPropertyValue(uid);
            else
                return "$_SAVE_ERROR_$";
        } 
    }
}
