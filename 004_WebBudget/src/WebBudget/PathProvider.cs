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
        /// Физическая папка временных файлов приложения: TEMP/&lt;папка&gt; (без "\\" в конце).
        /// </summary>
        public static string TempFolder
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath, "TEMP", SubTempFolder); }
        }

        /// <summary>
        /// Папка временных файлов приложения относительно корня сайта (для ссылок): TEMP/&lt;папка&gt;.
        /// </summary>
        public static string TempFolderWithoutPath
        {
            get { return "TEMP/" + SubTempFolder; }
        }

        public string RealServerAddress
        {
            get { return m_realServerAddress; }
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

        /// <summary>
        /// Физическая папка печатных форм пользователя: TEMP/&lt;база&gt;/USERS/&lt;пользователь&gt;/PRINT/&lt;путь&gt;;
        /// создаётся при отсутствии.
        /// </summary>
        public string MapUserPhisicalPrint(string relativePath)
        {
            return Directory(UserPrintDir(relativePath));
        }

        public string MapUserVirtualPrint(string relativePath)
        {
            return UserPrintDir(relativePath);
        }

        private string UserPrintDir(string relativePath)
        {
            return string.Format("TEMP/{0}/USERS/{1}/PRINT/{2}", m_dataBase, m_userName, Normalize(relativePath));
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
