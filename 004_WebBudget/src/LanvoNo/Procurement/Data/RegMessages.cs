/*
 * Reads and writes user and electronic-signature (ЭЦП) data, and loads procurement lots.
 * UserDataEcp calls the stored procedures GZW_E_GET_ECP_INFO or GZW_USER_GET, keeps the first
 * result table and the @cTextOut output text, and in some constructors copies the first row's
 * signature-check columns into read-only string fields. It also registers and deletes user
 * accounts. DocumentLot builds on DocumentObject: it reads delivery and state columns from the
 * header table the base class holds, and fetches bids on first access. Every caught SqlException
 * gets procedure, message and line appended to its HelpLink before it is rethrown.
 */
using System;
using System.Collections;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace LanvoNo.Procurement.Data
{
	/// <summary>
    /// Предоставляет неперсонализованные данные в/о УЧР_ПОЛЬЗОВАТЕЛИ
	/// </summary>
    public class UserDataEcp
    {
        /// <summary>Поле "(Обязательное) Ссылка" (код пользователя в таблице [kl_usrs])</summary>
        private Int32 m_link;
        /// <summary> Код объекта </summary>
        private String code;
        /// <summary> Содержит информацию о пользователе ЭЦП </summary>
        private DataTable m_headInfoTable;

        /// <summary>Поле "(Системное) Версия сервисной библиотеки"</summary>
        private string m_CertServerVersion;
        /// <summary>Поле "(Системное) Версия плагина для обозревателя"</summary>
        private string m_XPKSwVersion;
        /// <summary>Поле "(Системное) Проверка ЭЦП"</summary>
        private string m_CheckSignature;
        /// <summary>Поле "(Системное) Статус проверки ЭЦП"</summary>
        private string m_CheckSignatureStatus;
        /// <summary>Поле "(Системное) Поиск сертификата"</summary>
        private string m_FindCertificate;
        /// <summary>Поле "(Системное) Статус поиска сертификата"</summary>
        private string m_FindCertificateStatus;
        /// <summary>Поле "(Системное) Проверка цепочки сертификации"</summary>
        private string m_CheckChain;
        /// <summary>Поле "(Системное) Статус проверки цепочки сертификации"</summary>
        private string m_CheckChainStatus;
        /// <summary>Поле "(Системное) Проверка сертификата прикрепленной ЭЦП"</summary>
        private string m_CadesCheck;
        /// <summary>Поле "(Системное) Статус проверки сертификата прикрепленной ЭЦП"</summary>
        private string m_CadesCheckStatus;
        /// <summary>Поле "(Системное) Содержит информацию о сертификате ключа подписи"</summary>
        private string m_Subject;
        /// <summary>Поле "(Системное) Содержит ФИО владельца сертификата"</summary>
        private string m_SubjectName;
        /// <summary>Поле "(Системное) Наименование ошибки"</summary>
        private string m_error;
        /// <summary>Поле "(Системное) Причина ошибки"</summary>
        private string m_Reason;

        /// <summary>Возвращает или задает значение поля TextOut, хранимой процедуры GZW_USER_GET</summary>
        private String m_textOut;

        /// <summary>
        /// Поле "(Системное) Версия сервисной библиотеки"
        /// </summary>
        public string CertServerVersion
        {
            get { return m_CertServerVersion; }
        }
        /// <summary>
        /// Поле "(Системное) Версия плагина для обозревателя"
        /// </summary>
        public string XPKSwVersion
        {
            get { return m_XPKSwVersion; }
        }
        /// <summary>
        /// Поле "(Системное) Проверка ЭЦП"
        /// </summary>
        public string CheckSignature
        {
            get { return m_CheckSignature; }
        }
        /// <summary>
        /// Поле "(Системное) Статус проверки ЭЦП"
        /// </summary>
        public string CheckSignatureStatus
        {
            get { return m_CheckSignatureStatus; }
        }
        /// <summary>
        /// Поле "(Системное) Поиск сертификата"
        /// </summary>
        public string FindCertificate
        {
            get { return m_FindCertificate; }
        }
        /// <summary>
        /// Поле "(Системное) Статус поиска сертификата"
        /// </summary>
        public string FindCertificateStatus
        {
            get { return m_FindCertificateStatus; }
        }
        /// <summary>
        /// Поле "(Системное) Проверка цепочки сертификации"
        /// </summary>
        public string CheckChain
        {
            get { return m_CheckChain; }
        }
        /// <summary>
        /// Поле "(Системное) Статус проверки цепочки сертификации"
        /// </summary>
        public string CheckChainStatus
        {
            get { return m_CheckChainStatus; }
        }
        /// <summary>
        /// Поле "(Системное) Проверка сертификата прикрепленной ЭЦП"
        /// </summary>
        public string CadesCheck
        {
            get { return m_CadesCheck; }
        }
        /// <summary>
        /// Поле "(Системное) Статус проверки сертификата прикрепленной ЭЦП"
        /// </summary>
        public string CadesCheckStatus
        {
            get { return m_CadesCheckStatus; }
        }
        /// <summary>
        /// Поле "(Системное) Содержит информацию о сертификате ключа подписи"
        /// </summary>
        public string Subject
        {
            get { return m_Subject; }
        }
        /// <summary>
        /// Поле "(Системное) Содержит ФИО владельца сертификата"
        /// </summary>
        public string SubjectName
        {
            get { return m_SubjectName; }
        }
        /// <summary>
        /// Поле "(Системное) Наименование ошибки"
        /// </summary>
        public string error
        {
            get { return m_error; }
        }
        /// <summary>
        /// Поле "(Системное) Причина ошибки"
        /// </summary>
        public string reason
        {
            get { return m_Reason; }
        }
        /// <summary>
        /// The IsFindCertificate, IsCheckChain and IsCheckSignature flags are true only when the
        /// field text equals exactly "OK" (case-sensitive). When FillRequisites never ran, the
        /// field is null and the flag is false.
        /// </summary>
        public bool IsFindCertificate
        {
            get { return m_FindCertificate == "OK"; }
        }
        public bool IsCheckChain
        {
            get { return m_CheckChain == "OK"; }
        }
        public bool IsCheckSignature 
        {
            get { return m_CheckSignature == "OK"; }
        }
        /// <summary>
        /// This flag is inverted compared with the others: it is true for anything except "FAIL".
        /// For example, "OK" gives true, an empty string from a DBNull cell gives true, a null
        /// field from an unfilled object gives true, and only "FAIL" gives false.
        /// </summary>
        public bool IsCadesCheck
        {
            get { return m_CadesCheck != "FAIL"; }
        }
        /// <summary>
        /// This is the first table of whichever procedure ran last. It is null when a constructor
        /// with link of zero or less skipped loading.
        /// </summary>
        public DataTable InfoTable
        {
            get { return m_headInfoTable; }
        }
        public string TextOut
        {
            get { return m_textOut; }
        }

        #region Конструкторы и инициализация экземпляра

        /// <summary>
        /// Loads through GZW_USER_GET in mode 1 and then fills the string fields from row 0. A link
        /// of zero or less skips both steps, leaving InfoTable, TextOut and all fields null.
        /// </summary>
        public UserDataEcp(int link)
        {
            if (link > 0)
            {
                m_link = link;
                LoadData(1);
                FillRequisites();
            }
        }

        /// <summary>
        /// Mode 2 loads the table and TextOut but skips FillRequisites, so every string field and
        /// the Is flags keep their null-based defaults. Any other mode, such as 1, fills them from
        /// row 0.
        /// </summary>
        public UserDataEcp(int link, int mode)
        {
            if (link > 0)
            {
                m_link = link;
                LoadData(mode);

                if (mode != 2)
                    FillRequisites();
            }
        }

        public UserDataEcp(int link, int mode, String objCode)
        {
            if (link > 0)
            {
                m_link = link;
                // The code must be set before LoadData, because LoadData(int) reads it into
                // @cObjCode. In the other int constructors it stays null.
                code = objCode;
                LoadData(mode);

                if (mode != 2)
                    FillRequisites();
            }
        }

        /// <summary> Конструктор для страницы конверта </summary>
        public UserDataEcp(string signValue, string signString)
        {
            // 1. Получение информации по ЭЦП
            LoadData(signValue, signString);
            // 2. Заполнение полей "(Системное)"
            FillRequisites();
        }
       
        /// <summary> Конструктор для страницы пользователя </summary>
        public UserDataEcp(string signValue, string signString, int mode)
        {
            // 1. Получение информации по ЭЦП
            LoadData(signValue, signString, mode);
        }

        /// <summary> Конструктор для страницы пользователя </summary>
        public UserDataEcp(string link, int mode)
        {
            // Neither this constructor nor the (signValue, signString, mode) one calls
            // FillRequisites. Only InfoTable and TextOut are set, and the string fields stay null,
            // so IsCadesCheck reads true and the other flags read false.
            LoadData(link, mode);        
        }

        #endregion

        /// <summary>
        /// Загружает информацию по ЭЦП
        /// </summary>
        private void LoadData(String signValue, String signString)
        {
            // Unlike the other loaders, this one turns the parameters into query text with
            // GetQueryFromSqlParameters. It runs the query as CommandType.Text with
            // Current.CommandTimeout and UserID.ConnStartSQL, and sends no @nMode.
            try
            {
                SqlParameter p_textOut = new SqlParameter("@cTextOut", System.Data.SqlDbType.VarChar, 1000);
                p_textOut.Direction = System.Data.ParameterDirection.Output;
                // p_textOut starts with the string "null". After the call, m_textOut takes
                // whatever this parameter's Value holds.
                p_textOut.Value = "null";

                SqlParameter p_signValue = new SqlParameter("@cSignValue", signValue);
                p_signValue.SqlDbType = System.Data.SqlDbType.VarChar;

                SqlParameter p_signString = new SqlParameter("@cSignString", signString);
                p_signString.SqlDbType = System.Data.SqlDbType.VarChar;

                SqlParameter[] parameters = {p_signValue, p_signString, p_textOut};
                String query = LanvoNo.Procurement.Util.ProcurementUtil.GetQueryFromSqlParameters("GZW_E_GET_ECP_INFO", parameters);
                DataSet dataset = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.Text, query, WebBudget.UserID.Current.CommandTimeout, WebBudget.UserID.ConnStartSQL);
                // Only the first table of the DataSet is kept. A DataSet with no tables would
                // throw at this index.
                m_headInfoTable = dataset.Tables[0];

                m_textOut = p_textOut.Value.ToString();
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                // Procedure, message and line number are appended to HelpLink as an HTML fragment
                // that begins with <br>. The same SqlException object is then rethrown, so callers
                // still catch it by type.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Загружает информацию по ЭЦП
        /// </summary>
        private void LoadData(String signValue, String signString, int mode)
        {
            // Calls GZW_E_GET_ECP_INFO directly as a stored procedure and adds @nMode. The
            // SqlParameter array travels with the call, which is how p_textOut can receive the
            // procedure's output. No initial value is set on it here.
            try
            {
                SqlParameter p_textOut = new SqlParameter("@cTextOut", System.Data.SqlDbType.VarChar, 1000);
                p_textOut.Direction = System.Data.ParameterDirection.Output;

                SqlParameter p_signValue = new SqlParameter("@cSignValue", signValue);
                p_signValue.SqlDbType = System.Data.SqlDbType.VarChar;

                SqlParameter p_signString = new SqlParameter("@cSignString", signString);
                p_signString.SqlDbType = System.Data.SqlDbType.VarChar;

                SqlParameter p_mode = new SqlParameter("@nMode", mode);
                p_mode.SqlDbType = System.Data.SqlDbType.Int;

                // Mode goes last in the array. The procedure binds these parameters by name, so
                // their order in the array does not decide the mapping.
                SqlParameter[] parameters = { p_signValue, p_signString, p_textOut, p_mode };                                              
                DataSet dataset = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_E_GET_ECP_INFO", 10000, parameters);
                m_headInfoTable = dataset.Tables[0];

                // Read after ExecuteDataset has returned, so the output value has been filled by
                // then. A NULL output becomes an empty string.
                m_textOut = p_textOut.Value.ToString();
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                // Same HelpLink enrichment and rethrow as in the other loaders.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Загружает информацию по ЭЦП
        /// </summary>
        private void LoadData(String link, int mode)
        {
            // Looks up signature info by link and mode only. Neither @cSignValue nor @cSignString
            // is sent to GZW_E_GET_ECP_INFO here.
            try
            {
                SqlParameter p_mode = new SqlParameter("@nMode", mode);
                p_mode.SqlDbType = System.Data.SqlDbType.Int;

                // The link arrives as a string and is passed to @nLink unchanged. SqlParameter
                // infers the parameter's type from that string value.
                SqlParameter p_link = new SqlParameter("@nLink", link);
                p_mode.SqlDbType = System.Data.SqlDbType.Int;

                SqlParameter p_textOut = new SqlParameter("@cTextOut", System.Data.SqlDbType.VarChar, 1000);
                p_textOut.Direction = System.Data.ParameterDirection.Output;

                SqlParameter[] parameters = { p_link, p_mode, p_textOut };
                DataSet dataset = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_E_GET_ECP_INFO", 10000, parameters);
                // As in the other loaders, this replaces any table loaded earlier and keeps only
                // the first result table.
                m_headInfoTable = dataset.Tables[0];

                m_textOut = p_textOut.Value.ToString();
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Загружает данные о пользователе из базы данных
        /// </summary>
        private void LoadData(int mode)
        {
            // Sends m_link, mode and code to GZW_USER_GET, so a constructor must assign m_link,
            // and code where needed, before calling this method.
            try
            {
                SqlParameter p_textOut = new SqlParameter("@cTextOut", System.Data.SqlDbType.VarChar, 1000);
                p_textOut.Direction = System.Data.ParameterDirection.Output;

                SqlParameter p_link = new SqlParameter("@nLink", m_link);

                SqlParameter p_mode = new SqlParameter("@nMode", mode);

                // code is null unless the three-argument int constructor supplied an object code.
                SqlParameter p_objCode = new SqlParameter("@cObjCode", code);

                SqlParameter[] parameters = {p_link, p_mode, p_textOut, p_objCode};
                DataSet dataset = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_USER_GET", 10000, parameters);
                m_headInfoTable = dataset.Tables[0];

                // TextOut here comes from GZW_USER_GET's @cTextOut, not from the signature
                // procedure.
                m_textOut = p_textOut.Value.ToString();
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Заполняет значения реквезитов
        /// </summary>
        private void FillRequisites()
        {
            // Every field is read from row 0 by column name. An empty table throws
            // IndexOutOfRangeException, a missing column throws ArgumentException, and a DBNull
            // cell becomes an empty string through ToString. It must run only after a LoadData
            // call has set m_headInfoTable.
            m_CertServerVersion = m_headInfoTable.Rows[0]["CertServerVersion"].ToString();
            m_XPKSwVersion = m_headInfoTable.Rows[0]["XPKSwVersion"].ToString();
            m_CheckSignature = m_headInfoTable.Rows[0]["CheckSignature"].ToString();
            m_CheckSignatureStatus = m_headInfoTable.Rows[0]["CheckSignatureStatus"].ToString();
            m_FindCertificate = m_headInfoTable.Rows[0]["FindCertificate"].ToString();
            m_FindCertificateStatus = m_headInfoTable.Rows[0]["FindCertificateStatus"].ToString();
            m_CheckChain = m_headInfoTable.Rows[0]["CheckChain"].ToString();
            m_CheckChainStatus = m_headInfoTable.Rows[0]["CheckChainStatus"].ToString();
            m_CadesCheck = m_headInfoTable.Rows[0]["CadesCheck"].ToString();
            m_CadesCheckStatus = m_headInfoTable.Rows[0]["CadesCheckStatus"].ToString();
            m_Subject = m_headInfoTable.Rows[0]["Subject"].ToString();
            m_SubjectName = m_headInfoTable.Rows[0]["SubjectName"].ToString();
            m_error = m_headInfoTable.Rows[0]["error"].ToString();
            // The status columns hold free text. Only CheckSignature, FindCertificate, CheckChain
            // and CadesCheck are tested, through the Is flags.
            m_Reason = m_headInfoTable.Rows[0]["REASON"].ToString();
        }
        /// <summary>
        /// Заполняет переменные в базе данных. Таблица - KL_USRS
        /// </summary>
        public void SetUserAccount(string login, string pwd, string link)
        {
            // Подключиться на зарегистрироваться
            WebBudget.LoginManager.Login("register", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());

            // The password is replaced by its GetMD5Hash result before it becomes @cPassword, so
            // GZW_USER_REGISTER receives the hash rather than the text entered.
            pwd = LanvoNo.Procurement.Util.ProcurementUtil.GetMD5Hash(pwd);

            SqlParameter p_login = new SqlParameter("@cLoginName", login);
            SqlParameter p_pwd = new SqlParameter("@cPassword", pwd);
            // The link is passed as a string, untyped, just as received.
            SqlParameter p_link = new SqlParameter("@nLink", link);

            SqlParameter[] parameters = { p_login, p_pwd, p_link };
            // The parameters are rendered into query text rather than attached to the command, and
            // the text is run as CommandType.Text.
            string query = LanvoNo.Procurement.Util.ProcurementUtil.GetQueryFromSqlParameters("GZW_USER_REGISTER", parameters);

            try
            {
                // Uses UserID.CmdTimeout, whereas the loaders above use Current.CommandTimeout or
                // a literal.
                SqlHelper.ExecuteNonQuery(WebBudget.UserID.Current.ConnectionString, CommandType.Text, query, WebBudget.UserID.CmdTimeout, WebBudget.UserID.ConnStartSQL);

                //завершить регистрацию
                WebBudget.LoginManager.Login("stopRegister", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                //завершить регистрацию
                WebBudget.LoginManager.Login("stopRegister", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());
                // The stopRegister login has already run on this failure path as well as on
                // success, so the session opened by the "register" login is closed before the
                // SqlException propagates.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Заполняет переменные в базе данных. Таблица - KL_USRS.
        /// Перыезжает с версии DIPL. Содержит параметронные запросы. Отличие от метода выше - принимает строку подпись.
        /// </summary>
        public void SetUserAccount(string login, string pwd, string link, string signInfo)
        {
            // Подключиться на зарегистрироваться
            WebBudget.LoginManager.Login("register", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());

            // Same hashing as the three-argument overload. The only difference is the extra
            // @cSignInfo parameter.
            pwd = LanvoNo.Procurement.Util.ProcurementUtil.GetMD5Hash(pwd);

            SqlParameter p_login = new SqlParameter("@cLoginName", login);
            // An explicit VarChar replaces the NVarChar that a string value would otherwise infer.
            // The same applies to the signature and password parameters below.
            p_login.SqlDbType = SqlDbType.VarChar;

            SqlParameter p_signInfo = new SqlParameter("@cSignInfo", signInfo);
            p_signInfo.SqlDbType = SqlDbType.VarChar;
            
            SqlParameter p_pwd = new SqlParameter("@cPassword", pwd);
            p_pwd.SqlDbType = SqlDbType.VarChar;
            
            // The link stays untyped here, as in the other overload.
            SqlParameter p_link = new SqlParameter("@nLink", link);

            SqlParameter[] parameters = { p_login, p_pwd, p_link, p_signInfo };
            // The query text is built before the try block, so a failure while rendering it
            // escapes without the stopRegister call.
            string query = LanvoNo.Procurement.Util.ProcurementUtil.GetQueryFromSqlParameters("GZW_USER_REGISTER", parameters);

            try
            {
                SqlHelper.ExecuteNonQuery(WebBudget.UserID.Current.ConnectionString, CommandType.Text, query, WebBudget.UserID.CmdTimeout, WebBudget.UserID.ConnStartSQL);
                //завершить регистрацию
                WebBudget.LoginManager.Login("stopRegister", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                //завершить регистрацию
                WebBudget.LoginManager.Login("stopRegister", "", LanvoNo.Procurement.Util.ProcurementUtil.GetBaseAddress());
                // Same close-then-rethrow sequence as the first SetUserAccount.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }

        /// <summary>
        /// Удаляет пользователя из базы данных. Таблица - KL_USRS.
        /// </summary>
        public void DeleteUser(int link)
        {       
            // Takes the link as an int, unlike SetUserAccount's string. No register or
            // stopRegister login wraps this call.
            SqlParameter p_link = new SqlParameter("@nLink", link);

            SqlParameter[] parameters = { p_link };
            string query = LanvoNo.Procurement.Util.ProcurementUtil.GetQueryFromSqlParameters("GZW_USER_DELETE", parameters);

            try
            {
                // Runs GZW_USER_DELETE as text built from the single @nLink parameter. Nothing is
                // returned or checked on success.
                SqlHelper.ExecuteNonQuery(WebBudget.UserID.Current.ConnectionString, CommandType.Text, query, WebBudget.UserID.CmdTimeout, WebBudget.UserID.ConnStartSQL);
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                // Same HelpLink enrichment and rethrow as the other database calls.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
        }        
    }

    /// <summary>
    /// Класс отвечающий за загрузку данных по ЛОТУ
    /// </summary>
    public class DocumentLot : DocumentObject, IDocumentClassCommon
    {
        /// <summary>
        /// These four fields are filled only by the int constructor, and only when a header row
        /// exists. Otherwise they stay null.
        /// </summary>
        private string m_deliveryPlace;
        private string m_deliveryDate;
        private string m_purchaseState;
        private string m_purchaseStateСode;

        /// <summary>
        /// m_bids is a cache that is valid only while m_bidsLoaded is true.
        /// </summary>
        private ArrayList m_bids;
        private bool m_bidsLoaded;

        /// <summary>
        /// The base class receives the class code and the link. The body reads columns only when
        /// link &gt; 0 and the header table has at least one row, so link 0 or a missing row leaves
        /// every field null.
        /// </summary>
        public DocumentLot(int link)
            : base("DOCUMENTS_GZW_LOT", link)
        {
            if (link > 0 && m_headerTable != null && m_headerTable.Rows.Count > 0)
            {
                m_deliveryPlace = m_headerTable.Rows[0]["PROD_PLACE"].ToString();
                m_deliveryDate = m_headerTable.Rows[0]["PROD_DATE"].ToString();
                m_purchaseState = m_headerTable.Rows[0]["STATE_NAME"].ToString();
                m_purchaseStateСode = m_headerTable.Rows[0]["STATE_CODE"].ToString();
                // m_buyerFullName and m_baseDate belong to the base class. The date comes from the
                // column named by BaseDateFieldAlias, PLACE_DATE, through DateTimeFromValue.
                m_buyerFullName = m_headerTable.Rows[0]["UCHR_NAME"].ToString();
                m_baseDate = LanvoNo.Procurement.Util.ProcurementUtil.DateTimeFromValue(m_headerTable.Rows[0][BaseDateFieldAlias]);
            }
        }

        /// <summary>
        /// This constructor passes name, number and date to the base class and reads no header
        /// columns. m_bids starts as an empty list, but m_bidsLoaded stays false, so the first Bids
        /// access replaces it with loaded data.
        /// </summary>
        public DocumentLot(int link, string name, string number, DateTime date)
            : base("DOCUMENTS_GZW_LOT", link, name, number, date)
        {
            m_bids = new ArrayList();
        }

        /// <summary>
        /// These overrides name the header columns for the base document's date, link and name.
        /// Only the date alias is read in this class, in the int constructor.
        /// </summary>
        public override string BaseDateFieldAlias
        {
            get
            {
                return "PLACE_DATE";
            }
        }

        public override string BaseLinkFieldAlias
        {
            get
            {
                return "PLACE";
            }
        }

        public override string BaseNameFieldAlias
        {
            get
            {
                return "PLACE_NAME";
            }
        }

        /// <summary>
        /// The same "DOCUMENTS_GZW_LOT" literal appears in both constructors and in
        /// GetListByBaseLink, so changing it means changing every occurrence.
        /// </summary>
        public override string ClassCode
        {
            get
            {
                return "DOCUMENTS_GZW_LOT";
            }
        }

        /// <summary>
        /// The new keyword hides the base static method. This version fixes the class code and
        /// typeof(DocumentLot) and passes true, returning lots for the given base link.
        /// </summary>
        public static new ArrayList GetListByBaseLink(int baseLink)
        {
            return DocumentObject.GetListByBaseLink("DOCUMENTS_GZW_LOT", baseLink, typeof(DocumentLot), true);
        }

        public string DeliveryPlace
        {
            get
            {
                return m_deliveryPlace;
            }
        }

        public string DeliveryDate
        {
            get
            {
                return m_deliveryDate;
            }
        }

        public string PurchaseState
        {
            get
            {
                return m_purchaseState;
            }
        }

        public string PurchaseStateCode
        {
            get
            {
                return m_purchaseStateСode;
            }
        }

        /// <summary>
        /// Clears only the bid flag, so the next Bids access queries again. Protocols is not cached
        /// and is unaffected.
        /// </summary>
        public void ResetLists()
        {
            m_bidsLoaded = false;
        }

        /// <summary>
        /// Список протоколов отпарвленных на ЛОТ
        /// </summary>
        public ArrayList Protocols
        {
            get
            {
                // Queried fresh on every access, using both the base document's link and this
                // lot's own link.
                return DocumentProtocol.GetListByBaseLink(m_baseLink, m_link, true);
            }
        }

        public ArrayList Bids
        {
            get
            {
                // Bids are fetched by this lot's link on the first access and then served from
                // m_bids until ResetLists clears the flag.
                if (!m_bidsLoaded)
                {
                    m_bids = DocumentBid.GetListByBaseLink(m_link);
                    m_bidsLoaded = true;
                }
                return m_bids;
            }
        }
    }
}
