using System.IO;
using System.Linq;
using System.Web;
using Allabex.Core.Configuration;

namespace WebBudget
{
    /// <summary>
    /// Пути к файлам сайта текущего пользователя. Временные файлы базы данных лежат в
    /// TEMP/&lt;база данных&gt;/, файлы пользователя - в TEMP/&lt;база данных&gt;/USERS/&lt;пользователь&gt;/,
    /// протоколы выполнения - в TEMP/Protocols/&lt;база данных&gt;/ и копией в TEMP/Protocols/.
    /// </summary>
    public class PathProvider
    {
        private const string PROTOCOLS = "TEMP/Protocols";

        private readonly string m_dataBase;
        private readonly string m_userName;
        private readonly string m_realServerAddress;

        private PathProvider(UserID user)
        {
            m_dataBase = ReplaceInvalidFileNameChars(user.DataBase);
            m_userName = ReplaceInvalidFileNameChars(user.Name);
            m_realServerAddress = user.RealServerAddress;
        }

        /// <summary>
        /// Пути для текущего пользователя.
        /// </summary>
        public static PathProvider Current
        {
            get { return new PathProvider(UserID.Current); }
        }

        /// <summary>
        /// Имя, пригодное для имени файла: недопустимые символы заменены на "_".
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Папка временных файлов приложения (по базе данных из настроек): Temp/&lt;папка&gt;.
        /// </summary>
        public static string SubTempFolder
        {
            get { return ReplaceInvalidFileNameChars(SystemSettings.Instance.DataBase); }
        }

        /// <summary>
        /// Физическая папка временных файлов базы данных из настроек (TEMP/&lt;база&gt;/), с разделителем
        /// в конце; создаётся при отсутствии.
        /// </summary>
        public static string TempFolder
        {
            get { return Directory("TEMP/" + SubTempFolder) + "/"; }
        }

        /// <summary>
        /// Папка временных файлов приложения относительно корня сайта (для ссылок): TEMP/&lt;папка&gt;.
        /// </summary>
        public static string TempFolderWithoutPath
        {
            get { return "TEMP/" + SubTempFolder; }
        }

        /// <summary>
        /// Физическая папка общих файлов базы данных пользователя.
        /// </summary>
        public string CommonPhisical
        {
            get { return Directory(string.Format("TEMP/{0}", m_dataBase)); }
        }

        /// <summary>
        /// Выгрузки документов: TEMP/&lt;база&gt;/UNLOADS, физический путь и адрес.
        /// </summary>
        /// <summary>
        /// Общая папка базы относительно корня сайта: TEMP/&lt;база&gt;.
        /// </summary>
        public string CommonVirtual
        {
            get { return string.Format("TEMP/{0}", m_dataBase); }
        }

        public string CommonPhisicalUnloads
        {
            get { return Directory(CommonVirtualUnloads); }
        }

        public string CommonVirtualUnloads
        {
            get { return string.Format("TEMP/{0}/UNLOADS", m_dataBase); }
        }

        /// <summary>
        /// Печатные формы пользователя: папка PRINT в папке пользователя.
        /// </summary>
        public string MapUserPhisicalPrint(string relativePath)
        {
            return MapUserPhisical("PRINT/" + Normalize(relativePath));
        }

        public string MapUserVirtualPrint(string relativePath)
        {
            return MapUserVirtual("PRINT/" + Normalize(relativePath));
        }

        public string RealServerAddress
        {
            get { return m_realServerAddress; }
        }

        /// <summary>
        /// Отчёты генератора: папка REPGEN пользователя (для Excel - REPGEN/EXCEL), физический путь и
        /// адрес относительно корня сайта.
        /// </summary>
        public string MapPhisicalRepGen(bool excel)
        {
            return MapUserPhisical(excel ? "REPGEN/EXCEL" : "REPGEN");
        }

        public string MapVirtualRepGen(bool excel)
        {
            return MapUserVirtual(excel ? "REPGEN/EXCEL" : "REPGEN");
        }

        /// <summary>
        /// Физический путь корня сайта (без завершающего разделителя).
        /// </summary>
        public string PhisicalPath
        {
            get { return HttpRuntime.AppDomainAppPath.TrimEnd('\\', '/'); }
        }

