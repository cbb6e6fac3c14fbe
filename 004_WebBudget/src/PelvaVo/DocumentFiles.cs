/*
 * Stores serialized DataTables and DataSets, and reads and writes plain text files. The table and
 * set methods take a bare file name and place it in a per-session folder that FolderData builds
 * and creates on demand. Serialization is delegated to SerializerData. The table and set methods
 * therefore need a live HttpContext with a session. The text methods take full paths or
 * directories from the caller and do not use the session folder.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using WebBudget;
using logger = WebBudget.Logger;
using System.Web;

namespace PelvaVo
{
    public class DocumentFiles
    {
        /// <summary>
        /// Each read rebuilds the path from the common physical root, "Data" and the current
        /// session ID, creating the directory when it is missing. For session ID "abc" it yields
        /// "&lt;root&gt;/Data/abc", so files from different sessions never collide.
        /// </summary>
        private static string FolderData
        {
            get
            {
                string uploadFolder = string.Format("{0}/Data/{1}", PathProvider.Current.CommonPhisical, HttpContext.Current.Session.SessionID);
                if (!Directory.Exists(uploadFolder))
                {
                    Directory.CreateDirectory(uploadFolder);
                }

                return string.Format("{0}/Data/{1}", PathProvider.Current.CommonPhisical, HttpContext.Current.Session.SessionID);
            }          
        }

        /// <summary>
        /// Сериализовать DataTable и поместить в файл под именем path
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="path"></param>
        public static void SaveDTtoFile(DataTable dt, string path)
        {
            // The name is appended unchanged, and FileMode.Create truncates an existing file of
            // that name, so saving again replaces the earlier table.
            string effectivePath = string.Format("{0}/{1}", DocumentFiles.FolderData, path);
            using (FileStream fs = new FileStream(effectivePath, FileMode.Create, FileAccess.ReadWrite))
            {
                SerializerData.SerializeDataTable(fs, dt);
                fs.Close();
            }
        }
        
        /// <summary>
        /// Загружает DataTable из файла
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DataTable LoadDTfromFile(string path)
        {
            string effectivePath = string.Format("{0}/{1}", DocumentFiles.FolderData, path);
            // FileMode.Open throws if no file with this name was saved earlier in the same
            // session, so a load must follow a matching save.
            using (FileStream fs = new FileStream(effectivePath, FileMode.Open, FileAccess.Read))
            {
                DataTable dt = SerializerData.DeserializeTable(fs);
                fs.Close();
                return dt;
            }
        }

        /// <summary>
        /// Reads what SaveDStoFile wrote under the same name; the name resolves only within the
        /// current session's folder.
        /// </summary>
        public static DataSet LoadDSfromFile(string fileName)
        {
            string effectivePath = string.Format("{0}/{1}", DocumentFiles.FolderData, fileName);
            using (FileStream fs = new FileStream(effectivePath, FileMode.Open, FileAccess.Read))
            {
                DataSet ds = SerializerData.DeserializeDataSet(fs);
                fs.Close();
                return ds;
            }
        }
        public static void SaveDStoFile(DataSet ds, string fileName)
        {
            string effectivePath = string.Format("{0}/{1}", DocumentFiles.FolderData, fileName);
            using (FileStream fs = new FileStream(effectivePath, FileMode.Create, FileAccess.ReadWrite))
            {
                SerializerData.SerializeDataSet(fs, ds);
                fs.Close();
            }
        }

        /// <summary>
        /// Читает файл и возвращает строку
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetTextFromFile(string path)
        {
            try
            {
                // Stays empty when the file does not exist, so callers get "" instead of an
                // exception for a missing file.
                string content = "";
                FileInfo fi = new FileInfo(path);
                if (fi.Exists)
                {
                    // This StreamReader constructor reads UTF-8 unless a byte order mark indicates
                    // another encoding.
                    using (StreamReader sr = new StreamReader(path))
                    {
                        content = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                return content;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Сохранение текста в файл
        /// </summary>
        /// <param name="fname">Имя файла</param>
        /// <param name="dir">Директория</param>
        /// <param name="content">Содержимое файла</param>
        public static void SaveTextToFile(string fname, string dir, string content)
        {
            try
            {
                // CreateDirectory also creates any missing parent directories.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Passing false overwrites any existing file instead of appending. This overload
                // writes UTF-8 without a byte order mark.
                using (StreamWriter sw = new StreamWriter(dir + "/" + fname, false))
                {
                    sw.Write(content);
                    sw.Close();
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        
        /// <summary>
        /// Behaves like the overload above, but writes with the encoding the caller supplies
        /// instead of the default UTF-8.
        /// </summary>
        public static void SaveTextToFile(string fname, string dir, string content,Encoding encoding)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (StreamWriter sw = new StreamWriter(dir + "/" + fname, false, encoding))
                {
                    sw.Write(content);
                    sw.Close();
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}
