/*
 * A popup for editing operation settings that either lets the user pick values or add a new item,
 * depending on the "mode" query parameter. Setup runs only on the first request and never on
 * postbacks. The six selection modes hide the insert panel, wire search and buttons to client
 * script, and build a toolbar, with the full marking toolbar only for "multiselect". notAndOr,
 * notNot and fmtquery then load values into the grid through UserSettingsOperLogic.MakeValueList.
 * "newItem" shows only the insert panel, and any other or missing mode leaves the page as its
 * markup defines it.
 */
namespace WebBudget
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Infragistics.WebUI.UltraWebGrid;
    using Infragistics.WebUI.UltraWebToolbar;
    using AjaxPro;

    public class UserSettingsOperEditUtils : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.HtmlControls.HtmlInputHidden compareCode;
        protected System.Web.UI.WebControls.RadioButtonList elemTypeList;
        protected System.Web.UI.WebControls.Button insertButton;
        protected System.Web.UI.WebControls.Button cancelButton;
        protected System.Web.UI.WebControls.Panel panelInsert;
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.TextBox searchText;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        protected System.Web.UI.WebControls.Button exButton;
        protected System.Web.UI.WebControls.Button quitButton;
        protected System.Web.UI.WebControls.Label filterLabel;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenValue;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenFormat;
        protected System.Web.UI.WebControls.Panel panelSelect;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            // Setup runs only on the initial request; postbacks return here without touching the
            // controls.
            if (IsPostBack) return;

            Logger.Info("Открываем форму настройки параметров операции, выбора элементов");

            string mode = Request.QueryString["mode"];
            switch (mode)
            {
                case "fmtdict":
                case "fmtquery":
                case "multiselect":
                case "notNot":
                case "notAndOr":
                case "newOper":
            	
                    this.panelInsert.Style["display"] = "none";
                    this.exButton.Attributes["onclick"] = "ExecuteValueCase();return false;";
                    this.quitButton.Attributes["onclick"] = "QuitPress();";
                    // Every key release in the search box runs the client search.
                    this.searchText.Attributes["onkeyup"] = "SearchValue(true);";

                    // Created for all six selection modes, but only three of them use it.
                    UserSettingsOperLogic USOL = new UserSettingsOperLogic();
                    //кнопки в тулбаре
                    if (mode == "multiselect")
                        UserSettingsCommon.SimpleMakeToolBar(this.uwt,
                            new string[][]
                            {
                                new string[] { "---", "", "", "", "" },
                                new string[] { "BUTTON_FILTER", "filter", "MakeFilterOnClient(true);", "Включить фильтр по критерию поиска", "" },
                                new string[] { "---", "", "", "", "" },
                                new string[] { "BUTTON_GALKA", "galka", "GridInverseSelection('uwg1');", "Инверсия", "" },
                                new string[] { "BUTTON_INVERT", "", "GridInverseSelection('uwg1');", "Инверсия", "GALKA_SUBMENU" },
                                new string[] { "BUTTON_SELECT_ALL", "", "GridSelectAll('uwg1');", "Пометить все", "GALKA_SUBMENU" },
                                new string[] { "BUTTON_TO_CURRENT", "", "GridSelectToCurrent('uwg1');", "С начала до текущей", "GALKA_SUBMENU" },
                                new string[] { "BUTTON_FROM_CURRENT", "", "GridSelectToEnd('uwg1');", "С текущей до конца", "GALKA_SUBMENU" },
                                new string[] { "BUTTON_BEETWEEN", "", "GridSelectBeetween('uwg1');", "Между отмеченными", "GALKA_SUBMENU" },
                                new string[] { "BUTTON_UNMARK", "unmark", "GridSelectNone('uwg1');", "Разметить все", "" },
                                new string[] { "---", "", "", "", "" },
                                new string[] { "BUTTON_MASK", "mask", "MaskData();", "Отметить по шаблону", "" }
                            }
                            );
                   else
                        UserSettingsCommon.SimpleMakeToolBar(this.uwt,
                            new string[][]
                            {
                                new string[] { "---", "", "", "", "" },
                                new string[] { "BUTTON_FILTER", "filter", "MakeFilterOnClient(true);", "Включить фильтр по критерию поиска", "" },
                                new string[] { "---", "", "", "", "" },
                            }
                            );

                    // Starts as true, so modes that load no data never report an error.
                    bool result = true;
                    //запихиваем данные в грид - значения
                    if (mode == "notAndOr" || mode == "notNot") 
                        result = USOL.MakeValueList(this.uwg1, mode);
                    
                    if (mode == "fmtquery")
                        result = USOL.MakeValueList(this.uwg1, "fmtquery");

                    // On failure the client sees "$_OPENERROR_$" in the hidden field, and the
                    // early return skips the rest of the case.
                    if (result == false)
                    {
                        this.hiddenValue.Value = "$_OPENERROR_$";
                        return;
                    }

                    break;
                // Hides the selection panel and pins the insert panel to the top left, with
                // buttons that insert or close the window.
                case "newItem":
            		
                    this.panelSelect.Style["display"] = "none";
                    this.panelInsert.Style["LEFT"] = "0px";
                    this.panelInsert.Style["TOP"] = "1px";

                    this.insertButton.Attributes["onclick"] = "InsertItem();return false;";
                    this.cancelButton.Attributes["onclick"] = "window.close();return false;";
                    break;
            }
        }

        #region OnInit
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
        }
        #endregion
        /// <summary>
        /// Casts the context's profile to DefaultProfile, replacing the inherited Profile member.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        /// <summary>
        /// Gives the context's application instance typed as the site's global_asax class.
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }
    }
}
