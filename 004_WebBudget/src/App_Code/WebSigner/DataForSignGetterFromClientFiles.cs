/*
 * Turns each link/path pair into a signing item entirely inside the constructor. Every file is
 * read from disk there and added to one list, which Get then returns. A missing or unreadable file
 * throws partway through, so no object is created. DeleteTempFiles does nothing, and GetReport
 * returns an empty string.
 */
using System;
using System.Collections.Generic;
using WebBudget;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Turns client files keyed by link into signing items, each with a fresh Guid, the file's
    /// path as a file: URL and its contents in Base64.
    /// </summary>
    [Serializable]
    public class DataForSignGetterFromClientFiles : IDataForSignGetter
    {
        protected List<DataForSign> DataForSign;
        public DataForSignGetterFromClientFiles(Dictionary<int, string> data)
        {
            if (data == null)
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан data"));
            }
            DataForSign = new List<DataForSign>();
            foreach (KeyValuePair<int, string> tempfile in data)
            {
                string path = tempfile.Value.Replace("\\", "/");
                if (path.StartsWith("//"))
                {
                    path = string.Format("file:{0}", path);
                }
                else
                {
                    path = string.Format("file:///{0}", path);
                }

                DataForSign item = new DataForSign();
                item.Link = tempfile.Key;
                // A new Guid is created per item, so the same file listed in two calls gets two
                // different Ids.
                item.Id = Guid.NewGuid();
                item.File = path;
                // The bytes are read from the original, unconverted path. The whole file is held
                // in memory as a Base64 string.
                item.Data = Convert.ToBase64String(System.IO.File.ReadAllBytes(tempfile.Value));
                DataForSign.Add(item);
            }
        }

        public List<DataForSign> Get()
        {
            return DataForSign;
        }

        public void DeleteTempFiles(List<DataForSign> data)
        {
        }

        public string GetReport()
        {
            return "";
        }
    }
}
