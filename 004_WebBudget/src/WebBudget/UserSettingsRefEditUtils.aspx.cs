/*
 * Serves one pop-up page in three modes, chosen by the mode value in the query string: sort,
 * totals and search. Each mode shows one panel and hides the others. On the first, non-postback
 * request Page_Load wires buttons and lists to client script functions, builds two toolbars,
 * prepares the grid for the chosen mode and stores a new UserSettingsRefLogic in WBCache under
 * "usrlu". The client later calls SetTotalPrintParams through AjaxPro, which reads that cached
 * object back and stores its conversion of the totals data under "printData", so the page must
 * have been loaded first.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using AjaxPro;

namespace WebBudget
{
    /// <summary>
    /// Форма сортировки, итогов и поиска.
    /// </summary>
    public class UserSettingsRefEditUtils : System.Web.UI.Page, IRequiresSessionState
    {
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label9;
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt1;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg1;
        protected System.Web.UI.WebControls.Button exButton;
        protected System.Web.UI.WebControls.Button quitSort;
        protected System.Web.UI.WebControls.Panel Panel1;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg3;
        protected System.Web.UI.WebControls.Button resetButton;
        protected System.Web.UI.WebControls.Panel Panel3;
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt2;
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg2;
        protected System.Web.UI.WebControls.Panel Panel2;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.RadioButtonList directionList;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.RadioButtonList searchPositionList;
        protected System.Web.UI.WebControls.Panel Panel6;
        protected System.Web.UI.WebControls.CheckBox fullCorr;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Button searchButton;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Button selectButton;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.Button quitSearch;
        protected System.Web.UI.WebControls.Panel Panel4;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#region ПЕРЕОПРЕДЕЛЯЕМЫЕ ЭЛЕМЕНТЫ СТРАНИЦЫ WEB
        /// <summary>
        /// Событие загрузки страницы.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // No caching, so each opening of the pop-up builds a fresh page.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // On postback everything below is skipped, including Ajax registration and the cache
            // write, so the "usrlu" object stored on first load stays in use.
            if (IsPostBack)
                return;

            Logger.Info("Открываем форму сортировки, итогов, поиска");
            
            // Регистрация внутренних методов класса для их вызова на клиенте
            AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsRefEditUtils));

            // Кешируем редактор
            UserSettingsRefLogic reflu = new UserSettingsRefLogic();

            // A missing or unknown mode matches no case below, so no panel's display style is set.
            string typeW = Request.QueryString["mode"];

            // Each handler ends with return false to cancel the submit, leaving all actions to
            // client script.
            exButton.Attributes["onclick"] = "ExecSort();return false;";
            quitSort.Attributes["onclick"] = "CloseSort();return false;";
            resetButton.Attributes["onclick"] = "ResetSearch();return false;";
            searchButton.Attributes["onclick"] = "SearchValue();return false;";
            selectButton.Attributes["onclick"] = "SelectValue();return false;";
            quitSearch.Attributes["onclick"] = "window.close();return false;";

            // These controls notify client script on every click, with no server round trip.
            searchPositionList.Attributes["onclick"] = "PositionChange();";
            directionList.Attributes["onclick"] = "DirectionChange();";
            fullCorr.Attributes["onclick"] = "CorrChange();";

            Panel1.Style["LEFT"] = "8px";
            Panel1.Style["TOP"] = "2px";

            // Each row holds five strings. The "---" rows have empty fields and sit between button
            // rows, and each button row pairs an id with a client call such as Up().
            // SimpleMakeToolBar decides how each row is rendered.
            string[][] allS = {
                                  new string[] {"---", "", "", "", ""}, 
                                  new string[] {"BUTTON_UP", "up", "Up();", "Вверх", ""},
                                  new string[] {"BUTTON_DOWN", "down", "Down();", "Вниз", ""}, 
                                  new string[] {"---", "", "", "", ""}, 
                                  new string[] {"BUTTON_RESET", "undo", "ResetSort();", "Сброс настроек", ""}
                              };
            // Builds the sort toolbar inside Panel1.
            UserSettingsCommon.SimpleMakeToolBar(uwt1, allS);

            Panel2.Style["LEFT"] = "8px";
            Panel2.Style["TOP"] = "2px";

            string[][] allT = {
                                  new string[] {"---", "", "", "", ""}, 
                                  new string[] {"BUTTON_PRINT1", "print", "PrintDocuments();", "Печать", ""}, 
                                  new string[] {"---", "", "", "", ""}, 
                                  new string[] {"BUTTON_REFRESH1", "refresh", "RefreshPage(0);", "Обновить", ""}, 
                                  new string[] {"BUTTON_NASTR1", "settings", "MakeSettings();", "Настройка итогов", ""},
                                  new string[] {"BUTTON_RESET1", "undo", "ResetSearch();", "Сброс настроек", ""}
                              };
            // Builds the totals toolbar inside Panel2.
            UserSettingsCommon.SimpleMakeToolBar(uwt2, allT);

            switch (typeW)
            {
                case "sort":
                    Panel1.Style["display"] = "inline";
                    Panel2.Style["display"] = "none";
                    Panel3.Style["display"] = "none";
                    break;

                case "total":
                    Panel2.Style["display"] = "inline";
                    Panel1.Style["display"] = "none";
                    Panel3.Style["display"] = "none";

                    // colcount is required in totals mode; int.Parse throws if it is absent or not
                    // a number.
                    int allCount = int.Parse(Request.QueryString["colcount"]);

                    // Runs allCount + 1 times; colcount=3 adds column_0 through column_3, four
                    // columns in all.
                    for (int i = 0; i < allCount + 1; i++)
                        uwg2.Columns.Add(string.Format("column_{0}", i));

                    break;

                case "search":
                    Panel3.Style["display"] = "inline";
                    Panel2.Style["display"] = "none";
                    Panel1.Style["display"] = "none";
                    Panel3.Style["LEFT"] = "8px";
                    Panel3.Style["TOP"] = "5px";

                    Panel4.Visible = true;
                    // Places Panel4 to the right of Panel3: an 8 offset plus Panel3's width plus a
                    // 10 gap, so a width of 400 gives "418". The value is written without a unit
                    // suffix.
                    Panel4.Style["LEFT"] = (8 + Panel3.Width.Value + 10).ToString();
                    Panel4.Style["TOP"] = "5px";

                    // Gives the second column of the search grid a choice between the = and <>
                    // comparison operators, each with the same text and value.
                    uwg3.Bands[0].Columns[1].ValueList.ValueListItems.Add("=", "=");
                    uwg3.Bands[0].Columns[1].ValueList.ValueListItems.Add("<>", "<>");
                    break;
            }

            // Written after the switch on every first load, so a new instance replaces any earlier
            // one under this key.
            WBCache.Set(reflu, "usrlu");
        }
		#endregion
		#region WEB ФОРМА ДИЗАЙНЕРА

        ///<summary>
        ///Требуемый метод поддержки конструктора - не изменяйте 
        ///содержимое данного метода с помощью редактора кода.
        ///</summary>
        override protected void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so anything it wires up exists when the
            // Init event is raised. The method body is currently empty.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Инициализация компонентов конструктора.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
		#region ПУБЛИЧНЫЕ МЕТОДЫ КЛАССА
        /// <summary>
        /// Устанавливает параметры печати итогов.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void SetTotalPrintParams(string[] allTotalData)
        {
            // Called from client script through AjaxPro with the totals grid data.
            Logger.Debug("Задаем параметры печати итогов");

            // The as cast yields null if the key is missing or holds another type, and then the
            // ConvertReferStruct call throws NullReferenceException.
            UserSettingsRefLogic reflu = WBCache.Get("usrlu") as UserSettingsRefLogic;
            // Stores the converted data under "printData", overwriting any earlier value.
            WBCache.Set(reflu.ConvertReferStruct(allTotalData), "printData");
        }

        #endregion

        #region ВЫЧИСЛЯЕМЫЕ СВОЙСТВА СТРАНИЦЫ

        /// <summary>
        /// Ссылка на профиль текущего пользователя
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            // Typed view of Context.Profile; the cast throws InvalidCastException if the profile
            // is of another type.
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        /// <summary>
        /// Ссылка на приложение
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            // Typed view of the running application object; the cast fails if the application
            // class is not ASP.global_asax.
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

        #endregion
    }
}
