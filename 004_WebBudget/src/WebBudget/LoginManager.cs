/*
 * Signs a user in to the budget server and runs the password-related queries. Login first rejects
 * users listed in the disabledUsers setting. If the session already belongs to another user, it
 * issues a new session ID and answers "reconnect" instead of logging in. Otherwise it builds the
 * UserID from the credentials and checks that the database matches this build's major and minor
 * version. It then writes a cookie with the connection details and returns the client-info query
 * of PasswordNastrValueByMode mode 1. Failures come back either as a QueryResult with code -1 or
 * as AJAX errors.
 */
namespace WebBudget
{
    using Allabex.Core.Configuration;
    using Allabex.Core.Data;
    using Allabex.Core.DomainObjects;
    using Allabex.Core.DomainObjects.Adapters;
    using Allabex.Core.Exceptions;
    using Allabex.Webservice.Lib;
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.Web;
    using System.Web.SessionState;

    public class LoginManager
    {
        public static object Login(string name, string pass, string realServerAddress)
        {
            string server = SystemSettings.Instance.Server;
            string database = SystemSettings.Instance.DataBase;
            // Connection details come from SystemSettings; sType is "0" for Oracle and "1" for any
            // other source, and this overload turns the version check on.
            string sType = SystemSettings.Instance.DataSourceType == DataSourceTypes.Oracle ? "0" : "1";
            return Login(name, pass, database, server, realServerAddress, sType, true);
        }

        public static object Login(string name, string pass, string database, string server, string realServerAddress, string sType, bool checkVersion)
        {
            if (IsDisabledUser(name))
            {
                return new QueryResult(-1, "Данному пользователю запрещен вход в комплекс.");
            }
            // A login under the same name, compared with Utils.IsStringsEqual, passes through,
            // while a different name in a live session gets a fresh session ID and the client must
            // reconnect.
            if ((UserID.Current != null) && (!Utils.IsStringEmpty(UserID.Current.Name) && !Utils.IsStringsEqual(name, UserID.Current.Name)))
            {
                SessionIDManager manager = new SessionIDManager();
                manager.Initialize();
                string id = manager.CreateSessionID(HttpContext.Current);
                // The redirect and cookie-added flags that SaveSessionID reports are not used.
                manager.SaveSessionID(HttpContext.Current, id, out bool num, out bool num2);
                return "reconnect";
            }
            UserID user;
            try
            {
                user = new UserID(name, pass, database, server, realServerAddress, sType);
            }
            catch (AuthorizationException exception)
            {
                // A CommonWarning is raised as an AJAX error; every other authorization failure
                // becomes a -1 result carrying its message.
                if (exception.ExceptionType == AuthorizationExceptionType.CommonWarning)
                {
                    throw ErrorManager.ErrorAJAX(exception);
                }
                return new QueryResult(-1, exception.Message);
            }
            catch (Exception exception2)
            {
                throw ErrorManager.ErrorAJAX(exception2);
            }
            // A version mismatch returns -1 before the cookie is written.
            if (checkVersion && !IsRightIXTERENVersion())
            {
                string[] textArray1 = new string[] { "Текущая версия Бюджета-WEB [", "13.1.1.6515", "] не предназначена для работы с установленной версией Бюджет-КС. [", user.DBVersion, "]" };
                return new QueryResult(-1, string.Concat(textArray1));
            }
            WriteCookie(name, server, database, sType);
            Logger.Info("Вход в комплекс");
            // Mode 1 with the login name returns the user's client info as the login result.
            return PasswordNastrValueByMode(1, name, "", "");
        }

        private static bool IsRightIXTERENVersion()
        {
            try
            {
                string[] strArray = UserID.Current.DBVersion.Split(new char[] { '.' });
                string[] strArray2 = "13.1.1.6515".Split(new char[] { '.' });
                return ((Convert.ToInt32(strArray[0]) == Convert.ToInt32(strArray2[0])) && (Convert.ToInt32(strArray[1]) == Convert.ToInt32(strArray2[1])));
            }
            catch (Exception exception)
            {
                string str = $"Ошибка проверки соответствия версий [{exception.Message}]";
                Logger.Error(str);
                throw new Exception(str);
            }
        }

