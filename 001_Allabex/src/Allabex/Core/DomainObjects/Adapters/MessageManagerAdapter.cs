/*
 * Reads a user's messages and the unread-message summary by calling procedures and mapping their
 * tables. GetMessageUpdate sends the IDs of messages the caller already has, builds MessageData
 * objects from the first table, and then attaches files from the second table by message ID
 * through a lookup dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects.MessageManager;

namespace Allabex.Core.DomainObjects.Adapters
{
    /// <summary>
    /// Сообщения пользователю (процедура web_get_messages): таблица сообщений (id, date,
    /// sender_code, sender_name, theme, body, state) и таблица вложений (message_id, name, data).
    /// </summary>
    public class MessageManagerAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Новые сообщения. Аргументы: уже полученные сообщения (List&lt;MessageData&gt;), их коды
        /// передаются процедуре, чтобы не получать их повторно.
        /// </summary>
        public MessageUpdateResult GetMessageUpdate(CommandArguments arguments)
        {
            // A missing argument, or one that is not a List<MessageData>, counts as "no known
            // messages", and an empty string is then sent.
            var known = Argument(arguments, 0) as List<MessageData> ?? new List<MessageData>();
            DataSet ds = ExecuteProcedure(arguments, "web_get_messages",
                Parameter("@cKnownIds", string.Join(",", known.ConvertAll(m => m.ID).ToArray())));
            var messages = new List<MessageData>();
            var byId = new Dictionary<string, MessageData>();
            if (ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    var message = new MessageData
                    {
                        ID = Convert.ToString(row["id"]),
                        Date = row["date"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["date"]),
                        Sender = new KeyValuePair<string, string>(Convert.ToString(row["sender_code"]), Convert.ToString(row["sender_name"])),
                        Theme = Convert.ToString(row["theme"]),
                        Body = Convert.ToString(row["body"]),
                        State = row["state"] == DBNull.Value ? MessageState.Normal : (MessageState)Convert.ToInt32(row["state"])
                    };
                    messages.Add(message);
                    // If two rows share an ID, both stay in the list, but the dictionary keeps
                    // only the later one, so the attachments go to that one.
                    byId[message.ID] = message;
                }
            }
            if (ds.Tables.Count > 1)
            {
                foreach (DataRow row in ds.Tables[1].Rows)
                {
                    MessageData message;
                    // An attachment row whose message_id matches no message from the first table
                    // is dropped.
                    if (!byId.TryGetValue(Convert.ToString(row["message_id"]), out message)) continue;
                    if (message.AttachedFiles == null) message.AttachedFiles = new List<AttachedFileInfo>();
                    // A NULL or non-binary data column gives an empty byte array, so Data is never
                    // null.
                    message.AttachedFiles.Add(new AttachedFileInfo { Name = Convert.ToString(row["name"]), Data = row["data"] as byte[] ?? new byte[0] });
                }
            }
            return new MessageUpdateResult { Messages = messages };
        }

        /// <summary>
        /// Тип и количество непрочитанных сообщений пользователя (процедура web_get_messages_info:
        /// msg_type, msg_count); нет строки - информационных сообщений нет.
        /// </summary>
        public MessageDBInfo GetDBInfo(CommandArguments arguments)
        {
            DataSet ds = ExecuteProcedure(arguments, "web_get_messages_info");
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return new MessageDBInfo();
            DataRow row = ds.Tables[0].Rows[0];
            // Only the first row is read; both columns must be non-NULL numbers, or Convert
            // throws.
            return new MessageDBInfo { Type = Convert.ToInt32(row["msg_type"]), Count = Convert.ToInt32(row["msg_count"]) };
        }
    }
}
