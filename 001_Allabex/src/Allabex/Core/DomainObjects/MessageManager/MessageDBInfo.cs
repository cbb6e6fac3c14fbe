using System;

namespace Allabex.Core.DomainObjects.MessageManager
{
    /// <summary>
    /// Сведения о сообщениях пользователя в базе: Type - 0 информационное, 1 администратора;
    /// Count - количество непрочитанных.
    /// </summary>
    [Serializable]
    public class MessageDBInfo
    {
        public int Type { get; set; }
        public int Count { get; set; }
    }
}
