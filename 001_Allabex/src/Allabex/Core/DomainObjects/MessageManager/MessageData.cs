/*
 * Data classes for user messages and their attachments, as filled by GetMessageUpdate, marked
 * serializable so they can be passed or stored as a whole.
 */
using System;
using System.Collections.Generic;

namespace Allabex.Core.DomainObjects.MessageManager
{
    public enum MessageState
    {
        /// <summary>
        /// GetMessageUpdate casts the state column's integer directly to this enum, so the values
        /// must match the database codes; a NULL state becomes Normal.
        /// </summary>
        Normal = 0,
        Important = 2
    }

    /// <summary>
    /// Вложенный файл сообщения.
    /// </summary>
    [Serializable]
    public class AttachedFileInfo
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Сообщение пользователю; Sender - код и имя отправителя.
    /// </summary>
    [Serializable]
    public class MessageData
    {
        public string ID { get; set; }
        /// <summary>
        /// GetMessageUpdate never sets this, so it stays false for newly loaded messages.
        /// </summary>
        public bool IsRead { get; set; }
        public MessageState State { get; set; }
        public DateTime Date { get; set; }
        public KeyValuePair<string, string> Sender { get; set; }
        public string Theme { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// This stays null for a message with no attachments; the adapter creates the list only
        /// when the first attachment arrives.
        /// </summary>
        public List<AttachedFileInfo> AttachedFiles { get; set; }
    }

    /// <summary>
    /// Новые сообщения пользователя.
    /// </summary>
    [Serializable]
    public class MessageUpdateResult
    {
        public List<MessageData> Messages { get; set; }
    }
}