        /// <summary>
        /// Физический путь по пути относительно корня сайта.
        /// </summary>
        public string MapPhisical(string relativePath)
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, Normalize(relativePath));
        }

        /// <summary>
        /// Физическая папка общих (не пользовательских) файлов базы данных; создаётся при отсутствии.
        /// </summary>
        public string MapCommonPhisical(string relativePath)
        {
            return Directory(string.Format("TEMP/{0}/{1}", m_dataBase, Normalize(relativePath)));
        }

        /// <summary>
        /// Физическая папка файлов пользователя: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;/&lt;папка&gt;;
        /// создаётся при отсутствии.
        /// </summary>
        public string MapUserPhisical(string relativePath)
        {
            return Directory(MapUserVirtual(relativePath));
        }

        /// <summary>
        /// Та же папка файлов пользователя относительно корня сайта.
        /// </summary>
        public string MapUserVirtual(string relativePath)
        {
            return string.Format("TEMP/{0}/USERS/{1}/{2}", m_dataBase, m_userName, Normalize(relativePath));
        }

        /// <summary>
        /// Папка сформированных отчетов пользователя (книги Excel - в подпапке EXCEL).
        /// </summary>
        public string UserRepGenPhisical(bool excel)
        {
            return MapPhisicalRepGen(excel);
        }

        public string UserRepGenVirtual(bool excel)
        {
            return MapVirtualRepGen(excel);
        }

        /// <summary>
        /// Файл полученных сообщений пользователя.
        /// </summary>
        public string IncomesPath
        {
            get { return Path.Combine(UserDirectory(), "incomes.bin"); }
        }

        /// <summary>
        /// Вложения сообщений: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;/INCOMES/.
        /// </summary>
        public string IncomesFilesPathPhis(string fileName)
        {
            return Path.Combine(Directory(IncomesDir), fileName);
        }

        public string IncomesFilesPathVirt(string fileName)
        {
            return string.Format("{0}/{1}", IncomesDir, fileName);
        }

        /// <summary>
        /// Файлы рабочего стола пользователя: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;/DESKTOP/.
        /// </summary>
        public string DesktopPathPhis(string fileName)
        {
            return Path.Combine(Directory(DesktopDir), fileName);
        }

        public string DesktopPathVirt(string fileName)
        {
            return string.Format("{0}/{1}", DesktopDir, fileName);
        }

        /// <summary>
        /// Файл настроек итогов таблицы пользователя.
        /// </summary>
        public string SummatorSettingsPath(string gridID)
        {
            return GridSettingsFile(gridID, "summator");
        }

        public string GridColumnSettingsPath(string gridID)
        {
            return GridSettingsFile(gridID, "columns");
        }

        public string GridFilterSettingsPath(string gridID)
        {
            return GridSettingsFile(gridID, "filter");
        }

        public string GridSortSettingsPath(string gridID)
        {
            return GridSettingsFile(gridID, "sort");
        }

        public string ProtocolPathVirtual(string fileName)
        {
            return string.Format("{0}/{1}/{2}", PROTOCOLS, m_dataBase, fileName);
        }

        public string ProtocolPathPhis(string fileName)
        {
            return ProtocolPathPhis(fileName, false);
        }

        /// <param name="common">Истина - путь в общей папке протоколов</param>
        public string ProtocolPathPhis(string fileName, bool common)
        {
            return Path.Combine(Directory(common ? PROTOCOLS : string.Format("{0}/{1}", PROTOCOLS, m_dataBase)), fileName);
        }


        public string IconProtocolPathPhis(string iconName)
        {
            return ProtocolPathPhis(iconName);
        }

        public string IconPathPhis(string iconName)
        {
            return Path.Combine(Directory("images"), iconName);
        }

        /// <summary>
        /// Физическая папка пользователя: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;; создаётся при отсутствии.
        /// </summary>
        public string UserPhisical
        {
            get { return UserDirectory(); }
        }

        /// <summary>
        /// Путь в папке пользователя относительно корня сайта.
        /// </summary>
        public string MapUserVirtualRelative(string relativePath)
        {
            return string.Format("TEMP/{0}/USERS/{1}/{2}", m_dataBase, m_userName, Normalize(relativePath));
        }

        /// <summary>
        /// Путь в общей папке базы данных относительно корня сайта.
        /// </summary>
        public string MapCommonVirtual(string relativePath)
        {
            return string.Format("TEMP/{0}/{1}", m_dataBase, Normalize(relativePath));
        }

        /// <summary>
        /// Файл настроек таблицы пользователя: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;/GRIDS/&lt;таблица&gt;.&lt;вид&gt;.
        /// </summary>
        private string DesktopDir
        {
            get { return string.Format("TEMP/{0}/USERS/{1}/DESKTOP", m_dataBase, m_userName); }
        }

        private string IncomesDir
        {
            get { return string.Format("TEMP/{0}/USERS/{1}/INCOMES", m_dataBase, m_userName); }
        }

        private string UserDirectory()
        {
            return Directory(string.Format("TEMP/{0}/USERS/{1}", m_dataBase, m_userName));
        }

        private string GridSettingsFile(string gridID, string kind)
        {
            string dir = Directory(string.Format("TEMP/{0}/USERS/{1}/GRIDS", m_dataBase, m_userName));
            return Path.Combine(dir, string.Format("{0}.{1}", ReplaceInvalidFileNameChars(gridID), kind));
        }

        /// <summary>
        /// Физическая папка по пути относительно корня сайта; создаётся при отсутствии.
        /// </summary>
        private static string Directory(string relativeDir)
        {
            string dir = Path.Combine(HttpRuntime.AppDomainAppPath, relativeDir);
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Normalize(string relativePath)
        {
            return (relativePath ?? string.Empty).Replace('\\', '/').TrimStart('/');
        }
    }
}
