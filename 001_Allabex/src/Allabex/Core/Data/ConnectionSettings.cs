namespace Allabex.Core.Data
{
    /// <summary>
    /// Вид источника данных комплекса.
    /// </summary>
    public enum DataSourceTypes
    {
        SqlServer,
        Oracle
    }

    /// <summary>
    /// Параметры подключения пользователя: строка подключения к базе данных, время ожидания
    /// команды, скрипт начала соединения, адрес и время ожидания сервиса отчётов.
    /// </summary>
    [System.Serializable]
    public class ConnectionSettings : System.ICloneable
    {
        public string ConnectionString { get; set; }
        public int CommandTimeout { get; set; }
        public string StartSql { get; set; }
        public string ServiceUrl { get; set; }
        public int ServiceTimeout { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
