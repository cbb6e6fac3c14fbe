/*
 * Edits a user's row-format settings, which are built from a condition tree with field, comparison
 * and value inputs. On the first request only, Page_Load builds the toolbar, hides two panels and
 * binds the controls to client script functions. It also stores a new UserSettingsFmtLogic and the
 * dc, pc and uid query values in WBCache. The AJAX methods GetStrFormat, SaveFmtQuery and
 * SaveFmtPrim read those cached entries and pass the work to UserSettingsFmtLogic, so that first
 * Page_Load must have run before they are called. If setup fails, an error marker is placed in a
 * hidden field for client script to detect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebToolbar;
using AjaxPro;

namespace WebBudget
{
	public class UserSettingsFmtEdit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button executeButton;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.RadioButton RadioButtonNOT;
		protected System.Web.UI.WebControls.RadioButton RadioButtonAND;
		protected System.Web.UI.WebControls.RadioButton RadioButtonOR;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree uwTree;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList fieldDropDown;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.DropDownList compareDropDown;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox valueTextBox;
		protected System.Web.UI.WebControls.Panel Panel3;
		protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox fieldTextBox;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Button saveButton;
		protected System.Web.UI.WebControls.Button quitButton;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenError;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		#region Код, генерируемый конструктором Web Form
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Этот вызов является обязательным для конструктора веб-форм ASP.NET.
			//
			InitializeComponent();
			// InitializeComponent is empty, so this override only forwards to the base page
			// initialisation.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Требуемый метод для поддержки конструктора; не используйте
		/// модификатор кода для изменения содержимого этого метода.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			// Postbacks return here, so AJAX registration, toolbar building and cache setup happen
			// only on the initial GET.
			if(IsPostBack)
				return;

			Logger.Debug("Открытие формы редактирования формата строки");
			try
			{
				//Инициализация AJAX
				AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsFmtEdit));

				// Each toolbar row has five entries, and rows starting with "---" leave the rest
				// empty. In the other rows, the third entry is the client script run for that
				// button, for example NewStrFormat();.
				string [][] sections = new string[][] {
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_NEW_EXPAND", "new", "NewStrFormat();", "Добавить формат строки", ""},
					new string[] {"BUTTON_EDIT", "edit", "EditStrFormat();", "Открыть формат строки", ""},
					new string[] {"BUTTON_DELETE", "delete", "DeleteInPage();", "Удалить", ""},
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_ADD_LINE", "add_element", "AddElement();", "Добавить элемент условия", ""},
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_COPY", "copy", "CopyElem();", "Копировать", ""},
					new string[] {"BUTTON_PASTE", "paste", "PasteElem();", "Вставить", ""},
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_SQUERY", "squery", "SelectQuery();", "Выбор запроса", ""},
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_IN_EOD", "import", "UploadDocuments();", "Передача настроек", ""},
					new string[] {"---", "", "", "", ""},
					new string[] {"BUTTON_EXIT", "exit", "QuitPress();", "Выход", ""}
				};
				UserSettingsCommon.SimpleMakeToolBar(uwt, sections);

				// Both panels are rendered with display:none and start out invisible.
				Panel2.Style["display"] = "none";
				Panel3.Style["display"] = "none";

				uwTree.Attributes["onblur"] = "BlurTree();";
				executeButton.Attributes["onclick"] = "ExecuteData();return false;";
				saveButton.Attributes["onclick"] = "SaveData();return false;";
				quitButton.Attributes["onclick"] = "QuitPress();return false;";

				// Событие RadioButtonClick
				RadioButtonNOT.Attributes["onclick"] = "RadioClick(this);";
				RadioButtonOR.Attributes["onclick"] = "RadioClick(this);";
				RadioButtonAND.Attributes["onclick"] = "RadioClick(this);";

				//События на изменения значения контролов
				fieldTextBox.Attributes["onkeyup"] = "FieldNameChanging();";
				fieldDropDown.Attributes["onchange"] = "ConditionFieldChange();";
				compareDropDown.Attributes["onchange"] = "ConditionOperChange();";
				valueTextBox.Attributes["onchange"] = "ConditionValueChange();";
				// Hooking both onchange and onkeyup makes ConditionValueChange run on each
				// keystroke as well as when the value is committed.
				valueTextBox.Attributes["onkeyup"] = "ConditionValueChange();";
				valueTextBox.Attributes["ondblclick"] = "DictOpen();return false;";
			
				// These entries are the shared state for the AJAX methods below. A missing dc, pc
				// or uid query parameter is stored as null.
				WBCache.Set(new UserSettingsFmtLogic(), "usfl");
				WBCache.Set(Request.QueryString["dc"], "docCode");
				WBCache.Set(Request.QueryString["pc"], "propCode");
				WBCache.Set(Request.QueryString["uid"], "uid");
			}
			catch(Exception ex)
			{
				Logger.Error("Ошибка открытия формы настроек формата строки", ex);
				// Client script receives this marker in the hidden field instead of an exception.
				hiddenError.Value = "$_ERROR_$";
			}
		}


		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string [][][] GetStrFormat()
		{
			UserSettingsFmtLogic usfl = WBCache.Get("usfl") as UserSettingsFmtLogic;
			string docCode = WBCache.Get("docCode").ToString();
			string propCode = WBCache.Get("propCode").ToString();
			string uid = WBCache.Get("uid").ToString();

			Logger.Debug(string.Format("Получение формата строки для docCode={0},propCode={1}uid={2}",docCode,propCode,uid));
			// Returns the three-level string array built by UserSettingsFmtLogic.GetFmtData for
			// the cached document, property and user.
			return usfl.GetFmtData(docCode, propCode, uid);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public bool SaveFmtQuery(string queryId)
		{
			// The document schema for the cached docCode is removed through UserSettingsCommon
			// before the new query id is saved.
			UserSettingsCommon.RemoveDocumentSchema(WBCache.Get("docCode") as string);

			UserSettingsFmtLogic usfl = WBCache.Get("usfl") as UserSettingsFmtLogic;
			string docCode = WBCache.Get("docCode").ToString();
			string uid = WBCache.Get("uid").ToString();

			Logger.Debug(string.Format("Сохранение запроса построения формата строки для docCode={0},uid={2}, queryId={1}",docCode,queryId,uid));
			// propCode is not used here; the query id is tied only to the document code and user.
			return usfl.SetFmtQueryId(docCode, queryId, uid);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public bool SaveFmtPrim(string displayStr,
			string fieldFormatStr, string treeFormatStr)
		{
			UserSettingsFmtLogic usfl = WBCache.Get("usfl") as UserSettingsFmtLogic;
			string docCode = WBCache.Get("docCode").ToString();
			string propCode = WBCache.Get("propCode").ToString();
			string uid = WBCache.Get("uid").ToString();

			Logger.Debug(string.Format("Сохранение формата строки для docCode={0},queryId={1}uid={2}",docCode,propCode,uid));
			// The result is the bool from UserSettingsFmtLogic.SaveFmtPrim, which receives the
			// three format strings along with the cached codes and uid.
			return usfl.SaveFmtPrim(docCode, propCode, displayStr,
				fieldFormatStr, treeFormatStr, uid);
		}

	}
}
