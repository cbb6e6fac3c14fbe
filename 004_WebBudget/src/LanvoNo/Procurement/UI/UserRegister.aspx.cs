/*
 * Runs the self-registration form for suppliers of three kinds: private person, legal entity and
 * individual entrepreneur. Page_Load fills the header and legal-form list, wires the client
 * buttons and falls back to a guest login. ChooseForm then shows the panels that fit the selected
 * kind, and GetSignString builds the string to be signed and keeps it in session. Client script
 * calls the AjaxPro methods to check the captcha, login and INN, to save the registration with
 * SavePost, and to confirm the signature with CheckUserSign. SavePost stores the new user's link
 * in session, and CheckUserSign later relies on it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Globalization;
using System.Web.Util;
using AjaxPro;

using LanvoNo.Procurement.Util;
using LanvoNo.Administration;
using WebBudget;
using LanvoNo.Procurement;
using Microsoft.ApplicationBlocks.Data;

namespace LanvoNo.Procurement.UI
{
  /// <summary>
  /// Страница регистрации
  /// </summary>
  public partial class UserRegister: System.Web.UI.Page
  {
    //код объекта, используемого при работе страницы
    private string objCode = "DICTIONARY_CORR_POST_GZ";

    /// <summary>
    /// Устанавливаем название страницы
    /// </summary>
    private void SetRegInfo()
    {
      // The label text comes entirely from ProcurementUtil.setRegInfo.
      LabelRegInfo.Text = ProcurementUtil.setRegInfo();
    }

    /// <summary>
    /// Инициализация формы
    /// </summary>
    private void InitForm()
    {
      // The page refuses to load without a ref parameter, and the exception stops Page_Load before
      // the guest login further down.
      if (Request.Params["ref"] == null)
      {
        throw new Exception("Некорректные параметры загрузки страницы.");
      }

      ButtonClear.Attributes["onclick"] = "ClearForm();return false;";
      // The selected user kind is written into the client call when the page is rendered; return
      // false stops the browser from posting the form when either button is clicked.
      ButtonSave.Attributes["onclick"] = string.Format("SavePostGz({0});return false;", dropStatus.SelectedItem.Value);

      // Runs on every load, postbacks included, and reads legal forms through the guest connection
      // string.
      FillDdlValue();
    }

    /// <summary>
    /// Возвращает  - использовать ли ключи ЭЦП при регистрации
    /// </summary>
    /// <returns></returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool IsECP()
    {
      // Only the first character of the setting value is tested, so any value starting with '1'
      // turns on signing keys for registration.
      return WebBudget.SqlCommon.GetScalar("select dbo.get_val('NASTR_REG_IS_ECP', 'CASE_VALUE', 1)")[0] == '1' ;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      Response.CacheControl = "no-cache";
      Response.AddHeader("Pragma", "no-cache");
      Response.AddHeader("Cache-Control", "no-cache");

      AjaxPro.Utility.RegisterTypeForAjax(typeof(LanvoNo.Procurement.UI.UserRegister));
      SetRegInfo();
      // InitForm runs before the login check, so the guest login below only happens when the ref
      // parameter is present.
      InitForm();
      // Without a current user name the page logs in as the shared web guest, which gives the AJAX
      // methods and guest connections a user context.
      if (WebBudget.UserID.Current.Name == null)
      {
        LoginManager.Login("web_gz_guest", "GUEST_PASSWORD", "");
      }
    }

    /// <summary>
    /// Отображение формы в зависимости от выбранного типа юзера
    /// </summary>
    private void ChooseForm()
    {
      // Every kind shows panelForm and panelLogin; the cases below only add panels and set the
      // address caption. A text that matches no case leaves the status panel hidden and adds
      // nothing.
      panelStatus.Visible = false;
      panelForm.Visible = true;
      panelLogin.Visible = true;

      // The hidden userType field keeps the value of the chosen kind for client script after the
      // postback.
      userType.Value = dropStatus.SelectedItem.Value;

      // The match is on the visible Russian text of the list item, not on its value, so renaming
      // an item changes which case applies.
      switch (dropStatus.SelectedItem.Text)
      {
        case "Физическое лицо":
          panelPrivate.Visible = true;
          panelForm.Visible = true;

          LabelAdress.Text = "Место жительства";

          smp.Visible = false;
          smp2.Visible = false;
          lbsmp.Visible = false;
          Label1.Visible = false;

          break;

        case "Юридическое лицо":
          PanelMailAdress.Visible = true;
          panelContact.Visible = true;
          panelOrganization.Visible = true;
          panelLegalAdress.Visible = true;

          LabelAdress.Text = "Место нахождения";
          break;

        case "Индивидуальный предприниматель":
          panelPrivate.Visible = true;
          PanelMailAdress.Visible = true;

          LabelAdress.Text = "Место нахождения";
          lbsmp.Visible = true;

          break;
      }
    }


        /// <summary>
    /// Действия при выборе типа пользователя
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ButtonStatus_Click1(object sender, EventArgs e)
    {
      ChooseForm();
    }

    /// <summary>
    /// Полчаем строку для подписи
    /// </summary>
    protected void GetSignString()
    {
      string signStr = null;
      string status = dropStatus.SelectedItem.Text;

      oksmCode.Value = clegaloksm.Text;
      userPwd.Value = textPassword.Text;
      string er;

      // er becomes "1" when either smp or smp2 is checked and "0" when neither is, because smp2 is
      // only looked at when smp is unchecked.
      if (smp.Checked)
      {
        er = "1";
      }
      else
      {
        er = "0";
      }

      if (!smp.Checked)
      {
          if (smp2.Checked)
          {
              er = "1";
          }
          else
          {
              er = "0";
          }
      }

      // Each case builds a pair of arrays of equal length: field values and the IDs of the
      // matching controls, in the same order. er is paired with smp.ID, so the two arrays must
      // stay aligned when fields are added. An unknown kind leaves signStr null.
      switch (status)
      {
        case "Физическое лицо":
          userDoc.Value = "";

          // A private person signs 9 fields; the legal-entity case signs 19 and the entrepreneur
          // case 11, the extra ones being the organisation, mailing address and er fields.
          string[] keysArrPrivate = new string[]{personName.Text, 
                                                           personInn.Text, 
                                                           personPhone.Text, 
                                                           personFax.Text,
                                                           personEMail.Text,
                                                           legalAdrStr.Text,
                                                           clegaloksm.Text,
                                                           doverFIO.Text,
                                                           bankAccount.Text};

          string[] keysArrPrivate2 = new string[] { personName.ID,
                                                    personInn.ID, 
                                                    personPhone.ID, 
                                                    personFax.ID,
                                                    personEMail.ID,
                                                    legalAdrStr.ID,
                                                    clegaloksm.ID, 
                                                    doverFIO.ID,
                                                    bankAccount.ID};

          signStr = ProcurementUtil.GetSignStringFromArr(objCode, keysArrPrivate, keysArrPrivate2);
          break;

        case "Юридическое лицо":
          // The organisation status text is copied into a hidden field for client use; it is not
          // part of the signed values.
          gosState.Value = corgstatus.Text;
          string[] keysArrJur = new string[]{pravForm.Text, 
                                                       orgName.Text, 
                                                       orgShortName.Text, 
                                                       orgINN.Text,
                                                       orgKPP.Text, 
                                                       orgPhone.Text, 
                                                       orgFax.Text, 
                                                       orgEmail.Text, 
                                                       orgBossFIO.Text,
                                                       orgBossPosition.Text, 
                                                       legalAdrStr.Text, 
                                                       mailAdrStr.Text,
                                                       clegaloksm.Text,
                                                       contactFIO.Text,
                                                       contactPhone.Text,
                                                       contactPosition.Text,
                                                       doverFIO.Text,
                                                       er,
                                                       bankAccount.Text};

          string[] keysArrJur2 = new string[] { pravForm.ID,
                                                        orgName.ID,
                                                        orgShortName.ID,
                                                        orgINN.ID,
                                                        orgKPP.ID,
                                                        orgPhone.ID,
                                                        orgFax.ID,
                                                        orgEmail.ID,
                                                        orgBossFIO.ID,
                                                        orgBossPosition.ID,
                                                        legalAdrStr.ID,
                                                        mailAdrStr.ID,
                                                        clegaloksm.ID,
                                                        contactFIO.ID,
                                                        contactPhone.ID,
                                                        contactPosition.ID,
                                                        doverFIO.ID,
                                                        smp.ID,
                                                        bankAccount.ID};

          signStr = ProcurementUtil.GetSignStringFromArr(objCode, keysArrJur, keysArrJur2);
          break;

        case "Индивидуальный предприниматель":
          userDoc.Value = "";

          string[] ipfizKeys = new string[]{personName.Text, 
                                                      personInn.Text, 
                                                      personPhone.Text, 
                                                      personFax.Text,
                                                      personEMail.Text,
                                                      legalAdrStr.Text,
                                                      mailAdrStr.Text,
                                                      clegaloksm.Text,
                                                      doverFIO.Text,
                                                      er,
                                                      bankAccount.Text};


          string[] ipfizKeys2 = new string[] { personName.ID,
                                                     personInn.ID, 
                                                     personPhone.ID,
                                                     personFax.ID,
                                                     personEMail.ID,
                                                     legalAdrStr.ID,
                                                     mailAdrStr.ID,
                                                     clegaloksm.ID,
                                                     doverFIO.ID,
                                                     smp.ID,
                                                     bankAccount.ID};

          signStr = ProcurementUtil.GetSignStringFromArr(objCode, ipfizKeys, ipfizKeys2);
          break;
      }

      // The string is kept in session under signString, where it can be read after this postback;
      // a null is stored when no case matched.
      HttpContext.Current.Session["signString"] = signStr;
    }


    /// <summary>
    /// Заполняем поля ddl значениями
    /// </summary>
    private void FillDdlValue()
    {
      // A null DataSet leaves the list empty. Otherwise each row adds an item whose text is the
      // name column and whose value is the link column.
      DataSet formsDs = SqlCommon.ExecuteDataSet(UserID.Current.GuestConnectionString, "exec dbo.DICT_PRAVFORM_LIST");
      if (formsDs != null)
      {
        int count = formsDs.Tables[0].Rows.Count;

        for (int i = 0; i < count; i++)
        {
          ListItem li = new ListItem(formsDs.Tables[0].Rows[i]["name"].ToString(),
                                     formsDs.Tables[0].Rows[i]["link"].ToString());
          pravForm.Items.Add(li);
        }
      }
    }


    //Удаление пользователя
    public static void DeleteUser(string link)
    {
      // The link is converted to a number before being formatted into the command, so text that is
      // not numeric throws before anything runs.
      SqlCommon.ExecuteNonQuery(UserID.Current.GuestConnectionString, string.Format("GZW_USER_DELETE @nLink = {0}", Convert.ToInt64(link)));
    }

    /// <summary>
    /// Проверка капчи
    /// </summary>
    /// <param name="val">строка с капчей</param>
    /// <returns>Результат проверки (корректный/некорректный)</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool IsCaptchaCorrect(string val)
    {
      // Requires the captcha text to be in session already; the comparison is exact, so case and
      // spaces must match.
      if (Session["CaptchaImageText"].ToString() == val)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Проверка логина
    /// </summary>
    /// <param name="val">Проверяемый логин</param>
    /// <returns>Результат проверки (корректный/некорректный)</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool IsLoginValid(string val)
    {
      // A login counts as valid only when GetLoginInfo returns 0 for it.
      return ((LanvoNo.Procurement.Util.GzwUserManager.GetLoginInfo(val) == 0)? true : false);
    }


    /// <summary>
    /// Проверка инн+имя
    /// </summary>
    /// <param name="inn">Проверяемый инн</param>
    /// <param name="name">Проверяемое имя</param>
    /// <returns>Результат проверки (корректный/некорректный)</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool IsInnNameValid(string inn, string name)
    {
      // Valid only when InnNameExistsGz returns the string "0" for this INN and name pair.
      return ((LanvoNo.Procurement.Util.GzwUserManager.InnNameExistsGz(inn, name) == "0") ? true : false);
    }


    /// <summary>
    /// Проверка инн
    /// </summary>
    /// <param name="inn">Проверяемый инн</param>
    /// <param name="type">Тип пользователя</param>
    /// <returns>Результат проверки (корректный/некорректный)</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public bool IsInnValid(string inn, string type)
    {
      // Valid only when InnExistsGz returns "0" for the INN under the given user kind.
      return ((LanvoNo.Procurement.Util.GzwUserManager.InnExistsGz(inn, type) == "0") ? true : false);
    }
    /// <summary>
    /// Проверка корректности результатов выполнения операции
    /// подписания строки
    /// </summary>
    /// <param name="signString">Строка для подписи</param>
    /// <param name="signValue">Подписанная строка</param>
    /// <param name="keyIP">Ключ подписи</param>
    /// <returns></returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static string IsSignCorrect(string signString, string signValue, string keyIP)
    {
      // Passes the check straight to UserAdministration and returns its answer unchanged.
      return UserAdministration.IsSignCorrect(signString, signValue, keyIP);
    }


    /// <summary>
    /// Выбор базы данных для подключения
    /// </summary>
    /// <param name="path"></param>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void SetBaseUrl(string path)
    {
      // Logs in with the guest account against the given path, which sets the database later calls
      // use.
      LoginManager.Login("guest", "", path);
    }


    /// <summary>
    /// Отметка о необходимости показа файла регистрации
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void SetShowRegisterFile()
    {
      // Only sets the session flag showFile to "1"; the flag is read elsewhere.
      Session["showFile"] = "1";
    }


    /// <summary>
    /// Сохранение данных пользователя
    /// </summary>
    /// <param name="mode">режим сохранения</param>
    /// <param name="login">логин</param>
    /// <param name="pass">пароль</param>
    /// <param name="fio">ФИО</param>
    /// <param name="inn">ИНН</param>
    /// <param name="phone">телефон</param>
    /// <param name="fax">факс</param>
    /// <param name="email">адрес почты</param>
    /// <param name="bankacc">расчетный счет</param>
    /// <param name="adr">адрес</param>
    /// <param name="sname">Сокращенное название организации</param>
    /// <param name="name">Полное название организации</param>
    /// <param name="orgPhone">телефон организации</param>
    /// <param name="orgFax">факс организации</param>
    /// <param name="orgEmail">адрес почты организации</param>
    /// <param name="orgINN">ИНН организации</param>
    /// <param name="orgKPP">КПП</param>
    /// <param name="orgBossFIO">ФИО руководителя</param>
    /// <param name="orgBossPosition">Должность руководителя</param>
    /// <param name="mailAdrStr">Почтовый адрес</param>
    /// <param name="contactFIO">ФИО контактного лица</param>
    /// <param name="contactPosition">Должность контактного лица</param>
    /// <param name="contactPhone">телефон контактного лица</param>
    /// <param name="pravForm">правовая форма</param>
    /// <param name="doverFIO">ФИО лица, имеющего доверенность</param>
    /// <returns></returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static string SavePost(int mode, string login, string pass, string fio, 
                                  string inn, string phone, string fax, string email, 
                                  string bankacc, string adr, string sname,
                                  string name, string orgPhone, string orgFax, string orgEmail, 
                                  string orgINN, string orgKPP, string orgBossFIO, 
                                  string orgBossPosition, string mailAdrStr, string contactFIO, 
                                  string contactPosition, string contactPhone, string pravForm, 
                                  string doverFIO )
    {
      //Определяем тип пользователя (проверка на корректность)
      string postType = "";
      // mode 0, 1 and 2 map to the same texts that ChooseForm and GetSignString use; any other
      // value leaves the type empty and still calls AddUserRegInfo.
      switch (mode)
      {
        case 0:
          postType = "Физическое лицо";
          break;
        case 1:
          postType = "Юридическое лицо";
          break;
        case 2:
          postType = "Индивидуальный предприниматель";
          break;
      }

      string sqlret = ""; //результат выполнения операции
      // Arguments are positional, and the empty strings fill fields this form does not collect, so
      // the order must match AddUserRegInfo exactly. The private person's fio, phone, inn, fax and
      // email come first, followed by the organisation, head, contact, address, proxy holder and
      // bank account fields.
      sqlret = (string)LanvoNo.Procurement.Util.GzwUserManager.AddUserRegInfo(postType, login, pass, "", "",
                                                      fio, phone, inn, fax, email, "", //первый набор полей
                                                      name, sname, "",  //второй набор полей
                                                      pravForm, orgPhone, orgFax, orgINN, orgKPP, "", //третий набор полей
                                                      orgBossPosition, orgBossFIO, "", "", contactFIO, //четвертый набор полей
                                                      contactPosition, contactPhone, "", //пятый набор полей
                                                      "",
                                                      orgEmail, adr, mailAdrStr,
                                                      doverFIO, "", bankacc);
      // The returned link is remembered in session so that CheckUserSign deletes only a user
      // created in this same session.
      HttpContext.Current.Session["regUserLink"] = sqlret;
      return sqlret;
    }


    /// <summary>
    /// Проверка наличия у пользователя подписи
    /// </summary>
    /// <param name="link">link</param>
    /// <returns>1 - подпись есть,
    /// 0 - подписи нет</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static string CheckUserSign(string link)
    {
      string postStatus;

      // gzw_presence_eds returning "1" means the user has a signature, and the link itself is
      // returned. For example, link 42 with a signature gives "42", and without one gives "del".
      if (SqlCommon.GetScalar(string.Format("SELECT dbo.gzw_presence_eds({0})", Convert.ToInt64(link)), UserID.Current.GuestConnectionString) == "1")
      {
        postStatus = link;
      }
      else
      {
        postStatus = "del";
        // A user without a signature is removed only when the link equals the one SavePost stored
        // in this session; any other link just gets "del".
        if (link == (string)HttpContext.Current.Session["regUserLink"])
        {
          DeleteUser(link);
        }
      }

      return postStatus;
    }

    /// <summary>
    /// Получение link'а документа по link'у поставщика
    /// </summary>
    /// <param name="link">корреспондент, по которому ищется документ</param>
    /// <returns></returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static string GetDocLink(string link)
    {
      // Finds the parent LINK_UP of the Object_Credit row whose corr is this supplier and whose
      // object is the DOCUMENTS_GZW_CORR_FILES object. The link is converted to a number first,
      // and whatever GetScalar returns is passed back as is.
      return SqlCommon.GetScalar(string.Format("SELECT oc.[LINK_UP] FROM object_credit oc WHERE oc.[corr] = {0} " +
                                               "AND oc.[object] = oc.[object_dict] AND oc.[object] = (SELECT dbo.obj_id('DOCUMENTS_GZW_CORR_FILES'))", 
                                               Convert.ToInt64(link)));
    }
	}
}
