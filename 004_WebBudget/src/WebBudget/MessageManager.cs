/*
 * Builds the incoming-message list for the web user and the grid that shows it. The constructor
 * runs Define, which pulls new messages from the server and saves their attachments to disk.
 * Define then adds stored messages no older than three days and writes the merged list back to the
 * incomes file that OldMessages reads and writes. GetGridInfo turns Messages into a client-side
 * grid model, and ReadMessage marks one stored message as read in that file. That file is the only
 * state shared between calls, so ReadMessage depends on an earlier Define having written it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;

using System.Web.SessionState;


using Allabex.Core;
 
 
using Newtonsoft.Json;
using Allabex.Core.Serialization;


using Allabex.Meta.ReportGenerator.Service;
using Allabex.Webservice.Lib;

using CoreMessages = Allabex.Core.DomainObjects.MessageManager;

namespace WebBudget
{
    public class MessageManager
    {
        #region Данные
        /// <summary>
        /// Filled by Define, with new server messages first, followed by stored messages from the
        /// last three days.
        /// </summary>
        public List<CoreMessages.MessageData> Messages;
        public bool IsExistNew;
        /// <summary>
        /// NeedRefresh is true only when the server returned at least one new message. IsExistNew
        /// also counts unread stored messages.
        /// </summary>
        public bool NeedRefresh;
        #endregion

        #region Инициализация
        public MessageManager()
        {
            Define();
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Получение новых сообщений с сервера
        /// </summary>
        public static List<CoreMessages.MessageData> NewMessages
        {
            // Every read sends a server command with an empty message list as its argument; the
            // result is not kept here.
            get
            {
				var mres = DomainProxy<CoreMessages.MessageUpdateResult>.ExecuteCommand(new MessageManagerAdapter().GetMessageUpdate, CommandArgumentsBuilder.Create(new List<CoreMessages.MessageData>()));
                return mres.Messages;
            }
        }

        public static List<CoreMessages.MessageData> OldMessages
        {
            get
            {
                // Each get deserializes, and each set serializes, the whole list at IncomesPath,
                // so every access is a full file read or write.
                return new UtilsSerialize<List<CoreMessages.MessageData>>().DeserializeFromFile(PathProvider.Current.IncomesPath);
            }
            set
            {
                new UtilsSerialize<List<CoreMessages.MessageData>>().SerializeToFile(value, PathProvider.Current.IncomesPath);
            }
        }
        #endregion

        #region Методы
        /// <summary>
        /// процедура определения первоначального состояния уведомлений
        /// </summary>
        public void Define()
        {
            Messages = NewMessages; // Получение нового состояния, с сервера, в виде списка сообщений
            
            AdjustToWeb();
            List<CoreMessages.MessageData> oldmessages = OldMessages; // Старое состояние
            // A null result falls back to an empty list, so the Find and the loop below can run.
            if (oldmessages == null)
                oldmessages = new List<CoreMessages.MessageData>();
            //ведение списка сообщений на сервере и передача Новых сообщений клиенту, с последующей синхронизацией на клиенте со старым состоянием

            NeedRefresh = Messages.Count > 0;
                
            IsExistNew = Messages.Count > 0 || oldmessages.Find(p => p.IsRead == false) != null;

            const int periodDays = 3;
            DateTime dtnow = DateTime.Now;
            // Stored messages are kept only if dated within the last three days. For example, at
            // noon on the 10th the cutoff is noon on the 7th, so a message from the 6th is dropped
            // and disappears from the file when the merged list is saved.
            DateTime dt = dtnow.AddDays(-periodDays); // не более 3 значений дней назад
            for (int i = 0; i < oldmessages.Count; i++)
            {
                if (dt <= oldmessages[i].Date)
                    Messages.Add(oldmessages[i]);
            }

            // Saves the merged list as the next stored state, including the new messages whose
            // attachment bytes were cleared.
            OldMessages = Messages;
        }

        /// <summary>
        /// процедура преобразования полученных сообщений, для приемлемого отображения на стороне Сервера
        /// </summary>
        private void AdjustToWeb()
        {
            foreach (CoreMessages.MessageData md in Messages)
            {
                if (md.AttachedFiles != null)
                {
                    foreach (CoreMessages.AttachedFileInfo afi in md.AttachedFiles)
                    {
                        // Path.GetFileName keeps only the last path segment of the supplied name.
                        // File.Create overwrites any existing file with that name.
                        string fileName = Path.GetFileName(afi.Name);
                        using (FileStream outStream = File.Create(PathProvider.Current.IncomesFilesPathPhis(fileName)))
                        {
                            outStream.Write(afi.Data, 0, afi.Data.Length);
                        }
                        // The bytes are dropped after writing, and Name becomes "virtual path|file
                        // name", the format that FileNames splits on.
                        afi.Data = new byte[0];
                        afi.Name = string.Format("{0}|{1}", PathProvider.Current.IncomesFilesPathVirt(fileName), fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Получение информации о приложенных файлах
        /// </summary>
        /// <param name="md">Данные о сообщении</param>
        /// <param name="fullNames">Полные имена (пути или краткие названия)</param>
        /// <returns>Строка со всеми именами (путями) присоединенных файлов</returns>
        private static string FileNames(CoreMessages.MessageData md, bool fullNames)
        {
            if (md.AttachedFiles == null)
                return string.Empty;
            if (md.AttachedFiles.Count == 0)
                return string.Empty;
            string names = string.Empty;
            for (int i = 0; i < md.AttachedFiles.Count; i++)
            {
                // Only names rewritten by AdjustToWeb contain '|'; all others are skipped. For
                // example, the names "P1|a.txt" and "P2|b.pdf" give "a.txt|b.pdf" for short names
                // and "P1|P2" for full ones.
                if (md.AttachedFiles[i].Name.Contains("|"))
                {
                    names += md.AttachedFiles[i].Name.Split(new char[] { '|' })[fullNames ? 0 : 1] + "|";
                }
            }
            return names.TrimEnd(new char[] { '|' });
        }

        public ExtJSPattern.ExtGridModel GetGridInfo()
        {
            // Returns null when there is nothing new or unread, so callers must handle a missing
            // grid.
            if (!IsExistNew) 
                return null;

            // Columns are added by name only, so each one holds strings, and rows follow the order
            // of Messages.
            DataTable dt = new DataTable();

            dt.Columns.Add("id");
            dt.Columns.Add("isread");
            dt.Columns.Add("state");
            dt.Columns.Add("date");
            dt.Columns.Add("fromkey");
            dt.Columns.Add("fromval");
            dt.Columns.Add("theme");
            dt.Columns.Add("body");
            dt.Columns.Add("files");
            dt.Columns.Add("filenames");
            dt.Columns.Add("filepaths");
            dt.Columns.Add("canalitic");

            for (int i = 0; i < Messages.Count; i++)
            {
                // The last column holds "_boldstyle_" for unread messages and an empty string
                // otherwise. The files column is 1 when there is at least one attachment.
                dt.Rows.Add(
                        Messages[i].ID,
                        Messages[i].IsRead ? 1 : 0,
                        (int) Messages[i].State,
                        Messages[i].Date,
                        Messages[i].Sender.Key,
                        Messages[i].Sender.Value,
                        Messages[i].Theme,
                        Messages[i].Body,
                        (Messages[i].AttachedFiles != null && Messages[i].AttachedFiles.Count > 0) ? 1 : 0,
                        FileNames(Messages[i], false),
                        FileNames(Messages[i], true),
                        Messages[i].IsRead ? "" : "_boldstyle_"
                        );
            }

            dt.AcceptChanges();

            ExtJSPattern.ExtGridModel grModel = new ExtJSPattern.ExtGridModel(dt);
            // All columns start hidden, and only the five moved below to positions 0 to 4 are made
            // visible.
            foreach (ExtJSPattern.ExtColumn column in grModel.ExtColumnModel)
            {
                column.hidden = true;
            }
            ExtJSPattern.ExtColumnModel cm = grModel.ExtColumnModelOBJ;
            
            ExtJSPattern.ExtColumn col = cm.MoveExtColumn("state", 0);
            col.crenderer = "extColumn_image";
            col.imgData = ",,images/icons/wow.png,";
            col.header = "!";
            col.align = "center";
            col.hidden = false;

            col = cm.MoveExtColumn("date", 1);
            col.header = "Отправлен";
            col.width = 140;
            col.align = "right";
            col.hidden = false;
            
            col = cm.MoveExtColumn("fromval", 2);
            col.header = "От";
            col.width = 200;
            col.align = "left"; 
            col.hidden = false;

            col = cm.MoveExtColumn("theme", 3);
            col.header = "Тема";
            col.width = 200;
            col.align = "left";
            col.hidden = false;

            col = cm.MoveExtColumn("files", 4);
            col.crenderer = "extColumn_image";
            col.imgData = ",images/icons/attach.png,";
            col.header = "";
            col.align = "center";
            col.hidden = false;

            // Column settings are looked up by the grid ID derived from the table. The row array
            // is built from the rearranged column model and served in CLIENT mode.
            grModel.SetColumnsSettings(ExtJSPattern.ExtGridModel.GetColumnsSettings(Utils.GridID(dt)));
            grModel.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(dt, cm);
            grModel.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;

            grModel.ID = "grIncomes";

            return grModel;
        }


        /// <summary>
        /// Связанные действия, в момент выполнения прочтения сообщения
        /// </summary>
        /// <param name="id">ID сообщения</param>
        public static void ReadMessage(string id)
        {
            // The incomes file must hold a list here, because there is no null fallback. Only the
            // first message whose ID matches is marked, and the file is rewritten even when none
            // matches.
            List<CoreMessages.MessageData> messages = OldMessages;
            foreach (var messageData in messages.Where(messageData => Utils.IsStringsEqual(messageData.ID, id)))
            {
                messageData.IsRead = true;
                break;
            }
            OldMessages = messages;
        }
        #endregion
    }
}
