using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using Allabex.Core;
using Allabex.Core.Data;
using Allabex.Core.Exceptions;

namespace WebBudget
{
    /// <summary>
    /// Пользователь, вошедший в комплекс: подключается к базе данных под своим именем и паролем
    /// (проверка подлинности SQL Server), хранит строки подключения и настройки сеанса.
    /// Текущий пользователь хранится в сессии.
    /// </summary>
    public class UserID
    {
        private const string SESSION_KEY = "WebBudget.UserID";
        private const int LOGIN_FAILED = 18456;

        private readonly string m_password;

        /// <summary>
        /// Вход в комплекс: подключение к базе данных и чтение сведений о пользователе
        /// (процедура web_get_user_info). При успехе пользователь становится текущим.
        /// </summary>
        /// <param name="sType">Тип источника: "0" - Oracle, "1" - SQL Server</param>
        public UserID(string name, string pass, string database, string server, string realServerAddress, string sType)
        {
            Name = name;
            m_password = pass;
            DataBase = database;
            SqlServer = server;
            RealServerAddress = realServerAddress;
            SType = sType;
            CommandTimeout = IntSetting("CommandTimeout", 600);

            try
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var start = new SqlCommand(ConnStartSQL, connection))
                        start.ExecuteNonQuery();
                    using (var command = new SqlCommand("web_get_user_info", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = CommandTimeout;
                        command.Parameters.Add(new SqlParameter("@cLogin", SqlDbType.VarChar, 128) { Value = name });
                        var info = new DataTable();
                        new SqlDataAdapter(command).Fill(info);
                        if (info.Rows.Count == 0)
                            throw new AuthorizationException(string.Format("Пользователь {0} не зарегистрирован в базе данных {1}.", name, database),
                                AuthorizationExceptionType.LoginFailed, null);
                        DataRow row = info.Rows[0];
                        UID = Convert.ToString(row["uid"]);
                        Adm = row["adm"] == DBNull.Value ? 0 : Convert.ToInt32(row["adm"]);
                        ControlPanelType = row["control_panel_type"] == DBNull.Value ? 0 : Convert.ToInt32(row["control_panel_type"]);
                        DBVersion = Convert.ToString(row["db_version"]);
                    }
                }
            }
            catch (SqlException ex)
            {
                if (ex.Number == LOGIN_FAILED)
                    throw new AuthorizationException("Неверное имя пользователя или пароль.", AuthorizationExceptionType.LoginFailed, ex);
                throw new AuthorizationException(string.Format("Ошибка подключения к базе данных {0} на сервере {1}: {2}", database, server, ex.Message),
                    AuthorizationExceptionType.CommonWarning, ex);
            }

