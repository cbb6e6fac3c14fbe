/*
 * Server side of the page that edits an operation automat for one document. Page_Load reads the
 * document and property codes from the query string and, on postback, may import an automat script
 * posted through the file control. It then builds a new UserSettingsOperLogic, lets it fill the
 * tree and the variable list, and stores it with export paths and both codes in WBCache. The
 * AjaxPro methods below are called from browser script and work only on those cached entries: each
 * fetches the object under "usol" and forwards to it. The methods that change the automat first
 * pass the cached document code to UserSettingsCommon.RemoveDocumentSchema, so Page_Load has to
 * have filled WBCache before any of these calls.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;
using AjaxPro;
using System.IO;


namespace WebBudget
{
	/// <summary>
	/// Страница настройки автомата операций
	/// </summary>
    public class UserSettingsOperEdit : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.TextBox searchValue;
        protected System.Web.UI.WebControls.Button upSearchButton;
        protected System.Web.UI.WebControls.Button downSearchButton;
        protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree operTree;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.DropDownList variableDL;
        protected System.Web.UI.WebControls.DropDownList operDL;
        protected System.Web.UI.WebControls.TextBox valueBox;
        protected System.Web.UI.WebControls.Button dictButton;
        protected System.Web.UI.WebControls.DropDownList ddList;
        /// <summary>
        /// Hidden inputs carry values to browser script: hiddenFormat gets the third string
        /// returned by GetOperData and hiddenAdmin the admin flag.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenFormat;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenAdmin;
        protected System.Web.UI.HtmlControls.HtmlInputFile fileControl;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Button importButton;
        /// <summary>
        /// hiddenValue works in both directions. The browser posts a command in it, and the server
        /// writes back a status marker such as "$_IMPORTSUCCESS_$", "$_IMPORTERROR_$" or an
        /// "$_ERROR_$@" message.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenValue;
        protected System.Web.UI.WebControls.Panel importPanel;
        protected System.Web.UI.WebControls.Label dictValue;
        protected System.Web.UI.WebControls.Button sqlGenButton;
        protected System.Web.UI.WebControls.Button applyButton;
        protected System.Web.UI.WebControls.Button saveButton;
        protected System.Web.UI.WebControls.Button exitButton;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Hides the inherited member with a cast of Context.Profile to DefaultProfile, which
        /// throws InvalidCastException for another profile type.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        /// <summary>
        /// Context.ApplicationInstance cast to the compiled ASP.global_asax type.
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }

        /// <summary>
        /// Runs on first visit and on every postback. The only postback action is the import, after
        /// which the page is rebuilt the same way as on a first visit, unless the import fails.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Declared outside the try so the catch can name both codes in its log text; each is
            // null when its query parameter is missing.
            string documentCode = "", operPropCode = "";

            try
            {

                //Получаем документный и свойственный классы
                documentCode = Request.QueryString["dc"];
                operPropCode = Request.QueryString["pc"];

                // Registered on each load so the rendered page gets the AjaxPro client proxy
                // through which browser script calls the [AjaxMethod] members below.
                AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsOperEdit));

                if (IsPostBack)
                {
                    // On postback the toolbar is emptied so the rebuild further down starts from
                    // no buttons.
                    Logger.Info("Обновляем форму настройки полей формата строки");

                    //Чистим панель
                    uwt1.Items.Clear();

                    //При обновлении формы идет импорт скриптов

                    char[] cc = {'@'};
                    // The browser packs a command and its argument separated by '@': "IMPORT@true"
                    // gives values[0] = "IMPORT" and values[1] = "true". Without an '@' there is
                    // no values[1], and reading it below throws into the catch, which reports an
                    // error.
                    string[] values = hiddenValue.Value.Split(cc);

                    //Производим замену автомата_______________________
                    if (values[0] == "IMPORT" && fileControl.PostedFile.FileName != "")
                    {
                        // Reached only when the command is IMPORT and a file was chosen; the
                        // current tree nodes are removed before the script is read.
                        Logger.Info("Выполняем импорт автомата");

                        //Удаляем старые
                        operTree.Nodes.Clear();

                        // The whole uploaded file becomes one string, decoded by StreamReader's
                        // default UTF-8 with byte-order-mark detection.
                        StreamReader sr = new StreamReader(fileControl.PostedFile.InputStream);
                        string autoScript = sr.ReadToEnd();
                        fileControl.PostedFile.InputStream.Close();
                        // Any second value other than the exact text "true" counts as false.
                        bool changeExist = values[1] == "true";

                        //Производим перестройку
                        UserSettingsOperLogic u1 = WBCache.Get("usol") as UserSettingsOperLogic;
                        // The import goes to the object cached by the previous load, not to the
                        // one built below; the result reaches the browser through hiddenValue.
                        if (u1.ImportAutomat(autoScript, changeExist))
                            hiddenValue.Value = "$_IMPORTSUCCESS_$";
                        else
                        {
                            hiddenValue.Value = "$_IMPORTERROR_$";
                            // On failure the method returns here, so the tree and toolbar stay
                            // empty, no handlers are set and "usol" keeps the previous object.
                            return;
                        }
                    }
                }
                else
                {//При первом посещении формы

                    Logger.Info("Открываем форму настройки автомата");

                }

                //Создаем автомат документа
                UserSettingsOperLogic usol = new UserSettingsOperLogic();

                //Задание скриптов обработчикам
                upSearchButton.Attributes["onclick"] = "Search(true);return false;";
                downSearchButton.Attributes["onclick"] = "Search(false);return false;";
                dictButton.Attributes["onclick"] = "SelectDictValue();return false;";
                applyButton.Attributes["onclick"] = "ExecuteData();return false;";
                saveButton.Attributes["onclick"] = "SaveData();return false;";
                exitButton.Attributes["onclick"] = "ExitPress();return false;";
                operDL.Attributes["onchange"] = "OperDLChanged();";
                variableDL.Attributes["onchange"] = "VariableDLChanged();";
                valueBox.Attributes["onkeyup"] = "ValueBoxChanged();";
                ddList.Attributes["onchange"] = "DdListChanged();";
                // Choosing a file only runs FileControlChange in the browser; the file reaches the
                // server with the postback handled above.
                fileControl.Attributes["onchange"] = "FileControlChange();";
                // sqlGenButton runs ReBuildAutomat in the browser and is shown only to system
                // administrators further down. In the toolbar rows that follow, "---" rows carry
                // no script, and only the collapse row fills the last column, with
                // REFRESH_SUBMENU.
                sqlGenButton.Attributes["onclick"] = "ReBuildAutomat();return false;";

                //Добавляем кнопки на панель
                string[][] buttons = {
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_NEW","new","NewDocument();", "Добавить операцию", ""},
                                         new string[]{"BUTTON_DELETE","delete","DeleteInPage();", "Удалить операцию", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_REL_ADD","rel_add","Rel_add();", "Добавить элемент условия", ""},
                                         new string[]{"BUTTON_DICT_EDIT","dict_edit","DictEdit();", "Изменить элемент условия", ""},
                                         new string[]{"BUTTON_REL_DEL","rel_del","Rel_del();", "Удалить элемент условия", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_CUT","cut","CutElem();", "Вырезать условие", ""},
                                         new string[]{"BUTTON_COPY","copy","CopyElem();", "Копировать условие", ""},
                                         new string[]{"BUTTON_PASTE","paste","PasteElem();", "Вставить условие", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_OUT_EOD","export","UnLoadTXT();", "Экспорт", ""},
                                         new string[]{"BUTTON_IN_EOD","import","UploadDocuments();", "Импорт", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_SAVE","save","SaveData();", "Сохранить", ""},
                                         new string[]{"BUTTON_PRINT","print","PrintDocuments();", "Печать", ""},
                                         new string[]{"BUTTON_ED_CONTROL","control","AutomatControl();", "Контроль автомата", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_REFRESH","refresh","RefreshPage(0);", "Обновить", ""},
                                         new string[]{"BUTTON_COLLAPSE","","CollapseAll();", "Свернуть все", "REFRESH_SUBMENU"},
                                         new string[]{"BUTTON_DOWN","down","Down();", "Вниз", ""},
                                         new string[]{"BUTTON_UP","up","Up();", "Вверх", ""},
                                         new string[]{"---","","","",""},
                                         new string[]{"BUTTON_EXIT","exit","window.close();", "Выход", ""}
                                     };
                //Создавем его
                UserSettingsCommon.SimpleMakeToolBar(uwt1, buttons);

                //Заполняем скрипт заполнения выпадающих списков операции и переменной
                string[] retval = usol.GetOperData(operTree, variableDL, documentCode, operPropCode);

                //Проверяем является ли админом
                sqlGenButton.Visible = usol.IsSysAdmin();
                // With Visible false the button is not rendered, so the same flag is also sent as
                // "True" or "False" (bool.ToString) for script to read.
                hiddenAdmin.Value = sqlGenButton.Visible.ToString();

                //Заполняем скрипт!
                dictValue.Text = retval[1];

                //Прячем значение
                dictValue.Style["display"] = "none";
                // retval comes from GetOperData, which is handed the tree and the variable list to
                // fill. Its second string goes, hidden, into dictValue and its third into
                // hiddenFormat.
                hiddenFormat.Value = retval[2];
                ddList.Style["display"] = "none";

                //Отправляем объект в кэш!
                WBCache.Set(usol, "usol");
                //Устанавливаем пути
                WBCache.Set(PathProvider.TempFolder + "\\operation_export\\" + UserID.Current.Name, "PhysPathOper");
                // Keeps the full request URL, query string included, up to its last '/', dropping
                // the page name. UrlOper then points at the web folder operation_export/<user>
                // under TempFolderWithoutPath, the counterpart of PhysPathOper on disk, so
                // ExportOperations can write to one and hand out the other.
                string fUrl = Request.Url.ToString().Substring(0, Request.Url.ToString().LastIndexOf("/"));
                WBCache.Set(fUrl + "/" + PathProvider.TempFolderWithoutPath + "/operation_export/" + UserID.Current.Name, "UrlOper");
                // The file control is cached too, along with the two query codes: SaveAutomatValue
                // reads operPropCode and the editing methods read documentCode.
                WBCache.Set(fileControl, "FileControlOper");
                WBCache.Set(operPropCode, "operPropCode");
                WBCache.Set(documentCode, "documentCode");
            }
            catch (Exception ex)
            {
                // Any failure while building lands here, and the cache entries are then not
                // refreshed. The log text tells first load from postback, and the browser gets
                // "$_ERROR_$@" plus a message in the same '@'-separated form used for incoming
                // commands.
                if (IsPostBack)
                    Logger.Error("Ошибка обновления автомата операций [" + documentCode + ", " + operPropCode + "]", ex);
                else
                    Logger.Error("Ошибка создания автомата операций [" + documentCode + ", " + operPropCode + "]", ex);
                hiddenValue.Value = "$_ERROR_$@" + "Ошибка построения автомата";
            }
        }

        /// <summary>
        /// AjaxPro exposes this method to browser script, with read and write session state during
        /// the call. If the "usol" lookup yields anything but a UserSettingsOperLogic, the as cast
        /// gives null and the call throws NullReferenceException; the same holds for each method
        /// below.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string GetConditionType(string elemLink)
        {
            Logger.Debug(string.Format("Получаем тип условия link={0}", elemLink));
            UserSettingsOperLogic u1 = WBCache.Get("usol") as UserSettingsOperLogic;
            return u1.GetOperElementType(elemLink);
        }

        /// <summary>
        /// Lookups such as this one leave the document schema alone; only the methods that change
        /// the automat call RemoveDocumentSchema.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string[] GetConditionValue(string closeData)
        {
            Logger.Debug(string.Format("Получаем значение условия по CloseCode={0}", closeData));
            UserSettingsOperLogic u1 = WBCache.Get("usol") as UserSettingsOperLogic;
            return u1.GetOperConditionValue(closeData);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string[] GetOperCheckedCodes(string link)
        {
            Logger.Debug(string.Format("Получаем выделенные значения элемента link={0}", link));
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.GetSubOperationCheckedCodes(link);
        }

        /// <summary>
        /// The property code is taken from the cache rather than from the caller, so the value is
        /// saved under the pc of the last page load.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool SaveAutomatValue(string automatValue)
        {
            Logger.Debug("Сохраняем значение автомата");
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);

            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            string operPropCode = WBCache.Get("operPropCode") as string;

            return usol.SaveAutomatValue(operPropCode, automatValue);
        }

        /// <summary>
        /// Each editing method keeps the same order: RemoveDocumentSchema with the cached document
        /// code, then the matching UserSettingsOperLogic call, whose result is returned unchanged.
        /// Inserts return a string and updates and deletes return a bool.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string OperationInsert(string opOrder, string opCode)
        {
            Logger.Debug(string.Format("Вставка операции opCode={0}", opCode));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.OperInsert(opOrder, opCode);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool OperationDelete(string opLink, string opOrder)
        {
            Logger.Debug(string.Format("Удаляем операцию oid={0} opOrder={1}", opLink, opOrder));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);

            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.OperDelete(opLink, opOrder);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool ItemDelete(string iLink)
        {
            Logger.Debug(string.Format("Удаляем элемент oid={0}", iLink));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.ItemCascadeDelete(iLink);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string FunctionInsert(string funcType, string parentLink, string[] childData)
        {
            Logger.Debug(string.Format("Вставка функции parentLink{0}", parentLink));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);

            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.FuncInsert(funcType, parentLink, childData);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool FunctionUpdate(string oid, string funcType, string parentLink)
        {
            Logger.Debug(string.Format("Обновляем значение функции oid={0}parentLink{1}", oid, parentLink));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);

            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.FuncUpdate(oid, funcType, parentLink);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string ConditionInsert(string[] condValues, string[] checks, string parentLink)
        {
            Logger.Debug(string.Format("Вставка условия parentLink{0}", parentLink));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.CondInsert(condValues, checks, parentLink);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool ConditionUpdate(string oid, string[] condValues, string[] checks, string parentLink)
        {
            Logger.Debug(string.Format("Обновляем значение условия oid={0}parentLink{1}", oid, parentLink));
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.CondUpdate(oid, condValues, checks, parentLink);
        }

        /// <summary>
        /// Builds the print structure from tree data sent by the browser and stores it under
        /// "printData"; nothing is returned and the schema is not touched.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void SetAutoPrintParams(string[] allTreeData)
        {
            Logger.Debug("Подготавливаем данные для печати");
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            WBCache.Set(usol.GenerateAutomatStruct(allTreeData), "printData");
        }

        /// <summary>
        /// Returns either the URL of the written file or the marker "$EXPORT_ERROR$". The logic
        /// object uses the same marker, so its own failure and any exception here reach the browser
        /// as one value.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string ExportOperations(string[] operLinks, bool allExport)
        {
            Logger.Debug("Экспортируем указанные операции");

            // The file name is fixed, so each export overwrites the previous one in the user's
            // export folder.
            string expFile = "operExport.sql";
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            string retval;
            try
            {
                retval = usol.ExportOperations(operLinks, allExport);
                if (retval != "$EXPORT_ERROR$")
                {
                    string physPath = WBCache.Get("PhysPathOper").ToString();
                    // The per-user folder is created on the first export.
                    if (!Directory.Exists(physPath))
                        Directory.CreateDirectory(physPath);
                    physPath += "\\" + expFile;
                    StreamWriter expStream = System.IO.File.CreateText(physPath);
                    expStream.Write(retval);
                    expStream.Close();
                    // On success retval changes from the exported script text to the download URL
                    // built from UrlOper.
                    retval = WBCache.Get("UrlOper") + "/" + expFile;

                    WBCache.Set(physPath, "ExportPath");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка экспорта операций", ex);
                retval = "$EXPORT_ERROR$";
            }
            return retval;
        }

        /// <summary>
        /// Dropping the schema comes first, as in the other editing methods; the work is then
        /// GenerateAutomatSql on the cached object, and the page offers this call only through
        /// sqlGenButton.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public bool ReBuildAutomat()
        {
            Logger.Debug("Генерируем автомат");
            UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("documentCode") as string);
            UserSettingsOperLogic usol = WBCache.Get("usol") as UserSettingsOperLogic;
            return usol.GenerateAutomatSql();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent is empty, so base.OnInit raises Init with no designer setup.
        /// </summary>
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
    }
}
