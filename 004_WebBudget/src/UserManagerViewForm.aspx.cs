/*
 * Shows an administrator one registered user's record and exposes AjaxPro endpoints that act on
 * that account. Page_Load runs InitForm, LoadData and FillForm in that order on every request.
 * InitForm reads nlink, type and status from the request, wires the buttons to client script and
 * hides rows by status and type. LoadData loads the record into the shared table field. FillForm
 * copies its first row into Table1 cells and hidden fields and builds the string for the signature
 * check. The static Ajax methods refuse anyone who is not an administrator and otherwise pass the
 * work to UserAdministration.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web.Security;
using Microsoft.ApplicationBlocks.Data;
using Allabex.Core.Functions;
using LanvoNo.Procurement.Util;
using LanvoNo.Administration;


public partial class UserManagerViewForm : System.Web.UI.Page
{
    /// <summary>
    /// Result of the user stored procedure, set by LoadData; FillForm reads only Rows[0], so it
    /// must hold at least one row before FillForm runs.
    /// </summary>
    protected DataTable table;
    private string UserGetProcedure = "GZW_USER_GET";
    /// <summary>
    /// Decides which rows InitForm hides and which cells FillForm fills; a value other than "0",
    /// "1" or "2" matches no case in either switch, so no type-specific row is hidden and none is
    /// filled.
    /// </summary>
    private string type;
    private string user_link;
    /// <summary>
    /// Compared with "0" to "3" in InitForm to pick the status text and which action blocks are
    /// shown.
    /// </summary>
    private string user_status;
    private string pwdMode;   //Mode уже отправленного пользователем пароля
    /// <summary>
    /// Filled by FillForm from PWD_VALUE; btnChangePwd_Click derives both new-password hashes from
    /// it.
    /// </summary>
    private string pwdValue;  //Value уже отправленного пользователем пароля
    private string changePwdMode;
    /// <summary>
    /// A non-empty value makes FillForm show pnlPwdChangeInfo with this text.
    /// </summary>
    private string changePwdDate;

    /// <summary>
    /// The TableRow fields below match rows of Table1, but this code never uses them; it reaches
    /// each row through Table1.Rows at the position given by col_names.
    /// </summary>
    protected HtmlTitle pageTitle;
    protected TableRow reg_data;
    protected Label labelName;
    protected TableRow login;
    protected Label labelMethod;
    protected TableRow date;
    protected Label labelBuyer;
    protected TableRow sost;
    protected TableRow org_data;
    protected TableRow prav_form;
    protected TableRow Name_org;
    protected TableRow name_org_kr;
    protected TableRow status_gos;
    protected TableRow phone_org;
    protected TableRow fax_org;
    protected TableRow email_org;
    protected TableRow inn_org;
    protected TableRow kpp;
    protected TableRow fio_ruk;
    protected TableRow dol_ruk;
    protected TableRow doc;
    protected TableRow tel_ruk;
    protected TableRow info;
    protected TableRow lich_data;
    protected TableRow FIO;
    protected Label labelProdCount;
    protected TableRow inn;
    protected Label labelProdPlace;
    protected TableRow phone;
    protected Label labelProdDate;
    protected TableRow fax;
    protected Label labelLotCount;
    protected TableRow Email;
    protected TableRow pasport;
    protected Label labelRegValue;
    protected TableRow pasport_seria;
    protected Label labelStartValue;
    protected TableRow pasport_number;
    protected Label labelDocumentState;
    protected TableRow date_vydach;
    protected Label labelOperatorInfo;
    protected TableRow kem_vyd;
    protected TableRow reg_adr;
    protected Label labelSiteTimeTable;
    protected TableRow kod_oksm;
    protected TableRow oksm_name;
    protected Label labelClickCount;
    protected TableRow adr;
    protected TableRow Post_adr;
    protected TableRow adr_str;
    protected TableRow kont_face;
    protected TableRow fio_kont;
    protected TableRow dol_kont;
    protected TableRow tel_kont;
    protected TableRow bank_rekv;
    protected TableRow bank;
    protected TableRow rs;
    protected TableRow dopInfo;
    protected TableRow doverInfo;
    protected Table Table1;
    /// <summary>
    /// Its value is embedded in the Show_ecp call that InitForm builds.
    /// </summary>
    protected HtmlInputHidden hihPwdChangeCode;
    /// <summary>
    /// FillForm fills sign, signString, pwd and keyIP from the loaded record; InitForm fills link
    /// and status from the request.
    /// </summary>
    protected HtmlInputHidden sign;
    protected HtmlInputHidden signString;
    protected HtmlInputHidden pwd;
    protected HtmlInputHidden link;
    protected HtmlInputHidden status;
    protected HtmlInputHidden keyIP;
    protected Label pwdChangeInfo;
    protected Button btnShowPwdEcp;
    protected Panel pnlPwdChangeInfo;
    protected TextBox textPassword;
    protected RequiredFieldValidator requiredPassword;
    protected RegularExpressionValidator pwdMask;
    protected TextBox textPasswordConfirm;
    protected CompareValidator comparePasswords;
    protected Panel pwdChange;
    protected Button btnSetLogin;
    protected HtmlGenericControl nonregister;
    protected Button btnSetProblem;
    protected HtmlGenericControl noncorrect;
    protected Button btnDeleteUser;
    protected HtmlGenericControl delete;
    protected Button btnStopRegister;
    protected HtmlGenericControl stopregister;
    protected Button btnStartRegister;
    protected HtmlGenericControl startregister;
    protected Button btnSentMailReg;
    protected HtmlGenericControl sentRegMail;
    protected Button btnChangePwd;
    protected HtmlForm formRegisterview;

    /// <summary>
    /// Each member's ordinal is used as an index into Table1.Rows, so the order here must match the
    /// row order of Table1 exactly; for example sost is 3, so the status text goes to
    /// Table1.Rows[3].Cells[1]. Adding or moving a row without updating this list shifts every
    /// later index.
    /// </summary>
    private enum col_names { reg_data, login, date, sost, org_data, prav_form, Name_org, name_org_kr, status_gos, phone_org, fax_org, email_org,
					inn_org, kpp, fio_ruk, dol_ruk, doc, tel_ruk, info, lich_data, FIO, inn, phone, fax, Email, pasport, pasport_seria, pasport_number,
                    date_vydach, kem_vyd, reg_adr, kod_oksm, oksm_name, adr, Post_adr, adr_str, kont_face, fio_kont, dol_kont, tel_kont, bank_rekv, bank, rs, dopInfo, doverInfo };

    public UserManagerViewForm()
    {
    }

    /// <summary>
    /// Depends on InitForm having set user_link, and must finish before FillForm, which reads the
    /// table it stores.
    /// </summary>
    protected void LoadData()
    {
        SqlParameter param = new SqlParameter("@nLink", SqlDbType.Int);
        param.Value = user_link;

        DataSet ds = null;
        try
        {
            ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.StoredProcedure,
                                    UserGetProcedure, 1000, param);
            // Only the first result set is kept; if it has no rows, the later Rows[0] access in
            // FillForm throws.
            table = ds.Tables[0];
        }
        catch (SqlException sqlE)
        {
            // The procedure name, message and line are appended to HelpLink, which starts as null
            // and becomes the formatted text. The same exception is then thrown again to the
            // caller.
            sqlE.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]",
                sqlE.Procedure, sqlE.Message, sqlE.LineNumber);
            throw sqlE;
        }
        catch (Exception e)
        {
            // Any other failure gets a short Russian note appended to HelpLink and is thrown
            // again.
            e.HelpLink += "Ошибка при загрузке формы ";
            throw e;
        }
    }

    /// <summary>
    /// Must run before LoadData, since it sets user_link. Request.Params looks in the query string,
    /// form, cookies and server variables for each name.
    /// </summary>
    protected void InitForm()
    {
        user_link = Request.Params["nlink"];
        link.Value = user_link;
        type = Request.Params["type"];   //0-ФЛ, 1-ИП, 2-ЮЛ
        user_status = Request.Params["status"];
        status.Value = user_status;

        // Each handler ends with return false, which cancels the button's own postback, so the
        // action runs only in the named client function.
        btnSetLogin.Attributes["onclick"] = "AddUserAccount1();return false;";
        btnSetProblem.Attributes["onclick"] = "AddUserProblem_v();return false;";
        btnDeleteUser.Attributes["onclick"] = "DeleteUser_v();return false;";
        btnStopRegister.Attributes["onclick"] = "StopUserRegister_v();return false;";
        btnStartRegister.Attributes["onclick"] = "StartUserRegister_v();return false;";

        // The link is inserted without quotes, so it becomes a numeric argument: nlink 42 gives
        // "SendMail_v(42);return false".
        btnSentMailReg.Attributes["onclick"] = String.Format("SendMail_v({0});return false", link.Value);
        // Here the link and the change code are quoted strings: nlink 42 with code c gives
        // "Show_ecp('42','0','c');return false".
        btnShowPwdEcp.Attributes["onclick"] = String.Format("Show_ecp('{0}','0','{1}');return false", link.Value, hihPwdChangeCode.Value);
        btnChangePwd.Attributes["onclick"] = "SetUserFormChange();return false;";

        // Both blocks start hidden; status "2" then shows stopregister and status "3" shows
        // startregister.
        startregister.Style.Value = "display:none";
        stopregister.Style.Value = "display:none";

        // A missing nlink stops the request here, before any status or type handling and before
        // LoadData runs.
        if (user_link == null)
        {
            throw new Exception("Некорректные параметры загрузки страницы.");         
        }
        
        // The four status checks are separate ifs, but only one can match a given string. Any
        // other value leaves the sost cell and all action blocks as the markup sets them.
        if (user_status == "0")   //не заведенная учетная запись
        {
            Table1.Rows[Convert.ToInt32(col_names.sost)].Cells[1].Text = "Учетная запись не заведена";
            
            sentRegMail.Visible = false;
            pwdChange.Visible = false;
            btnChangePwd.Visible = false;
        }
        // Like status "0", this hides mailing and password change; it also hides the
        // problem-marking block.
        if (user_status == "1")   //не завершена регистрация c ошибками (не прошли автоматические проверки или их нет
        {
            Table1.Rows[Convert.ToInt32(col_names.sost)].Cells[1].Text = "Регистрационные данные требуют проверки";
            
            noncorrect.Visible = false;
            sentRegMail.Visible = false;
            pwdChange.Visible = false;
            btnChangePwd.Visible = false;
        }
        // This hides the set-login, problem and delete blocks. It shows mailing, the
        // stop-registration block and the password-change button.
        if (user_status == "2")   //процедура регистрации завершена
        {
            Table1.Rows[Convert.ToInt32(col_names.sost)].Cells[1].Text = "Учетная запись заведена";

            nonregister.Visible = false;
            noncorrect.Visible = false;
            delete.Visible = false;
            sentRegMail.Visible = true;
            
            stopregister.Style.Value = "display:block";
            btnChangePwd.Visible = true;
        }
        // A suspended record hides the set-login, problem and mail blocks. It keeps the
        // password-change button and shows the start-registration block.
        if (user_status == "3")   //регистрация приостановлена
        {
            Table1.Rows[Convert.ToInt32(col_names.sost)].Cells[1].Text = "Действие регистрации приостановлено";
            
            nonregister.Visible = false;
            noncorrect.Visible = false;
            delete.Visible = false;
            sentRegMail.Visible = false;
            btnChangePwd.Visible = true;

            startregister.Style.Value = "display:block";
            delete.Style.Value = "display:block";
            // This assignment comes after the earlier Visible = false in the same block, so the
            // delete block is shown for status "3".
            delete.Visible = true;
        }
        
        // Only rows are hidden here, never filled; FillForm still writes cells of hidden rows, and
        // Visible = false only stops them from rendering.
        switch(type)
        {
            // Hides every organisation, contact-person, bank, postal, OKSM and passport row, so
            // only the common and personal rows remain.
            case "0":
                {
                    Table1.Rows[Convert.ToInt32(col_names.org_data)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.prav_form)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.Name_org)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.name_org_kr)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.status_gos)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.phone_org)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.fax_org)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.email_org)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.inn_org)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.kpp)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.fio_ruk)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.dol_ruk)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.doc)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.tel_ruk)].Visible = false;
          				
					Table1.Rows[Convert.ToInt32(col_names.Post_adr)].Visible = false;

	      			Table1.Rows[Convert.ToInt32(col_names.adr_str)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.kont_face)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.fio_kont)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.dol_kont)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.tel_kont)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.bank_rekv)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.bank)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.rs)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.dopInfo)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.kod_oksm)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.pasport)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.pasport_seria)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.pasport_number)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.date_vydach)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.kem_vyd)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.oksm_name)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.doverInfo)].Visible = false;
                        break;
                }
            // Hides only the organisation and contact-person rows; the passport, bank and address
            // rows stay visible and FillForm fills them.
            case "1":
                {
                    Table1.Rows[Convert.ToInt32(col_names.org_data)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.prav_form)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.Name_org)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.name_org_kr)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.status_gos)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.phone_org)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.fax_org)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.email_org)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.inn_org)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.kpp)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.fio_ruk)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.dol_ruk)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.doc)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.tel_ruk)].Visible = false;
                          
                          
                    Table1.Rows[Convert.ToInt32(col_names.kont_face)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.fio_kont)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.dol_kont)].Visible = false;
                        Table1.Rows[Convert.ToInt32(col_names.tel_kont)].Visible = false;
                    
                    
                    break;
                }
            // Hides the personal and passport rows, the bank rows and most of the leader rows;
            // fio_ruk stays visible.
            case "2":                    
                {
                    Table1.Rows[(int)col_names.pasport].Visible = false;
                    Table1.Rows[(int)col_names.pasport_seria].Visible = false;
                    Table1.Rows[(int)col_names.pasport_number].Visible = false;
                    Table1.Rows[(int)col_names.date_vydach].Visible = false;
                    Table1.Rows[(int)col_names.kem_vyd].Visible = false;
                    Table1.Rows[(int)col_names.lich_data].Visible = false;
                    Table1.Rows[(int)col_names.FIO].Visible = false;
                    Table1.Rows[(int)col_names.inn].Visible = false;
                    Table1.Rows[(int)col_names.phone].Visible = false;
                    Table1.Rows[(int)col_names.fax].Visible = false;
                    Table1.Rows[(int)col_names.Email].Visible = false;
                    // Cell text is written as markup, so the label's bold tags are rendered rather
                    // than shown as text.
                    Table1.Rows[(int)col_names.reg_adr].Cells[0].Text = "<b>Юридический адрес</b>";
                    Table1.Rows[Convert.ToInt32(col_names.dopInfo)].Visible = false;
				              Table1.Rows[Convert.ToInt32(col_names.kod_oksm)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.bank_rekv)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.bank)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.rs)].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.doverInfo)].Visible = false;
                    Table1.Rows[(int)col_names.dol_ruk].Visible = false;
                    Table1.Rows[(int)col_names.doc].Visible = false;
                    Table1.Rows[(int)col_names.tel_ruk].Visible = false;
                    Table1.Rows[Convert.ToInt32(col_names.oksm_name)].Visible = false;
                    break;                
                }
        }
    }
    
	/// <summary>
	/// Needs table (from LoadData) with at least one row and type (from InitForm); every value
	/// comes from Rows[0]. A DBNull column turns into an empty string through ToString.
	/// </summary>
	protected void FillForm() 
	{
        // The name is HTML-encoded before it is wrapped in the red bold markup of the caption.
        Table1.Caption = "<b style='color:RED'>" + HttpUtility.HtmlEncode(table.Rows[0]["NAME"].ToString()) + "</b>";
        //поля сокращенного профиля

        //Юридический адрес
        string[] doc = table.Rows[0]["DOC"].ToString().Split(new char[] { '/' });
        Table1.Rows[(int)col_names.kod_oksm].Cells[1].Text = table.Rows[0]["OKSM_CODE"].ToString();
        Table1.Rows[(int)col_names.oksm_name].Cells[1].Text = table.Rows[0]["OKSM_NAME"].ToString();
        Table1.Rows[(int)col_names.adr].Cells[1].Text = table.Rows[0]["ADR"].ToString();
        
        //login
        Table1.Rows[(int)col_names.login].Cells[1].Text = table.Rows[0]["LOGIN"].ToString();
        // Kept in a field for this request only; nothing else in this class reads it.
        pwdMode = table.Rows[0]["PWD_MODE"].ToString();
        pwdValue = table.Rows[0]["PWD_VALUE"].ToString();

        changePwdMode = table.Rows[0]["CHANGE_PWD_MODE"].ToString();   //если он смен. через интерфейс
        changePwdDate = table.Rows[0]["CHANGE_PWD_DATE"].ToString();
        // The stored password column is kept in session for ChangeUserRegInfo. It persists across
        // requests, so it always holds the record from the last page this session loaded.
        Session["pwdOld"] = table.Rows[0]["PWD"].ToString();

        // An empty or null change date leaves the panel at its markup visibility.
        if (changePwdDate != "")
        {
            pnlPwdChangeInfo.Visible = true;
            pwdChangeInfo.Text = changePwdDate;
        }

        DateTime table_time;
        try
        {
            // DateTime.Parse uses the server's current culture; an empty or unparsable REGTIME
            // throws and is caught below.
            table_time = DateTime.Parse(table.Rows[0]["REGTIME"].ToString());
            Table1.Rows[(int)col_names.date].Cells[1].Text = table_time.ToString();
        }
        catch (Exception)
        {
            // A missing or malformed registration time leaves the date cell blank instead of
            // failing the page.
            Table1.Rows[(int)col_names.date].Cells[1].Text = "";
        }
        //дополнительные поля

        Table1.Rows[(int)col_names.adr_str].Cells[1].Text = table.Rows[0]["MAIL_ADR"].ToString();

        // These hidden fields carry the record to client script. On a postback, Page_Load has
        // already reset pwd to the stored PWD before btnChangePwd_Click reads it back.
        sign.Value = table.Rows[0]["SIGN"].ToString();
        pwd.Value = table.Rows[0]["PWD"].ToString();
        keyIP.Value = table.Rows[0]["KEY_IP"].ToString();
        
        //сведения о держателях контрольного пакета акций (долей) более 5 %
        Table1.Rows[(int)col_names.doverInfo].Cells[1].Text = table.Rows[0]["OWNERS_INFO"].ToString();

         // Each case fills its cells and joins a fixed list of columns through GetSignString into
         // signString. IsSignCorrect takes a signString argument, so the order and membership of
         // each list decide that string. A type other than "0", "1" or "2" leaves signString
         // unchanged.
         switch(type)
         {
             
             case "0": //Физическое лицо
                 {   
                     // DOC is split on '/' earlier in this method. "A/B/C/D" yields four parts for
                     // series, number, issue date and issuer. Split always yields at least one
                     // element, even for an empty DOC, so doc[0] below exists.
                     if(doc.Length == 4) 
                     {
                        Table1.Rows[(int)col_names.pasport_seria].Cells[1].Text = doc[0];
                        Table1.Rows[(int)col_names.pasport_number].Cells[1].Text = doc[1];
                        Table1.Rows[(int)col_names.date_vydach].Cells[1].Text = doc[2];
                        Table1.Rows[(int)col_names.kem_vyd].Cells[1].Text = doc[3];
                     }
                     else
                     {
                         // With any part count other than four, including a DOC with no '/', the
                         // first part (the whole string when there is no '/') goes into the number
                         // cell.
                         Table1.Rows[(int)col_names.pasport_number].Cells[1].Text = doc[0];
                         //остальные поля не заполнены
                     }

                     // The name is HTML-encoded, like the caption.
                     Table1.Rows[(int)col_names.FIO].Cells[1].Text = HttpUtility.HtmlEncode(table.Rows[0]["NAME"].ToString());
                     Table1.Rows[(int)col_names.inn].Cells[1].Text = table.Rows[0]["INN"].ToString();
                     Table1.Rows[(int)col_names.phone].Cells[1].Text = table.Rows[0]["PHONE"].ToString();
                     Table1.Rows[(int)col_names.fax].Cells[1].Text = table.Rows[0]["FAX"].ToString();
                     Table1.Rows[(int)col_names.Email].Cells[1].Text = table.Rows[0]["EMAIL"].ToString();

                     //подпись регистрационных данных для проверки ЭП
                     string[] s = new string[] { table.Rows[0]["NAME"].ToString(), table.Rows[0]["INN"].ToString(),
            					        table.Rows[0]["PHONE"].ToString(), table.Rows[0]["FAX"].ToString(), table.Rows[0]["EMAIL"].ToString(),
            					        table.Rows[0]["DOC"].ToString(), 
											table.Rows[0]["ADR"].ToString(), table.Rows[0]["OKSM_CODE"].ToString()};
                     
                     // For type "0" the eight signed values are NAME, INN, PHONE, FAX, EMAIL, DOC,
                     // ADR and OKSM_CODE, in that order.
                     signString.Value = ProcurementUtil.GetSignString(s);
                     break;
                 }
             // For legal entities DOC is shown whole in the doc row and is not split into passport
             // parts.
             case "2": //Юридическое лицо
                 {
                    //доп.поля для ЮЛ
                    Table1.Rows[(int)col_names.prav_form].Cells[1].Text = table.Rows[0]["PRAVFORM"].ToString();
                    // Both the full name and the short name are HTML-encoded.
                    Table1.Rows[(int)col_names.Name_org].Cells[1].Text = HttpUtility.HtmlEncode(table.Rows[0]["NAME"].ToString());
                    Table1.Rows[(int)col_names.name_org_kr].Cells[1].Text = HttpUtility.HtmlEncode(table.Rows[0]["SNAME"].ToString());
                    Table1.Rows[(int)col_names.status_gos].Cells[1].Text = table.Rows[0]["GOS_STATE"].ToString();
                    Table1.Rows[(int)col_names.phone_org].Cells[1].Text = table.Rows[0]["PHONE"].ToString();
                    Table1.Rows[(int)col_names.fax_org].Cells[1].Text = table.Rows[0]["FAX"].ToString();
                    Table1.Rows[(int)col_names.email_org].Cells[1].Text = table.Rows[0]["EMAIL"].ToString();
                    Table1.Rows[(int)col_names.inn_org].Cells[1].Text = table.Rows[0]["INN"].ToString();
                    Table1.Rows[(int)col_names.kpp].Cells[1].Text = table.Rows[0]["CPPU"].ToString();
                    Table1.Rows[(int)col_names.fio_ruk].Cells[1].Text = table.Rows[0]["BOSS_FIO"].ToString();
                    Table1.Rows[(int)col_names.dol_ruk].Cells[1].Text = table.Rows[0]["BOSS_POSN"].ToString();
                    Table1.Rows[(int)col_names.doc].Cells[1].Text = table.Rows[0]["DOC"].ToString();
                    Table1.Rows[(int)col_names.tel_ruk].Cells[1].Text = table.Rows[0]["BOSS_PHONE"].ToString();
                                   
                    //Контактное лицо
                    Table1.Rows[(int)col_names.fio_kont].Cells[1].Text = table.Rows[0]["CONT_FIO"].ToString();
                    Table1.Rows[(int)col_names.dol_kont].Cells[1].Text = table.Rows[0]["CONT_POSN"].ToString();
                    Table1.Rows[(int)col_names.tel_kont].Cells[1].Text = table.Rows[0]["CONT_PHONE"].ToString();

                    Table1.Rows[(int)col_names.bank].Cells[1].Text = table.Rows[0]["BANK"].ToString();
                    Table1.Rows[(int)col_names.rs].Cells[1].Text = table.Rows[0]["ACCOUNT"].ToString();
                    
                    //подпись регистрационных данных для проверки ЭП
                    string[] s = new string[] { table.Rows[0]["PRAVFORM"].ToString(), table.Rows[0]["NAME"].ToString(), table.Rows[0]["SNAME"].ToString(),
						      table.Rows[0]["INN"].ToString(), table.Rows[0]["CPPU"].ToString(), table.Rows[0]["GOS_STATE"].ToString(),
            					        table.Rows[0]["PHONE"].ToString(), table.Rows[0]["FAX"].ToString(), table.Rows[0]["EMAIL"].ToString(), 
						                table.Rows[0]["BOSS_FIO"].ToString(), table.Rows[0]["BOSS_POSN"].ToString(), table.Rows[0]["DOC"].ToString(),
											table.Rows[0]["ADR"].ToString(), table.Rows[0]["MAIL_ADR"].ToString(), table.Rows[0]["OKSM_CODE"].ToString(), 
						                table.Rows[0]["BANK"].ToString(), table.Rows[0]["ACCOUNT"].ToString()};
                    
                    // This list has seventeen values, adding the legal form, short name, KPP,
                    // state status, leader data, postal address and bank details to the common
                    // fields.
                    signString.Value = ProcurementUtil.GetSignString(s);
                     break;                 
                 }
             case "1"://ИП
                 {
                     // There is no else branch here, so a DOC without exactly four parts leaves
                     // all passport cells empty for this type.
                     if (doc.Length == 4)
                     {
                         Table1.Rows[(int)col_names.pasport_seria].Cells[1].Text = doc[0];
                         Table1.Rows[(int)col_names.pasport_number].Cells[1].Text = doc[1];
                         Table1.Rows[(int)col_names.date_vydach].Cells[1].Text = doc[2];
                         Table1.Rows[(int)col_names.kem_vyd].Cells[1].Text = doc[3];
                     }

                     Table1.Rows[(int)col_names.FIO].Cells[1].Text = HttpUtility.HtmlEncode(table.Rows[0]["NAME"].ToString());
                     Table1.Rows[(int)col_names.inn].Cells[1].Text = table.Rows[0]["INN"].ToString();
                     Table1.Rows[(int)col_names.phone].Cells[1].Text = table.Rows[0]["PHONE"].ToString();
                     Table1.Rows[(int)col_names.fax].Cells[1].Text = table.Rows[0]["FAX"].ToString();
                     Table1.Rows[(int)col_names.Email].Cells[1].Text = table.Rows[0]["EMAIL"].ToString();
                     
                     //Доп. сведения - реквизиты счета
                     Table1.Rows[(int)col_names.bank].Cells[1].Text = table.Rows[0]["BANK"].ToString();
                     Table1.Rows[(int)col_names.rs].Cells[1].Text = table.Rows[0]["ACCOUNT"].ToString();

                     //подпись регистрационных данных для проверки ЭП
                     string[] s = new string[] { table.Rows[0]["NAME"].ToString(), table.Rows[0]["INN"].ToString(),
            					        table.Rows[0]["PHONE"].ToString(), table.Rows[0]["FAX"].ToString(), table.Rows[0]["EMAIL"].ToString(),
            					        table.Rows[0]["DOC"].ToString(), table.Rows[0]["ADR"].ToString(), table.Rows[0]["MAIL_ADR"].ToString(),
            					        table.Rows[0]["OKSM_CODE"].ToString(), table.Rows[0]["BANK"].ToString(), table.Rows[0]["ACCOUNT"].ToString()};

                     // Eleven values: the type "0" set with MAIL_ADR inserted after ADR, and BANK
                     // and ACCOUNT added at the end.
                     signString.Value = ProcurementUtil.GetSignString(s);
                     break;
                 }
         }
	}
     
    /// <summary>
    /// Установить сведения о пароле пользователя
    /// </summary>
    /// <param name="login">The login.</param>
    /// <param name="userpwd">The userpwd.</param>
    /// <param name="userlink">The userlink.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string AddUserAccount(string login, string userpwd, string userlink)
    {
        //проверка пользователя на активность - ajax метод выполняет не сам aspx, доб. проверку если IIS не поможет при всплывашке
        if (WebBudget.UserID.Current == null || !WebBudget.UserID.Current.IsAdmin)
        {
            // The refusal is returned as an ordinary string, so the client receives it the same
            // way as a UserAdministration reply.
            return "Операция заблокирована! Пожалуйста, пройдите повторную авторизацию";
        }
        
        // The plain password never reaches UserAdministration. It is passed through GetMD5Hash
        // twice, so password p is stored as hash(hash(p)).
        string pwdPass1 = ProcurementUtil.GetMD5Hash(userpwd);
        string pwdPass2 = ProcurementUtil.GetMD5Hash(pwdPass1);   //вместо MD5_ENCODE(, 2) в sql
        
        return UserAdministration.SetUserAccount(login, pwdPass2, userlink);
    }
    /// <summary>
    /// Ajaxes the user problem.
    /// </summary>
    /// <param name="userlink">The userlink.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string AddUserProblem(int userlink)
    {
        // Same administrator check as the other Ajax methods, returning the same refusal text.
        if (WebBudget.UserID.Current == null || !WebBudget.UserID.Current.IsAdmin)
        {
            return "Операция заблокирована! Пожалуйста, пройдите повторную авторизацию";
        }
        
        // The link arrives as an int from the client call, and the reply string is passed back
        // unchanged.
        return UserAdministration.SetUserProblem(userlink);
    }

    /// <summary>
    /// Ajaxes the delete user.
    /// </summary>
    /// <param name="userlink">The userlink.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string DeleteUser(int userlink)
    {
        // Same administrator check; a refused call never reaches UserAdministration.
        if (WebBudget.UserID.Current == null || !WebBudget.UserID.Current.IsAdmin)
        {
            return "Операция заблокирована! Пожалуйста, пройдите повторную авторизацию";
        }
        
        // The reply from UserAdministration is returned to the client as is.
        return UserAdministration.DeleteUser(userlink);
    }
    /// <summary>
    /// Ajaxes the stop register.
    /// </summary>
    /// <param name="userlink">The userlink.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string StopUserRegister(int userlink)
    {
        // Same administrator check as the other static Ajax methods.
        if (WebBudget.UserID.Current == null || !WebBudget.UserID.Current.IsAdmin)
        {
            return "Операция заблокирована! Пожалуйста, пройдите повторную авторизацию";
        }
        
        // Suspends registration; InitForm shows this status as "3" on the next load.
        return UserAdministration.StopUserRegister(userlink);
    }
    /// <summary>
    /// Ajaxes the start register.
    /// </summary>
    /// <param name="userlink">The userlink.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string StartUserRegister(int userlink)
    {
        // Same administrator check as the other static Ajax methods.
        if (WebBudget.UserID.Current == null || !WebBudget.UserID.Current.IsAdmin)
        {
            return "Операция заблокирована! Пожалуйста, пройдите повторную авторизацию";
        }
        
        // Resumes a suspended registration through UserAdministration and returns its reply.
        return UserAdministration.StartUserRegister(userlink);
    }
    
    /// <summary>
    /// Ajaxes the CheckECP.
    /// </summary>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public Boolean IsECP()
    {
        // Only the first character of the setting's value is compared, so the check is on only
        // when that character is '1'.
        char status = (WebBudget.SqlCommon.GetScalar("select dbo.get_val('NASTR_USE_EDS', 'CASE_VALUE', 1)"))[0];
        //есть - проверить, отключена - не проверять
        return (status == '1');
    }
    
    /// <summary>
    /// Ajaxes the IsSignCorrect.
    /// </summary>
    /// <param name="signString">The sign string.</param>
    /// <param name="signValue">The sign value.</param>
    /// <param name="keyIP">The key IP.</param>
    /// <returns></returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public static string IsSignCorrect(string signString, string signValue, string keyIP)
    {        
        // Passes the client-supplied string, signature and key value straight to
        // UserAdministration and returns its reply.
        return UserAdministration.IsSignCorrect(signString, signValue, keyIP);
    }
    
    
    /// <summary>
    /// There is no IsPostBack check, so the record is reloaded and refilled on every request,
    /// including postbacks, before any click handler runs.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a current user, a client-side error script is registered and nothing else runs,
        // so no Ajax registration and no data access take place.
        if (WebBudget.UserID.Current == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "s0", "<script>GetGuestError()</script>");//говорит, что пользователь не авторизован
            return;
        }
        // Registration lets the page's client script call the AjaxMethod members of this class.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(UserManagerViewForm));
		
        // The order matters: InitForm sets user_link and type, LoadData needs user_link, and
        // FillForm needs both table and type.
        InitForm();
        LoadData();
        
        FillForm();
    }
    
    /// <summary>
    /// Runs after Page_Load, so pwdValue and pwd.Value already hold PWD_VALUE and PWD from the
    /// freshly loaded record.
    /// </summary>
    protected void btnChangePwd_Click(object sender, System.EventArgs e)
    {
        // With v as PWD_VALUE, the new-format value passed on is hash(v) and the next line makes
        // hash(hash(v)).
        string UpwdMd5 = ProcurementUtil.GetMD5Hash(pwdValue); //пароль нового формата

        string sql_userpwd2_md5 = ProcurementUtil.GetMD5Hash(UpwdMd5);
        // The stored PWD is hashed once, the same way ChangeUserRegInfo derives its old-password
        // argument.
        string userpwd = ProcurementUtil.GetMD5Hash(pwd.Value);
                
        string ret = UserAdministration.SetChangeUserPwd(link.Value, userpwd, sql_userpwd2_md5, UpwdMd5, null, null, (int)Enums.MsgState.hideFromOwner);   
        
        // Any reply other than "ok" is shown in a browser alert, and the change button stays
        // visible.
        if (ret != "ok")
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "s1", "<script>alert('" + ret + "');</script>");
            return;
        }

        btnChangePwd.Visible = false;     
        // On success the button is hidden and the opening window's formUserManager is submitted so
        // its list reloads.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "s0", "<script>window.opener.document.formUserManager.submit();</script>");
    }
    
    #region Методы отматывания учетной записи пользователя

    #region создание учетной записи

    /// <summary>
    /// Unlike the other Ajax methods this one is an instance method and has no administrator check
    /// of its own. It relies on the session value that FillForm stored.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string ChangeUserRegInfo(string userLink, string pwd)
    {
        // The new password is hashed once for the new-format argument, while the raw value is also
        // passed as the third argument.
        string UpwdMd5 = ProcurementUtil.GetMD5Hash(pwd); //пароль нового формата

        string oldPwd = "";
        if (Session["pwdOld"] != null) //если не указан - попытка сменить чужую ЭП отдельным телом запроса с текущим cookies, то oldpwd == null
        {
            oldPwd = Session["pwdOld"].ToString();
            // The old-password argument is hash(PWD) from the last record FillForm loaded in this
            // session; without it, an empty string is passed.
            oldPwd = ProcurementUtil.GetMD5Hash(oldPwd);
        }
        
        return UserAdministration.SetChangeUserPwd(userLink, oldPwd, pwd, UpwdMd5, null, null, (int)Enums.MsgState.hideFromOwner);
    }

    #endregion
    # endregion
}
