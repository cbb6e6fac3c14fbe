using System;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Результат сохранения: код (1 - сохранено) и сообщение.
    /// </summary>
    [Serializable]
    public class SaveResult
    {
        public const int SAVED = 1;

        public int Code { get; set; }
        public string Message { get; set; }
    }
}
