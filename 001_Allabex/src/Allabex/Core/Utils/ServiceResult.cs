using System;

namespace Allabex.Core.Utils
{
    /// <summary>
    /// Ответ команды сервера приложений: признак ошибки, результат и текст ошибки.
    /// </summary>
    [Serializable]
    public class ServiceResult
    {
        public bool error;
        public object result;
        public string message;
    }
}