        private static void WriteCookie(string name, string server, string database, string sType)
        {
            // No cookie is written when the browser reports no cookie support.
            if (HttpContext.Current.Request.Browser.Cookies)
            {
                Logger.Info("Пишем куку");
                HttpCookie cookie = new HttpCookie(WBConst.COOKIE_NAME);
                cookie.Values.Add("user", name);
                cookie.Values.Add("server", server);
                cookie.Values.Add("database", database);
                cookie.Values.Add("sType", sType);
                // The cookie expires 20 days after the server's local time.
                cookie.Expires = DateTime.Now.AddDays(20.0);
                HttpContext.Current.Response.Cookies.Add(cookie);
                Logger.Info("Записали куку");
            }
        }

        private static bool IsDisabledUser(string name)
        {
            Func<string, bool> func = null;
            // An empty or missing setting blocks no one; otherwise the name is matched against
            // each comma-separated entry.
            if (Utils.IsStringEmpty(ConfigurationManager.AppSettings["disabledUsers"]))
            {
                return false;
            }
            string[] str = ConfigurationManager.AppSettings["disabledUsers"].Split(new char[] { ',' });
            string[] source = str;
            if (func == null)
            {
                func = user => Utils.IsStringsEqual(user, name);
            }
            return source.Any<string>(func);
        }

        public static string HTMLInfoApplication
        {
            get
            {
                // Builds lines separated by <br/>, including the executing assembly's build
                // version read at run time.
                string str = "";
                str = str + $"Разработчик:     {"ООО \"Разработчик\", ИСО 9001-2001 № RU.0000.00ХХ00"}<br/>";
                str = str + $"Версия:          {"13.1.1.6515"}<br/>";
                str = str + $"     (build {Assembly.GetExecutingAssembly().GetName().Version})<br/>";
                str = str + $"для сборки:      {"13" + ".02" + ".00"}<br/>";
                str = str + $"Телефон:         {"(000) 00-00-00 (многоканальный)"}<br/>";
                str = str + $"E-MAIL:          {"budget@vendor.example"}<br/>";
                str = str + $"HTTP:            {"www.vendor.example"}<br/>";
                str = str + $"FTP:             {"http://www.vendor.example"}";
                // Backslashes are doubled in the whole text before it is returned.
                return str.Replace(@"\", @"\\");
            }
        }

        public static QueryResult PasswordNastrValueByMode(int mode)
        {
            return PasswordNastrValueByMode(mode, "", "");
        }

        public static QueryResult PasswordNastrValueByMode(int mode, string oldPass, string newPass)
        {
            return PasswordNastrValueByMode(mode, "", oldPass, newPass);
        }

        public static QueryResult PasswordNastrValueByMode(int mode, string cLogin, string oldPass, string newPass)
        {
            CommandArguments commandArguments = null;
            // Mode 1 maps to client info, 2 to a password change, 3 to password expiry and 6 to
            // expiry days; any other mode leaves the arguments null and skips DisableLicensing.
            switch (mode)
            {
                case 1:
                    commandArguments = CommandArgumentsBuilder.Create(new object[] { RegistrationAdapter.PasswordMode.USER_CLIENT_INFO, cLogin });
                    break;

                case 2:
                    commandArguments = CommandArgumentsBuilder.Create(new object[] { RegistrationAdapter.PasswordMode.CHANGE_PASSWORD, oldPass, newPass });
                    break;

                case 3:
                    commandArguments = CommandArgumentsBuilder.Create(new object[] { RegistrationAdapter.PasswordMode.PASSWORD_EXPIRE });
                    break;

                case 6:
                    commandArguments = CommandArgumentsBuilder.Create(new object[] { RegistrationAdapter.PasswordMode.GET_EXPIRE_DAYS });
                    break;
            }
            if (commandArguments != null)
            {
                // Licensing is turned off for each of these calls.
                commandArguments.DisableLicensing();
            }
            // Every mode goes through the same AdminCheckPwl command, with the chosen password
            // mode as the first argument.
            QueryResult result = DomainProxy<QueryResult>.ExecuteCommand(new DomainCommand<QueryResult>(new RegistrationAdapter().AdminCheckPwl), commandArguments);
            return result;
        }
    }
}
