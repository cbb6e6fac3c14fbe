using System;

namespace Allabex.WCF.Common
{
    /// <summary>
    /// Адрес сервиса.
    /// </summary>
    public class ConnectionParams
    {
        public ConnectionParams(string serviceAddress)
        {
            if (string.IsNullOrEmpty(serviceAddress))
                throw new ArgumentException("Не задан адрес сервиса", "serviceAddress");
            ServiceAddress = serviceAddress.TrimEnd('/');
        }

        public string ServiceAddress { get; private set; }
    }

    /// <summary>
    /// Пользователь, от имени которого идёт обращение к сервису (папка пользователя на сервисе).
    /// </summary>
    public class CredentialInfo
    {
        public string UserName { get; set; }
    }
}
