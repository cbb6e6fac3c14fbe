/*
 * Server side of a settings page that edits row-format fields. On every request it turns off
 * caching, hides two of its panels, attaches browser-script handlers to its buttons, lists, check
 * boxes and text boxes, and builds a toolbar whose buttons also call browser script. The handlers
 * either end in "return false" or only call a script function, so the editing itself runs in the
 * browser. This class has no postback handling, and nothing here checks IsPostBack, so the same
 * wiring is redone on each load.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;


namespace WebBudget
{
	/// <summary>
	/// Страница редактирования полей формата строки
	/// </summary>

	public class UserSettingsFmtEditUtils : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		/// <summary>
		/// Server controls declared in the page markup. ASP.NET binds each protected field to the
		/// control whose ID matches its name, so renaming only one side leaves the field null.
		/// </summary>
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.ListBox selectedListBox;
		protected System.Web.UI.WebControls.Button AddButton;
		protected System.Web.UI.WebControls.ListBox allListBox;
		protected System.Web.UI.WebControls.Button RemoveButton;
		protected System.Web.UI.WebControls.CheckBox checkBox1;
		protected System.Web.UI.WebControls.CheckBox checkBox2;
		protected System.Web.UI.WebControls.CheckBox checkBox3;
		protected System.Web.UI.WebControls.CheckBox checkBox4;

		protected System.Web.UI.WebControls.CheckBox checkBox5;
		protected System.Web.UI.WebControls.CheckBox checkBox6;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox fieldPrefix;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.TextBox fieldPostfix;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Button executeButton;
		protected System.Web.UI.WebControls.Button saveButton;
		protected System.Web.UI.WebControls.Button quitButton;
		protected System.Web.UI.WebControls.Label Label22;
		protected System.Web.UI.WebControls.TextBox stringDividerBox;
		protected System.Web.UI.WebControls.Label Label21;
		protected System.Web.UI.WebControls.TextBox stringPrefixBox;
		protected System.Web.UI.WebControls.Label Label20;
		protected System.Web.UI.WebControls.TextBox stringPostfixBox;
		protected System.Web.UI.WebControls.Label Label19;
		protected System.Web.UI.WebControls.TextBox groupPrefixBox;
		protected System.Web.UI.WebControls.Label Label18;
		protected System.Web.UI.WebControls.TextBox groupPostfixBox;
		protected System.Web.UI.WebControls.RadioButton innTextBoxRadio;
		protected System.Web.UI.WebControls.TextBox innTextBox;
		protected System.Web.UI.WebControls.RadioButton innDropDownRadio;

		protected System.Web.UI.WebControls.DropDownList innDropDown;
		protected System.Web.UI.WebControls.Panel Panel4;
		protected System.Web.UI.WebControls.RadioButton kppuTextBoxRadio;
		protected System.Web.UI.WebControls.RadioButton kppuDropDownRadio;
		protected System.Web.UI.WebControls.TextBox kppuTextBox;
		protected System.Web.UI.WebControls.DropDownList kppuDropDown;
		protected System.Web.UI.WebControls.Panel Panel5;
		protected System.Web.UI.WebControls.CheckBox divideCheck;
		protected System.Web.UI.WebControls.Panel Panel6;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar uwt;
		protected System.Web.UI.WebControls.Button fieldButton;
		protected System.Web.UI.WebControls.Button propButton;
		protected System.Web.UI.WebControls.Button helpButton;
		protected System.Web.UI.WebControls.Panel Panel3;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected System.Web.UI.WebControls.TextBox TextBox3;

        /// <summary>
        /// Hides the inherited member with a cast of Context.Profile to DefaultProfile; the cast
        /// throws InvalidCastException if the context carries another profile type.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        /// <summary>
        /// Same pattern for the application object: Context.ApplicationInstance is cast to the
        /// compiled ASP.global_asax type.
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }

        /// <summary>
        /// Sets up the browser-side behaviour in a fixed order: caching, panel visibility, event
        /// handlers, then the toolbar. UserSettingsCommon.SimpleMakeToolBar builds the toolbar from
        /// rows that each hold a key, a short name, a script call and a caption, and rows starting
        /// with "---" carry no script.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // No-cache stops the browser from showing a stored copy, so each visit fetches the
            // page again with its handlers.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			Logger.Info("Открываем форму настройки полей FMT_PRIM");

            //Задание стилей и скриптов
            Panel2.Style["display"]		= "none";
            // Panel1 is left visible while Panel2 and Panel3 start hidden through inline CSS, so
            // only the first panel shows until SetActivePanel switches them in the browser.
            Panel3.Style["display"]		= "none";

            // Returning false from onclick cancels the button's default submit, so the three
            // buttons pass 1, 2 or 3 to SetActivePanel without a round trip.
            fieldButton.Attributes["onclick"]		= "SetActivePanel(1);return false;";
            propButton.Attributes["onclick"]		= "SetActivePanel(2);return false;";
            helpButton.Attributes["onclick"]		= "SetActivePanel(3);return false;";

            selectedListBox.Attributes["onchange"]	= "FieldSelect();return false;";

            // Each radio passes a mode, "1" for the text box or "2" for the drop-down, together
            // with the current value of the matching control.
            innTextBoxRadio.Attributes["onclick"]	= "SetActiveInn(\"1\",innTextBox.value);";
            innDropDownRadio.Attributes["onclick"]	= "SetActiveInn(\"2\",innDropDown.value);";
            kppuTextBoxRadio.Attributes["onclick"]	= "SetActiveKppu(\"1\",kppuTextBox.value);";
            kppuDropDownRadio.Attributes["onclick"]	= "SetActiveKppu(\"2\",kppuDropDown.value);";

            AddButton.Attributes["onclick"]			= "AddField();return false;";
            RemoveButton.Attributes["onclick"]		= "DeleteInPage();return false;";
            quitButton.Attributes["onclick"]		= "QuitPress();return false;";
            saveButton.Attributes["onclick"]		= "SaveData();return false;";
            executeButton.Attributes["onclick"]		= "ExecuteData();return false;";

            // The numbers passed to InvertFlag are 1, 2, 32, 64 and 128, each a single power of
            // two, and 24, which is 8 + 16, two bits in one value.
            checkBox1.Attributes["onclick"]			= "InvertFlag(24);";
            checkBox2.Attributes["onclick"]			= "InvertFlag(1);";
            checkBox3.Attributes["onclick"]			= "InvertFlag(2);";
            checkBox4.Attributes["onclick"]			= "InvertFlag(32);";
            checkBox5.Attributes["onclick"]			= "InvertFlag(64);";
            checkBox6.Attributes["onclick"]			= "InvertFlag(128);";

            // SaveChange gets the control, a group and a slot. Group 0 is used only by the two
            // field boxes (slots 2 and 3), and group 1 by the string, group, inn, kppu and divider
            // settings.
            fieldPrefix.Attributes["onkeyup"]		= "SaveChange(this,0,2)";
            fieldPostfix.Attributes["onkeyup"]		= "SaveChange(this,0,3)";
            stringDividerBox.Attributes["onkeyup"]	= "SaveChange(this,1,0)";
            stringPrefixBox.Attributes["onkeyup"]	= "SaveChange(this,1,1)";
            stringPostfixBox.Attributes["onkeyup"]	= "SaveChange(this,1,2)";
            groupPrefixBox.Attributes["onkeyup"]	= "SaveChange(this,1,3)";
            groupPostfixBox.Attributes["onkeyup"]	= "SaveChange(this,1,4)";
            // The text box and drop-down of each pair share one slot, 6 for inn and 8 for kppu;
            // the drop-downs report through onchange, the text boxes on every key release.
            innTextBox.Attributes["onkeyup"]		= "SaveChange(this,1,6)";
            innDropDown.Attributes["onchange"]		= "SaveChange(this,1,6)";
            kppuTextBox.Attributes["onkeyup"]		= "SaveChange(this,1,8)";
            kppuDropDown.Attributes["onchange"]		= "SaveChange(this,1,8)";
            // The divider check box reports through onchange into slot 9 of group 1.
            divideCheck.Attributes["onchange"]		= "SaveChange(this,1,9)";

            //Добавляем кнопки на панель
            string[][] buttons = {
                                     new string[]{"---","","","","",""},
                                     new string[]{"BUTTON_DELETE","delete","DeleteInPage();", "Удалить поле", ""},
                                     new string[]{"---","","","","",""},
                                     new string[]{"BUTTON_DOWN","down","Down();", "Вниз", ""},
                                     new string[]{"BUTTON_UP","up","Up();", "Вверх", ""},
                                     new string[]{"---","","","","",""},
                                     new string[]{"BUTTON_EXIT","exit", "window.close();", "Выход", ""}
                                 };
            //Создавем его
            UserSettingsCommon.SimpleMakeToolBar(uwt, buttons);
        }

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent is empty, so nothing is attached here before base.OnInit raises the
		/// Init event.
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