            ConnectionSettings = new ConnectionSettings
            {
                ConnectionString = ConnectionString,
                CommandTimeout = CommandTimeout,
                StartSql = ConnStartSQL
            };
            ProjectClass = new ProjectClass(server, database);
            Current = this;
            ApplicationContext.Current.UserName = name;
        }

        /// <summary>
        /// Посетитель, ещё не вошедший в комплекс: имя пользователя не задано.
        /// </summary>
        private UserID()
        {
            CommandTimeout = IntSetting("CommandTimeout", 600);
        }

        /// <summary>
        /// Текущий пользователь сессии; до входа - посетитель без имени, вне запроса - null.
        /// </summary>
        public static UserID Current
        {
            get
            {
                var context = HttpContext.Current;
                return context == null || context.Session == null ? null : context.Session[SESSION_KEY] as UserID ?? new UserID();
            }
            set { HttpContext.Current.Session[SESSION_KEY] = value; }
        }

        /// <summary>
        /// Строка подключения текущего пользователя.
        /// </summary>
        public static string ConnString
        {
            get { return Current.ConnectionString; }
        }

        /// <summary>
        /// Время ожидания команды текущего пользователя, с.
        /// </summary>
        public static int CmdTimeout
        {
            get { return Current.CommandTimeout; }
        }

        /// <summary>
        /// Скрипт, выполняемый в начале каждого соединения с базой данных.
        /// </summary>
        public static string ConnStartSQL
        {
            get { return "SET DATEFORMAT dmy"; }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Сервер и база данных; строка подключения строится по их текущим значениям.
        /// </summary>
        public string SqlServer { get; set; }
        public string DataBase { get; set; }
        public string RealServerAddress { get; private set; }
        public string SType { get; private set; }
        public int CommandTimeout { get; private set; }

        public string ConnectionString
        {
            get { return BuildConnectionString(SqlServer, DataBase, Name, m_password); }
        }

        private static string BuildConnectionString(string server, string database, string login, string password)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                UserID = login,
                Password = password,
                ApplicationName = "WebBudget"
            }.ConnectionString;
        }

        /// <summary>
        /// Строка подключения общедоступных страниц (регистрация, вход гостя): они входят в комплекс
        /// гостем, если в сеансе ещё никто не вошёл, и работают под пользователем сеанса; посетитель,
        /// ещё не вошедший, читает под гостем из настроек guestLogin, guestPassword.
        /// </summary>
        public string GuestConnectionString
        {
            get
            {
                if (Name != null)
                    return ConnectionString;
                var settings = Allabex.Core.Configuration.SystemSettings.Instance;
                return BuildConnectionString(settings.Server, settings.DataBase,
                    ConfigurationManager.AppSettings["guestLogin"], ConfigurationManager.AppSettings["guestPassword"]);
            }
        }

        /// <summary>
        /// Идентификатор пользователя базы данных (sysusers.uid).
        /// </summary>
        public string UID { get; private set; }

        /// <summary>
        /// Признак администратора комплекса (1 - администратор).
        /// </summary>
        public int Adm { get; private set; }

        public bool IsAdmin
        {
            get { return Adm == 1; }
        }

        /// <summary>
        /// Признак администратора настроек (@Adm процедуры admin_Obj_Prop_Value): 1 - администратор.
        /// </summary>
        public int UserNastrAdm
        {
            get { return Adm; }
        }

        /// <summary>
        /// Версия базы данных Бюджет-КС.
        /// </summary>
        public string DBVersion { get; private set; }

        /// <summary>
        /// Вид панели управления: 0 - основная, иначе - вторая.
        /// </summary>
        public int ControlPanelType { get; private set; }

        /// <summary>
        /// Выполнять запросы от имени пользователя через SETUSER (настройка UseSetUser = "yes").
        /// </summary>
        public bool UseSetUser
        {
            get { return m_useSetUser ?? Utils.IsStringsEqual(ConfigurationManager.AppSettings["UseSetUser"], "yes"); }
            set { m_useSetUser = value; }
        }
        private bool? m_useSetUser;

        public string NameSetUser
        {
            get { return m_nameSetUser ?? Name; }
            set { m_nameSetUser = value; }
        }
        private string m_nameSetUser;

        /// <summary>
        /// Кэширование справочников, схем форм и панелей инструментов (настройки cacheDicts,
        /// cacheSchemas, cacheToolBars = "yes").
        /// </summary>
        public bool IsDictsCaching
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheDicts"], "yes"); }
        }

        public bool IsSchemasCaching
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheSchemas"], "yes"); }
        }

        public bool IsToolBarsCaching
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["cacheToolBars"], "yes"); }
        }

        /// <summary>
        /// Подпись образа первичного документа при его сохранении (настройка SignPrimaryImageOnSave = "yes").
        /// </summary>
        public bool SignPrimaryImageOnSave
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["SignPrimaryImageOnSave"], "yes"); }
        }

        /// <summary>
        /// Разбор КБК в пакетах (настройка KBKEnabled = "yes") и его новый режим (KBKNewMode = "yes").
        /// </summary>
        public bool KBKEnabled
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["KBKEnabled"], "yes"); }
        }

        public bool KBKNewMode
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["KBKNewMode"], "yes"); }
        }

        /// <summary>
        /// АРМ руководителя (карта) доступен (настройка MapEnabled = "yes"); всплывающая информация
        /// о районе на карте отключена (DisablePopupInfo = "yes"); сдвиг в днях от текущего
        /// операционного дня до даты отчетов, открываемых с карты (ReportFromMapDiffDays, по умолчанию 0).
        /// </summary>
        public bool MapEnabled
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["MapEnabled"], "yes"); }
        }

        public bool DisablePopupInfo
        {
            get { return Utils.IsStringsEqual(ConfigurationManager.AppSettings["DisablePopupInfo"], "yes"); }
        }

        public int ReportFromMapDiffDays
        {
            get
            {
                int days;
                return int.TryParse(ConfigurationManager.AppSettings["ReportFromMapDiffDays"], out days) ? days : 0;
            }
        }

        /// <summary>
        /// Название комплекса (настройка ComplexName).
        /// </summary>
        public string ComplexName
        {
            get { return ConfigurationManager.AppSettings["ComplexName"]; }
        }

        /// <summary>
        /// Проверять легальность входа пользователя (настройка DoCheckLegalUser); проверка
        /// выключается только значением "no".
        /// </summary>
        public static bool DoCheckLegalUser
        {
            get { return !Utils.IsStringsEqual(ConfigurationManager.AppSettings["DoCheckLegalUser"], "no"); }
        }

        /// <summary>
        /// Строка подключения к базе сводной отчётности: это та же база данных пользователя.
        /// </summary>
        public string SvodConnectionString
        {
            get { return ConnectionString; }
        }

        /// <summary>
        /// Скрипт настройки сеанса, выполняемый перед запросами на новом соединении.
        /// </summary>
        public string FlagsScripts
        {
            get { return ConnStartSQL; }
        }

        /// <summary>
        /// Число строк таблицы, сохраняемых одной порцией (настройка CountGridRowsInSaveParcel).
        /// </summary>
        public int CountGridRowsInSaveParcel
        {
            get { return IntSetting("CountGridRowsInSaveParcel", 100); }
        }

        /// <summary>
        /// Физическая папка временных файлов базы данных, с разделителем в конце.
        /// </summary>
        public static string TempFolder
        {
            get { return PathProvider.TempFolder + "/"; }
        }

        private int? m_exportDBFmethod;

        /// <summary>
        /// Способ выгрузки данных отчёта (настройка ExportDBFmethod, по умолчанию 1; 5 - генератор
        /// отчётов через адаптер печати).
        /// </summary>
        public int ExportDBFmethod
        {
            get { return m_exportDBFmethod ?? (int.TryParse(ConfigurationManager.AppSettings["ExportDBFmethod"], out int method) ? method : 1); }
            set { m_exportDBFmethod = value; }
        }

        /// <summary>
        /// Упаковщик файлов отчёта для Excel-клиента (настройка PackMethod: zip или arj).
        /// </summary>
        public string PackMethod
        {
            get { return ConfigurationManager.AppSettings["PackMethod"] ?? "zip"; }
        }

        /// <summary>
        /// Версия генератора отчётов.
        /// </summary>
        public string ReportDllVersion
        {
            get { return typeof(Allabex.Core.ReportGenerator.Generator).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Папка шаблонов отчётов (настройка ReportDir; относительный путь - от корня сайта).
        /// </summary>
        public string ReportDir
        {
            get { return SiteFolder("ReportDir"); }
        }

        /// <summary>
        /// Папка шаблонов сводной отчётности (настройка SvodReportDir).
        /// </summary>
        public string SvodReportDir
        {
            get { return SiteFolder("SvodReportDir"); }
        }

        private static string SiteFolder(string name)
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings[name] ?? string.Empty);
        }

        public ConnectionSettings ConnectionSettings { get; set; }
        public ProjectClass ProjectClass { get; private set; }

        private static int IntSetting(string name, int defaultValue)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[name], out value) ? value : defaultValue;
        }

        /// <summary>
        /// Папка временных файлов базы данных относительно корня сайта (для адресов файлов в ней).
        /// </summary>
        public static string TempFolderWithoutPath
        {
            get { return "TEMP/" + PathProvider.SubTempFolder; }
        }
    }
}
