/*
 * Validates Russian tax and bank identifiers with check-digit arithmetic, and registers and looks
 * up users, suppliers and organizations in SQL Server. CodeValueController holds pure static
 * checks: the INN check, bank accounts checked through a 23-digit weighted sum, and the OKPO
 * check. GzwUserManager builds SqlParameter sets for stored procedures, plain-text queries and
 * scalar functions, reads back output parameters or the first result row, and turns SQL failures
 * into logged, annotated or returned errors. Connections come from UserID settings. InnExists
 * calls IsCorrectInn before it queries the database, so the two classes meet only there.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;

namespace LanvoNo.Procurement.Util
{
    /// <summary>
    /// Проверка кодов и реквизитов
    /// </summary>
    public abstract class CodeValueController
    {
        /// <summary>
        /// Проверить ИНН
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <returns>Корректность ИНН</returns>
        public static bool IsCorrectInn(string inn)
        {
            Regex r;

            // Accepts exactly 10 or 12 digits and nothing else, so any other length or any
            // non-digit returns false before the checksum. A null inn makes Regex.IsMatch throw.
            r = new Regex(@"^(([0-9]){10}|([0-9]){12})$");
            if (!r.IsMatch(inn))
            {
                return false;
            }

            char[] nums = inn.ToCharArray();
            int sum = 0;
            int length = inn.Length;

            if (10 == length)
            {
                // The last weight is 0, so the check digit itself adds nothing to the sum. Example
                // "1000000002": sum = 1*2 = 2, and 2 % 11 = 2, which equals the last digit, so the
                // result is true.
                int[] f = new int[] { 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
                for (int i = 0; i < 10; i++)
                {
                    sum += int.Parse(nums[i].ToString()) * f[i];
                }
                // A remainder of 11 can only be 0..10, so the ost > 9 branch only ever turns 10
                // into 0, which is then compared with the check digit.
                int ost = sum % 11;
                if (ost > 9)
                {
                    ost %= 10;
                }
                return (ost.ToString() == nums[9].ToString());
            }
            else
            {
                // A 12-digit INN carries two check digits, at positions 11 and 12. Each is checked
                // in turn against the same weight table, read with a different offset.
                int[] f = new int[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
                for (int i = 0; i < 11; i++)
                {
                    // Shifting the index by one uses the weights 7,2,4,10,3,5,9,4,6,8,0 on the
                    // first 11 digits, so digit 11 has weight 0. Example "100000000074": sum = 1*7
                    // = 7, and 7 % 11 = 7, which equals digit 11.
                    sum += int.Parse(nums[i].ToString()) * f[i + 1];
                }
                int ost = sum % 11;
                if (ost > 9)
                {
                    ost %= 10;
                }
                if (ost.ToString() != nums[10].ToString())
                {
                    return false;
                }
                sum = 0;
                // The second pass uses all 12 weights, so the first check digit now counts (weight
                // 8). For "100000000074": 1*3 + 7*8 = 59, and 59 % 11 = 4, which equals digit 12,
                // so the result is true.
                for (int i = 0; i < 12; i++)
                {
                    sum += int.Parse(nums[i].ToString()) * f[i];
                }
                ost = sum % 11;
                if (ost > 9)
                {
                    ost %= 10;
                }
                return (ost.ToString() == nums[11].ToString());
            }
        }

        /// <summary>
        /// Проверить корректность номера отличного от банковского счета
        /// </summary>
        /// <param name="accountNumber">Номер счета в строковом виде</param>
        /// <returns>Корректность номера счета</returns>
        protected static bool IsCorrectAccount(string accountNumber)
        {
            Regex r;

            r = new Regex(@"([0-9]){23}");
            if (!r.IsMatch(accountNumber))
            {
                return false;
            }

            // The weights repeat 7,1,3 across the 23 positions. The 23-digit string is produced by
            // IsCorrectBankAccount from the BIK and the 20-digit account.
            int[] coefficients = new int[] { 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1 };
            char[] nums = accountNumber.ToCharArray();
            int sum = 0;
            for (int i = 0; i < 23; i++)
            {
                // * and % have equal precedence and apply left to right, so only the last digit of
                // each product is added. Example: digit 3 with weight 7 gives 21, which adds 1.
                sum += int.Parse(nums[i].ToString()) * coefficients[i] % 10;
            }
            // The number is accepted when the sum of the product last-digits is a multiple of 10.
            return (0 == sum % 10);
        }

        /// <summary>
        /// Проверить введенный номер  банковского счета
        /// </summary>
        /// <param name="accountNumber">Номер банковского счета</param>
        /// <param name="BIK">БИК банка</param>
        /// <param name="isCorrespondendAccount">Флаг 1(true) - Банковский счет корреспонденский 0(false) - расчетный</param>
        /// <returns>Корректность номера счета</returns>
        public static bool IsCorrectBankAccount(string accountNumber, string BIK, bool isCorrespondendAccount)
        {
            Regex r;

            // Requires a 20-digit account and a 9-digit BIK. Either check failing returns false
            // without computing a checksum.
            r = new Regex(@"([0-9]){20}");
            if (!r.IsMatch(accountNumber))
            {
                return false;
            }
            r = new Regex(@"([0-9]){9}");
            if (!r.IsMatch(BIK))
            {
                return false;
            }

            if (isCorrespondendAccount)
            {
                // For a correspondent account, the prefix is "0" plus BIK characters 5 and 6.
                // Example: BIK "123456789" gives "0" + "56" + account, which is 23 characters.
                string s = "0" + BIK.Substring(4, 2) + accountNumber;
                return IsCorrectAccount(s);
            }
            else
            {
                // For a settlement account, the prefix is the last three BIK characters. Example:
                // BIK "123456789" gives "789" + account.
                string s = BIK.Substring(BIK.Length - 3, 3) + accountNumber;
                return IsCorrectAccount(s);
            }
        }

        /// <summary>
        /// Проверить ОКПО
        /// </summary>
        /// <param name="okpo">ОКПО</param>
        /// <returns>Корректность ОКПО</returns>
        public static bool IsCorrectOkpo(string okpo)
        {
            Regex r;

            // The pattern is anchored only at the start, so the first eight characters must be
            // digits. Digits 1..7 feed the sums and digit 8 is the check digit.
            r = new Regex(@"^([0-9]){8}");
            if (!r.IsMatch(okpo))
            {
                return false;
            }

            // коэффициенты
            int fs = 0;
            int ss = 0;
            char[] nums = okpo.ToCharArray();
            // fs weights digits 1..7 by 1..7, and ss weights them by 3..9. ss is used only when fs
            // gives a remainder of 10.
            for (int i = 0; i < 7; i++)
            {
                fs += int.Parse(nums[i].ToString()) * (i + 1);
                ss += int.Parse(nums[i].ToString()) * (i + 3);
            }

            int ost = fs % 11;

            // Example "30000017": fs = 3*1 + 1*7 = 10, which gives 10 and moves to ss = 3*3 + 1*9
            // = 18. 18 % 11 = 7, which equals digit 8, so the result is true. If ss also gives 10,
            // the expected digit is 0.
            if (ost > 9)
            {
                ost = ss % 11;
                if (10 == ost)
                {
                    ost = 0;
                }
            }

            return (ost.ToString() == nums[7].ToString());
        }

    }
    /// <summary>
    /// Управление пользователями
    /// </summary>
    public abstract class GzwUserManager
    {
        /// <summary>
        /// Добавить пользователя
        /// </summary>
        /// <param name="userType">Тип пользователя</param>
        /// <param name="login">Имя</param>
        /// <param name="password">Пароль</param>
        /// <param name="sign">Подпись</param>
        /// <param name="signStr">Строка подписи</param>
        /// <param name="personName">Имя физ лица</param>
        /// <param name="personPhone">Телефон физ лица</param>
        /// <param name="personInn">Инн физ лица</param>
        /// <param name="personFax">Факс физ лица</param>
        /// <param name="personEMail">email физ лица</param>
        /// <param name="personDocument">Документ физ лица</param>
        /// <param name="orgName">Имя организации</param>
        /// <param name="orgShortName">Короткое имя организации</param>
        /// <param name="orgStatus">Статус(гос, МСП) организации</param>
        /// <param name="orgForm">Форма организации</param>
        /// <param name="orgPhone">Телефон</param>
        /// <param name="orgFax">Факс</param>
        /// <param name="orgInn">ИНН</param>
        /// <param name="orgKpp">КПП</param>
        /// <param name="oksmCode">Код ОКСМ</param>
        /// <param name="orgBossPosition">Должность руководителя организации</param>
        /// <param name="orgBossName">Имя руководителя организации</param>
        /// <param name="orgBossPhone">Телефон руководителя организации</param>
        /// <param name="orgBossDocument">Документ руководителя организации</param>
        /// <param name="contactFio">ФИО контактного лица</param>
        /// <param name="contactPosition">позиция контактного лица</param>
        /// <param name="contactPhone">телефон контактного лица</param>
        /// <param name="bankName">Название банка</param>
        /// <param name="bankAccount">Счет лица(орг, физ, ИП)</param>
        /// <param name="orgEmail">email организации</param>
        /// <param name="legalAdress">юридический адрес</param>
        /// <param name="mailAdress">почтовый адрес</param>
        /// <param name="doverFio">доверенное лицо</param>
        /// <param name="smp">малое предприятие</param>
        /// <param name="bandDetails">детали банка</param>
        /// <returns>Результат операции</returns>
        public static string AddUserRegInfo(string userType, string login, string password, string sign, string signStr,
            string personName, string personPhone, string personInn, string personFax, string personEMail, string personDocument,
            string orgName, string orgShortName, string orgStatus, string orgForm, string orgPhone, string orgFax, string orgInn, string orgKpp, string oksmCode,
            string orgBossPosition, string orgBossName, string orgBossPhone, string orgBossDocument,
            string contactFio, string contactPosition, string contactPhone, string bankName, string bankAccount, string orgEmail, string legalAdress, string mailAdress,
            string doverFio, string smp, string bandDetails)
        {
            // Empty strings from the form are replaced with null for the bank name, bank account
            // and organization status, so that "not entered" is passed as null rather than as "".
            if (bankName == "")
            {
                bankName = null;
            }
            if (bankAccount == "")
            {
                bankAccount = null;
            }
            if (orgStatus == "")
            {
                orgStatus = null;
            }

            // GZW_USER_ADD writes its result into this output parameter of up to 254 characters.
            // The method returns it as a string.
            SqlParameter parameterRes = new SqlParameter("@cRes", SqlDbType.VarChar, 254);
            parameterRes.Direction = ParameterDirection.Output;

            SqlParameter parameterLogin = new SqlParameter("@cLogin", login);
            SqlParameter parameterPassword = new SqlParameter("@cPassword ", password);
            SqlParameter parameterSign = new SqlParameter("@cSign ", sign);
            SqlParameter parameterSignStr = new SqlParameter("@cSignStr ", signStr);
            // Every new user is registered with status "0", whatever the input.
            SqlParameter parameterStatus = new SqlParameter("@cStatus", "0");
            SqlParameter parameterUserType = new SqlParameter("@cUserType", userType);
            SqlParameter parameterOksmCode = new SqlParameter("@cOksmCode", oksmCode);

            // The juridical address, doverFio and bank-details parameters are shared by all three
            // user types. Note that @cBankDetails carries bandDetails, and that the variable is
            // named paramSmp.
            SqlParameter paramJuridicalAddr = new SqlParameter("@cJuridicalAddress", legalAdress);
            SqlParameter paramDoverFio = new SqlParameter("@cDoverFio", doverFio);
            SqlParameter paramSmp = new SqlParameter("@cBankDetails", bandDetails);

            SqlParameter[] parameters;
            // userType selects which caller fields go into the parameter set. The parameters are
            // bound by name in a stored-procedure call, so the arrays differ in order as well as
            // in content.
            switch (userType)
            {
                // A natural person has no separate short name, so personName fills both @cName and
                // @cSname. personDocument goes into @cBossDocument. No bank or postal-address
                // parameters are sent for this type.
                case "Физическое лицо":
                    SqlParameter parameterPersonName = new SqlParameter("@cName", personName);
                    SqlParameter parameterPersonPhone = new SqlParameter("@cPhone", personPhone);
                    SqlParameter parameterPersonFax = new SqlParameter("@cFax", personFax);
                    SqlParameter parameterPersonEMail = new SqlParameter("@cEmail", personEMail);
                    SqlParameter parameterPersonDocument = new SqlParameter("@cBossDocument", personDocument);
                    SqlParameter parameterPersonInn = new SqlParameter("@cInn", personInn);
                    SqlParameter parameterPersonShortName = new SqlParameter("@cSname", personName);
                    parameters = new SqlParameter[]
                        {
                            parameterPersonShortName,parameterLogin,parameterPassword,parameterSign,parameterSignStr,parameterStatus,parameterUserType,parameterOksmCode,paramJuridicalAddr,
                            parameterPersonName,  parameterPersonPhone,  parameterPersonFax,  parameterPersonEMail, parameterPersonDocument,parameterPersonInn,paramDoverFio,paramSmp,parameterRes
                        };
                    break;
                // A legal entity is the only type that sends form, boss, KPP (@cCppu),
                // state-support status and contact-person fields, all taken from the org* and
                // contact* arguments.
                case "Юридическое лицо":
                    SqlParameter parameterOrgName = new SqlParameter("@cName", orgName);
                    SqlParameter parameterOrgShortName = new SqlParameter("@cSname", orgShortName);
                    SqlParameter parameterOrgForm = new SqlParameter("@cForm", orgForm);
                    SqlParameter parameterOrgBossName = new SqlParameter("@cBossFio", orgBossName);
                    SqlParameter parameterOrgBossPosition = new SqlParameter("@cBossPost", orgBossPosition);
                    SqlParameter parameterOrgBossPhone = new SqlParameter("@cBossPhone", orgBossPhone);
                    SqlParameter parameterOrgBossDocument = new SqlParameter("@cBossDocument", orgBossDocument);
                    SqlParameter parameterOrgPhone = new SqlParameter("@cPhone", orgPhone);
                    SqlParameter parameterOrgFax = new SqlParameter("@cFax", orgFax);
                    SqlParameter parameterOrgEmail = new SqlParameter("@cEmail", orgEmail);
                    SqlParameter parameterOrgInn = new SqlParameter("@cInn", orgInn);
                    SqlParameter parameterOrgKpp = new SqlParameter("@cCppu", orgKpp);
                    SqlParameter parameterMailAdres = new SqlParameter("@cPostAddress", mailAdress);
                    SqlParameter parameterOrgStatus = new SqlParameter("@cStateSupport", orgStatus);

                    SqlParameter parameterContactFio = new SqlParameter("@cContactFio", contactFio);
                    SqlParameter parameterContactPosition = new SqlParameter("@cContactPosition", contactPosition);
                    SqlParameter parameterContactPhone = new SqlParameter("@cContactPhone", contactPhone);

                    SqlParameter parameterBankName = new SqlParameter("@cBankName", bankName);
                    SqlParameter parameterBankAccount = new SqlParameter("@cBankAccount", bankAccount);

                    // This is where smp reaches @cSmp. The @cBankDetails parameter in the shared
                    // list carries bandDetails.
                    SqlParameter paramAuthor = new SqlParameter("@cSmp", smp);

                    parameters = new SqlParameter[]
                        {
                            parameterLogin,parameterPassword,parameterStatus,parameterUserType,parameterOksmCode,
                            parameterSign,parameterSignStr,paramJuridicalAddr,parameterOrgName,parameterOrgShortName,
                            parameterOrgForm,parameterOrgBossName,parameterOrgBossPosition,parameterOrgBossPhone,parameterOrgBossDocument,
                            parameterOrgPhone,parameterOrgFax,parameterOrgEmail,
                            parameterOrgInn,parameterOrgKpp,parameterMailAdres,parameterOrgStatus,
                            parameterContactFio, parameterContactPhone,parameterContactPosition,
                            parameterBankName,parameterBankAccount,paramDoverFio,paramSmp,paramAuthor,parameterRes
                        };
                    break;
                // An individual entrepreneur uses the person* fields, like a natural person, but
                // also sends a postal address and bank name/account, like a legal entity.
                case "Индивидуальный предприниматель":
                    SqlParameter parameterIpName = new SqlParameter("@cName", personName);
                    SqlParameter parameterIpShortName = new SqlParameter("@cSname", personName);
                    SqlParameter parameterIpPhone = new SqlParameter("@cPhone", personPhone);
                    SqlParameter parameterIpFax = new SqlParameter("@cFax", personFax);
                    SqlParameter parameterIpIpEMail = new SqlParameter("@cEmail", personEMail);
                    SqlParameter parameterIpDocument = new SqlParameter("@cBossDocument", personDocument);
                    SqlParameter parameterIpInn = new SqlParameter("@cInn", personInn);

                    SqlParameter parameterIpMailAdres = new SqlParameter("@cPostAddress", mailAdress);

                    SqlParameter parameterIpBankName = new SqlParameter("@cBankName", bankName);
                    SqlParameter parameterIpBankAccount = new SqlParameter("@cBankAccount", bankAccount);

                    SqlParameter paramAuthorIp = new SqlParameter("@cSmp", smp);

                    parameters = new SqlParameter[]
                        {
                            parameterIpShortName,parameterLogin,parameterSign,parameterSignStr,parameterPassword,
                            parameterStatus,parameterUserType,parameterOksmCode,paramJuridicalAddr,
                            parameterIpName,parameterIpPhone,parameterIpFax,parameterIpIpEMail,
                            parameterIpDocument,parameterIpInn,parameterIpMailAdres,
                            parameterIpBankName,parameterIpBankAccount,paramDoverFio,paramSmp,paramAuthorIp,parameterRes
                        };
                    break;
                default:
                    // Any userType other than the three literal strings above leaves parameters
                    // null, and the call below still runs with it.
                    parameters = null;
                    break;
            }

            try
            {
                // Runs under the guest connection string and the configured command timeout of the
                // current UserID.
                SqlHelper.ExecuteNonQuery(UserID.Current.GuestConnectionString, CommandType.StoredProcedure, "GZW_USER_ADD", UserID.Current.CommandTimeout, parameters);
                // Reading Value is valid only after execution has filled in the output parameter.
                return parameterRes.Value.ToString();
            }
            catch (SqlException e)
            {
                // The SQL failure is logged with the procedure, the message and the SQL line, then
                // rethrown unchanged, so callers still see the SqlException.
                Logger.Error(string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber));
                throw;
            }
        }

        /// <summary>
        /// Зарегистрировать вновь зарегистрированного поставщика в БД оператора, с превоначнально установленными паролем и логином
        /// </summary>
        /// <param name="login">Имя</param>
        /// <param name="password">Пароль</param>
        /// <param name="orgName">Имя организации</param>
        /// <param name="orgShortName">Короткое имя организации</param>
        /// <param name="orgForm">Форма организации</param>
        /// <param name="buyerLink">Заказчик по которому регестрируется поставщик</param>
        /// <param name="orgInn">ИНН</param>
        /// <param name="orgKpp">КПП</param>
        /// <param name="orgPhone">Телефон</param>
        /// <param name="orgFax">Факс</param>
        /// <param name="orgEmail">email</param>
        /// <param name="orgBossPosition">Должность руководителя организации</param>
        /// <param name="orgBossName">Имя руководителя организации</param>
        /// <param name="orgBossDocument">Документ руководителя организации</param>
        /// <param name="contactFio">ФИО контактного лица</param>
        /// <param name="contactPosition">Позиция контактного лица</param>
        /// <param name="contactPhone">Телефон контактного лица</param>
        /// <param name="contactFax">Факс контактного лица</param>
        /// <param name="contactEmail">email контактного лица</param>
        /// <param name="buhFio">Фамилия И.О. главного бухгалтера</param>
        /// <param name="bankName">Имя банка</param>
        /// <param name="bankAccount">Номер счета</param>
        /// <param name="legalAdress">Юридический адрес</param>
        /// <param name="city">город</param>
        /// <param name="mailAdress">Почтовый адрес</param>
        /// <returns>Результат операции или текст ошибки SQL</returns>
        public static string AddOpUserRegInfo(string login, string password, string orgName, string orgShortName, string orgForm,
            string buyerLink, string orgInn, string orgKpp, string orgPhone, string orgFax, string orgEmail,
            string orgBossPosition, string orgBossName, string orgBossDocument,
            string contactFio, string contactPosition, string contactPhone,string contactFax,string contactEmail,
            string buhFio,string bankName, string bankAccount, string legalAdress,string city, string mailAdress
            )
        {
            // Empty bank fields are turned into null here too. No other field is normalized.
            if (bankName == "")
            {
                bankName = null;
            }
            if (bankAccount == "")
            {
                bankAccount = null;
            }

            SqlParameter parameterRes = new SqlParameter("@cRes", SqlDbType.VarChar, 254);
            parameterRes.Direction = ParameterDirection.Output;

            SqlParameter parameterLogin = new SqlParameter("@cLogin", login);
            SqlParameter parameterPassword = new SqlParameter("@cPassword ", password);

            SqlParameter parameterName = new SqlParameter("@cName ", orgName);
            SqlParameter parameterSName = new SqlParameter("@cSName ", orgShortName);
            SqlParameter parameterStatus = new SqlParameter("@cStatus", "0");

            SqlParameter paramJuridicalAddr = new SqlParameter("@cJuridicalAddress", legalAdress);
            SqlParameter parameterInn = new SqlParameter("@cInn", orgInn);

            SqlParameter parameterContactFio = new SqlParameter("@cContactFio", contactFio);
            SqlParameter parameterContactPosition = new SqlParameter("@cContactPosition", contactPosition);
            SqlParameter parameterContactPhone = new SqlParameter("@cContactPhone", contactPhone);
            SqlParameter parameterContactFax = new SqlParameter("@cContactFax", contactFax);
            SqlParameter parameterContactEmail = new SqlParameter("@cContactEmail", contactEmail);

            SqlParameter parameterBankName = new SqlParameter("@cBankName", bankName);
            SqlParameter parameterBankAccount = new SqlParameter("@cBankAccount", bankAccount);
            SqlParameter parameterMailAdress = new SqlParameter("@cPostAddress", mailAdress);

            SqlParameter parameterOrgBossName = new SqlParameter("@cBossFio", orgBossName);
            SqlParameter parameterOrgBossPosition = new SqlParameter("@cBossPosn", orgBossPosition);
            SqlParameter parameterOrgBossDocument = new SqlParameter("@cBossDocument", orgBossDocument);

            SqlParameter parameterOrgKpp = new SqlParameter("@cCppu", orgKpp);
            SqlParameter parameterOrgPhone = new SqlParameter("@cPhone", orgPhone);
            SqlParameter parameterOrgFax = new SqlParameter("@cFax", orgFax);
            SqlParameter parameterOrgEmail = new SqlParameter("@cEmail", orgEmail);

            SqlParameter parameterOrgForm = new SqlParameter("@cForm", orgForm);

            SqlParameter parameterBuyerLink = new SqlParameter("@cBuyerLink", buyerLink);

            SqlParameter parameterBuhFio = new SqlParameter("@cBuhFio", buhFio);

            // @cRes is listed first here and last in AddUserRegInfo. Binding is by parameter name,
            // so the position does not matter.
            SqlParameter[] parameters = new SqlParameter[]
                        {
                            parameterRes,parameterName,parameterSName,parameterLogin,parameterPassword,
                            parameterStatus,paramJuridicalAddr,parameterInn,parameterContactFio, parameterContactPosition,
                            parameterContactPhone,parameterContactFax,parameterContactEmail,parameterBankName,parameterBankAccount,
                            parameterMailAdress,parameterOrgBossName,parameterOrgBossPosition,parameterOrgBossDocument,parameterOrgKpp,
                            parameterOrgPhone,parameterOrgFax,parameterOrgEmail,parameterOrgForm,parameterBuyerLink,parameterBuhFio
                        };
            try{
                // The insert into the operator database is bracketed by Login("register") before
                // it and Login("stopRegister") after it. Both calls use the same base address.
                LoginManager.Login("register", "", ProcurementUtil.GetBaseAddress());
                // Uses UserID.Current.ConnectionString, not the guest connection used by
                // AddUserRegInfo, with a fixed timeout value of 1000.
                SqlHelper.ExecuteNonQuery(UserID.Current.ConnectionString, CommandType.StoredProcedure, "GZW_OP_USER_ADD",1000, parameters);
                LoginManager.Login("stopRegister", "", ProcurementUtil.GetBaseAddress());
                return parameterRes.Value.ToString();
            }
            catch (SqlException e)
            {
                // On a SQL failure the "stopRegister" login still runs. The error text is then
                // returned instead of thrown, so callers get either the @cRes value or an SQL
                // message as a plain string.
                LoginManager.Login("stopRegister", "", ProcurementUtil.GetBaseAddress());
                // Single quotes are removed from the SQL message before it is returned.
                return e.Message.Replace("'","");
            }
        }

        /// <summary>
        /// Экранировать значение для строкового литерала SQL.
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Экранированное значение</returns>
        private static string SqlQuote(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, for
            // example a'b becomes a''b. null passes through, and string.Format then inserts it as
            // an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Существует ли заказчик с именем и ИНН.
        /// </summary>
        /// <param name="inn">ИНН заказчика</param>
        /// <param name="name">Имя заказчика</param>
        /// <returns>результат проверки на существование.</returns>
        public static string InnNameExistsGz(string inn, string name)
        {
            // Builds a literal call to the scalar function GZW_IS_INN_NAME_GZ with both values
            // quoted. The result is whatever SqlCommon.GetScalar returns as a string.
            return SqlCommon.GetScalar(string.Format("select dbo.[GZW_IS_INN_NAME_GZ]('{0}','{1}')", SqlQuote(inn), SqlQuote(name)));
        }

        /// <summary>
        /// Существует ли заказчик с таким ИНН.
        /// </summary>
        /// <param name="inn">ИНН заказчика</param>
        /// <returns>Существует ли заказчик с таким ИНН</returns>
        public static string InnExistsGz(string inn, string type)
        {
            // Only inn goes into the query. The type argument is not used in building it.
            return SqlCommon.GetScalar(string.Format("select dbo.[GZW_IS_INN_GZ]('{0}')", SqlQuote(inn)));
        }

        /// <summary>
        /// Returns the link_up stored in s_corr_app for the login. If none is found, it falls back
        /// to the result of admin_is_user_exists, so the returned int can come from either source.
        /// </summary>
        public static int GetLoginInfo(string login)
        {
            int res = 0;

            // A null login throws here, before any connection is opened.
            login = login.Trim();
            SqlConnection conn = new SqlConnection(UserID.ConnString);
            // Matches rows whose value equals the login and whose object is the id that obj_id
            // returns for 'COLUMN_DICT_POSTGZ_LOG'. The login is passed as a parameter, not
            // concatenated into the SQL.
            SqlCommand cmd = new SqlCommand("SELECT [link_up] from s_corr_app WHERE [value]=@login AND [object]=dbo.obj_id('COLUMN_DICT_POSTGZ_LOG')", conn);
            cmd.Parameters.AddWithValue("@login", login);
            cmd.CommandTimeout = 1000;
            cmd.CommandType = CommandType.Text;

            try
            {
                conn.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr != null)
                {
                    if (rdr.HasRows)
                    {
                        // Only the first row is read. Later matching rows are ignored.
                        rdr.Read();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            if (rdr.GetName(i).Equals("link_up"))
                            {
                                res = rdr.GetInt32(i);
                                break;
                            }
                        }
                    }
                }
                conn.Close();
            }
            catch (SqlException e)
            {
                // Appends the procedure, message and SQL line to HelpLink with a <br> prefix, then
                // rethrows the same exception object.
                e.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber);
                throw e;
            }
            // A result of 0, from no row or from link_up being 0, triggers the second query. Any
            // non-zero link_up is returned directly.
            if (res != 0)
            {
                return res;
            }
            else
            {
                SqlParameter parameterRes = new SqlParameter("@nRes", SqlDbType.Int);
                parameterRes.Direction = ParameterDirection.Output;

                // The login is sent as VarChar(50) to the stored procedure.
                SqlParameter parameterLogin = new SqlParameter("@cLoginName", SqlDbType.VarChar, 50);
                parameterLogin.Value = login;

                // Reuses the same SqlConnection object, which the first query closed, so it is
                // opened again here.
                SqlCommand cmd2 = new SqlCommand("admin_is_user_exists", conn);
                cmd2.CommandTimeout = 1000;
                cmd2.CommandType = CommandType.StoredProcedure;
                cmd2.Parameters.Add(parameterLogin);
                cmd2.Parameters.Add(parameterRes);

                try
                {
                    conn.Open();
                    cmd2.ExecuteNonQuery();
                    // @nRes is an output parameter, read only after ExecuteNonQuery. Its value
                    // becomes the method's return value.
                    res = Convert.ToInt32(parameterRes.Value);
                    conn.Close();
                }
                catch (SqlException e)
                {
                    e.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber);
                    throw e;
                }
                return res;
            }
        }

        /// <summary>
        /// Получить имя организации которой принадлежит текущий пользователь.
        /// </summary>
        /// <returns>Имя организации которой принадлежит текущий пользователь.</returns>
        public static string GetCurrentUserOrganizationName()
        {
            String res = null;
            SqlConnection conn = new SqlConnection(UserID.ConnString);
            // GZW_USER_GET_CORR takes no parameters. Which user it reports on is decided by the
            // connection from UserID.ConnString.
            SqlCommand cmd = new SqlCommand("GZW_USER_GET_CORR", conn);
            cmd.CommandTimeout = 1000;
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                conn.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr != null)
                {
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            // Looks for the CORR_NAME column by exact name in the first row. If
                            // there are no rows or no such column, res stays null and null is
                            // returned.
                            if (rdr.GetName(i).Equals("CORR_NAME"))
                            {
                                res = rdr.GetString(i);
                                break;
                            }
                        }
                    }
                }
                conn.Close();
            }
            catch (SqlException e)
            {
                e.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber);
                throw e;
            }
            catch (System.Exception e)
            {
                // Non-SQL failures get a Russian note appended to HelpLink and are rethrown. SQL
                // failures carry the procedure and line details instead.
                e.HelpLink += "Ошибка при получении сведений об организации пользователя";
                throw e;
            }
            return res;
        }

        /// <summary>
        /// Существует ли поставщик с таким ИНН
        /// </summary>
        /// <param name="inn">ИНН поставщика</param>
        /// <returns>Существует ли поставщик с таким ИНН</returns>
        public static int InnExists(string inn)
        {
            int res = 0;
            // An INN that fails the format or checksum test returns 0 without touching the
            // database, so 0 means either "invalid" or "not found".
            if (!CodeValueController.IsCorrectInn(inn))
            {
                return res;
            }
            SqlConnection conn = new SqlConnection(UserID.ConnString);
            // Returns the link column of the first s_corr row with this INN, or 0 if there is
            // none.
            SqlCommand cmd = new SqlCommand("SELECT [link] FROM s_corr WHERE [inn] = @inn", conn);
            cmd.Parameters.AddWithValue("@inn", inn);
            cmd.CommandTimeout = 1000;
            cmd.CommandType = CommandType.Text;
            try
            {
                conn.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr != null)
                {
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            if (rdr.GetName(i).Equals("link"))
                            {
                                res = rdr.GetInt32(i);
                                break;
                            }
                        }
                    }
                }
                conn.Close();
            }
            catch (SqlException e)
            {
                e.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber);
                throw e;
            }
            catch (System.Exception e)
            {
                e.HelpLink += "Ошибка при получении сведений об ИНН";
                throw e;
            }
            return res;
        }

        /// <summary>
        /// Добавить нового поставщика.
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="code">Код</param>
        /// <param name="sname">Краткое наименование</param>
        /// <param name="name">Наименование</param>
        /// <param name="juridicalAddress">Юридический адрес</param>
        /// <param name="postAddress">Почтовый адрес</param>
        /// <param name="phone">Телефон</param>
        /// <param name="fax">Факс</param>
        /// <param name="email">email</param>
        /// <param name="bossFio">ФИО руководителя</param>
        /// <param name="bossPost">Должность руководителя</param>
        /// <param name="bossPhone">Телефон руководителя</param>
        /// <param name="bossDocument">Документ руководителя</param>
        /// <param name="contactFio">ФИО контактного лица</param>
        /// <param name="additionalInfo">Дополнительные сведения</param>
        /// <returns>Результат выполнения операции.</returns>
        public static int AddCorr(string inn, string code, string sname, string name, string juridicalAddress, string postAddress, string phone,
            string fax, string email, string bossFio, string bossPost,
            string bossPhone, string bossDocument, string contactFio, string additionalInfo)
        {
            // @nLink is the only output parameter. GZW_CORR_ADD sets it to the new supplier's
            // link, which the method returns.
            SqlParameter parameterLink = new SqlParameter("@nLink", SqlDbType.Int);
            parameterLink.Direction = ParameterDirection.Output;
            // Each input is declared as VarChar with an explicit size, from 5 for @cCode up to
            // 8000 for @cAdditionalInfo. The sizes set how much of each value is sent.
            SqlParameter parameterInn = new SqlParameter("@cInn", SqlDbType.VarChar, 13);
            parameterInn.Value = inn;
            SqlParameter parameterCode = new SqlParameter("@cCode", SqlDbType.VarChar, 5);
            parameterCode.Value = code;
            SqlParameter parameterSname = new SqlParameter("@cSname", SqlDbType.VarChar, 45);
            parameterSname.Value = sname;
            SqlParameter parameterName = new SqlParameter("@cName", SqlDbType.VarChar, 250);
            parameterName.Value = name;
            SqlParameter parameterJuridicalAddress = new SqlParameter("@cJuridicalAddress", SqlDbType.VarChar, 250);
            parameterJuridicalAddress.Value = juridicalAddress;
            SqlParameter parameterPostAddress = new SqlParameter("@cPostAddress", SqlDbType.VarChar, 250);
            parameterPostAddress.Value = postAddress;
            SqlParameter parameterPhone = new SqlParameter("@cPhone", SqlDbType.VarChar, 100);
            parameterPhone.Value = phone;
            SqlParameter parameterFax = new SqlParameter("@cFax", SqlDbType.VarChar, 100);
            parameterFax.Value = fax;
            SqlParameter parameterEmail = new SqlParameter("@cEmail", SqlDbType.VarChar, 50);
            parameterEmail.Value = email;
            SqlParameter parameterBossFio = new SqlParameter("@cBossFio", SqlDbType.VarChar, 100);
            parameterBossFio.Value = bossFio;
            SqlParameter parameterBossPost = new SqlParameter("@cBossPost", SqlDbType.VarChar, 50);
            parameterBossPost.Value = bossPost;
            SqlParameter parameterbossPhone = new SqlParameter("@cBossPhone", SqlDbType.VarChar, 100);
            parameterbossPhone.Value = bossPhone;
            SqlParameter parameterBossDocument = new SqlParameter("@cBossDocument", SqlDbType.VarChar, 50);
            parameterBossDocument.Value = bossDocument;
            SqlParameter parameterContactFio = new SqlParameter("@cContactFio", SqlDbType.VarChar, 100);
            parameterContactFio.Value = contactFio;
            SqlParameter parameterAdditionalInfo = new SqlParameter("@cAdditionalInfo", SqlDbType.VarChar, 8000);
            parameterAdditionalInfo.Value = additionalInfo;

            SqlConnection conn = new SqlConnection(UserID.ConnString);
            SqlCommand cmd = new SqlCommand("GZW_CORR_ADD", conn);
            cmd.CommandTimeout = 1000;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(parameterInn);
            cmd.Parameters.Add(parameterCode);
            cmd.Parameters.Add(parameterSname);
            cmd.Parameters.Add(parameterName);
            cmd.Parameters.Add(parameterJuridicalAddress);
            cmd.Parameters.Add(parameterPostAddress);
            cmd.Parameters.Add(parameterPhone);
            cmd.Parameters.Add(parameterFax);
            cmd.Parameters.Add(parameterEmail);
            cmd.Parameters.Add(parameterBossFio);
            cmd.Parameters.Add(parameterBossPost);
            cmd.Parameters.Add(parameterbossPhone);
            cmd.Parameters.Add(parameterBossDocument);
            cmd.Parameters.Add(parameterContactFio);
            cmd.Parameters.Add(parameterAdditionalInfo);
            cmd.Parameters.Add(parameterLink);
            try
            {
                conn.Open();
                cmd.ExecuteNonQuery();
                // Convert.ToInt32 turns the output value, typed object, into an int after
                // execution.
                return Convert.ToInt32(parameterLink.Value);
            }
            catch (SqlException e)
            {
                e.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", e.Procedure, e.Message, e.LineNumber);
                throw e;
            }
            catch (System.Exception e)
            {
                e.HelpLink += "Ошибка при регистрации нового поставщика";
                throw e;
            }
            finally
            {
                // The connection is closed on success and on every exception path, because the
                // close sits in finally.
                conn.Close();
            }
        }
    }
}
