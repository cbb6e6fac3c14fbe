using System;

namespace Allabex.Core.Data
{
    /// <summary>
    /// Аргументы доменной команды и параметры подключения, на котором она выполняется
    /// (по умолчанию - копия параметров текущего пользователя).
    /// </summary>
    [Serializable]
    public class CommandArguments
    {
        private ConnectionSettings m_connectionSettings;

        public object[] Arguments { get; set; }

        public ConnectionSettings ConnectionSettings
        {
            get
            {
                if (m_connectionSettings == null)
                {
                    ConnectionSettings current = CurrentSettings();
                    if (current != null)
                        m_connectionSettings = (ConnectionSettings)current.Clone();
                }
                return m_connectionSettings;
            }
            set { m_connectionSettings = value; }
        }

        /// <summary>
        /// Команда выполняется без проверки лицензии модуля.
        /// </summary>
        public bool LicensingDisabled { get; private set; }

        public void DisableLicensing()
        {
            LicensingDisabled = true;
        }

        /// <summary>
        /// Параметры подключения текущего пользователя; до входа в комплекс - null.
        /// </summary>
        private static ConnectionSettings CurrentSettings()
        {
            try
            {
                return ApplicationContext.Current == null ? null : ApplicationContext.Current.ConnectionSettings;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }
    }

    public static class CommandArgumentsBuilder
    {
        public static CommandArguments Create(params object[] arguments)
        {
            return new CommandArguments { Arguments = arguments ?? new object[0] };
        }
    }
}
