using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Allabex.Core.Data;

namespace Allabex.Core.Configuration
{
    /// <summary>
    /// Настройки комплекса из раздела appSettings файла конфигурации и сборка доменных объектов.
    /// </summary>
    public class SystemSettings
    {
        private static SystemSettings m_instance;

        public static SystemSettings Instance
        {
            get { return m_instance ?? (m_instance = new SystemSettings()); }
        }

        /// <summary>
        /// Загружает сборку доменных объектов из папки bin и читает настройки.
        /// </summary>
        /// <param name="domainAssemblyFile">Имя файла сборки, например "Allabex.Budget.DomainObjects.dll"</param>
        /// <param name="required">Истина - отсутствие сборки прерывает запуск</param>
        public static void Initialize(string domainAssemblyFile, bool required)
        {
            var settings = new SystemSettings();
            string binPath = HostingEnvironment.IsHosted ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.Combine(binPath, domainAssemblyFile);
            if (File.Exists(path))
                settings.DomainAssembly = Assembly.LoadFrom(path);
            else if (required)
                throw new FileNotFoundException("Не найдена сборка доменных объектов " + path, path);
            m_instance = settings;
        }

        private SystemSettings()
        {
            Server = ConfigurationManager.AppSettings["Server"];
            DataBase = ConfigurationManager.AppSettings["DataBase"];
            DataSourceType = string.Equals(ConfigurationManager.AppSettings["DataSourceType"], "Oracle", StringComparison.OrdinalIgnoreCase)
                ? DataSourceTypes.Oracle
                : DataSourceTypes.SqlServer;
            NumDaysWarnBeforeCertEnd = IntSetting("NumDaysWarnBeforeCertEnd", 30);
            AlternativeUploadService = ConfigurationManager.AppSettings["AlternativeUploadService"];
            ReportService = ConfigurationManager.AppSettings["ReportService"];
            WebserviceTimeout = IntSetting("WebserviceTimeout", 600);
        }

        public Assembly DomainAssembly { get; private set; }
        public string Server { get; private set; }
        public string DataBase { get; private set; }
        public DataSourceTypes DataSourceType { get; private set; }

        /// <summary>
        /// За сколько дней до окончания срока действия сертификата предупреждать пользователя.
        /// </summary>
        public int NumDaysWarnBeforeCertEnd { get; private set; }

        /// <summary>
        /// Адрес сервиса передачи файлов.
        /// </summary>
        public string AlternativeUploadService { get; private set; }

        /// <summary>
        /// Адрес сервиса отчётов.
        /// </summary>
        public string ReportService { get; private set; }

        /// <summary>
        /// Время ожидания ответа сервиса, с.
        /// </summary>
        public int WebserviceTimeout { get; private set; }

        private static int IntSetting(string name, int defaultValue)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[name], out value) ? value : defaultValue;
        }
    }
}
