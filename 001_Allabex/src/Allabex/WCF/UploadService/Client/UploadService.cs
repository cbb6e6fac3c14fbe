using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using Allabex.Core.MetaData;
using Allabex.WCF.Common;

namespace Allabex.WCF.UploadService.Client
{
    /// <summary>
    /// Клиент сервиса передачи файлов (HTTP): upload?user=&amp;name= (POST, ответ - путь файла на
    /// сервисе), info?path= (ответ - "имя|длина"), download?path= (содержимое файла).
    /// </summary>
    public class UploadService : IDisposable
    {
        private readonly ConnectionParams m_connection;
        private readonly int m_bufferSize;

        /// <summary>
        /// CopyTo rejects a bufferSize of zero or less, so both transfers need a positive value.
        /// </summary>
        public UploadService(ConnectionParams connection, int bufferSize)
        {
            m_connection = connection;
            m_bufferSize = bufferSize;
        }

        public CredentialInfo Credentials { get; set; }

        /// <summary>
        /// Отправляет файл; возвращает путь файла на сервисе.
        /// </summary>
        /// <param name="overwrite">Заменить файл с тем же именем</param>
        /// <param name="compressed">Передавать сжатым (gzip)</param>
        public string UploadFile(string filePath, bool overwrite, bool compressed)
        {
            // Every query value is URI-escaped. Without credentials or a user name, user is sent
            // as an empty string.
            string url = string.Format("{0}/upload?user={1}&name={2}&overwrite={3}&gzip={4}", m_connection.ServiceAddress,
                Uri.EscapeDataString(Credentials == null ? string.Empty : Credentials.UserName ?? string.Empty),
                Uri.EscapeDataString(Path.GetFileName(filePath)), overwrite ? 1 : 0, compressed ? 1 : 0);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // The using blocks close the gzip stream before the request body, so the compressed
            // trailer is written before GetResponse sends the request.
            using (Stream body = request.GetRequestStream())
            using (Stream output = compressed ? new GZipStream(body, CompressionMode.Compress) : body)
            using (FileStream file = File.OpenRead(filePath))
                file.CopyTo(output, m_bufferSize);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd().Trim();
        }

        /// <summary>
        /// Сведения о файле или null, если файла нет.
        /// </summary>
        public TransferFileInfo GetFileInfo(string remotePath)
        {
            try
            {
                using (var client = new WebClient())
                {
                    string[] info = client.DownloadString(Url("info", remotePath)).Trim().Split('|');
                    // "a.txt|120" gives name a.txt and size 120. A reply without "|" gives size 0.
                    return new TransferFileInfo { FileName = info[0], Size = info.Length > 1 ? long.Parse(info[1]) : 0 };
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // Only 404 means the file is absent. Every other web error is rethrown.
                if (response != null && response.StatusCode == HttpStatusCode.NotFound) return null;
                throw;
            }
        }

        /// <summary>
        /// Скачивает файл в localPath (папка создаётся).
        /// </summary>
        public bool DownloadFile(string remotePath, string localPath, bool overwrite, bool compressed)
        {
            // When the file exists and overwrite is false, the method returns false without
            // sending a request.
            if (!overwrite && File.Exists(localPath)) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            var request = (HttpWebRequest)WebRequest.Create(Url("download", remotePath) + (compressed ? "&gzip=1" : string.Empty));
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream body = response.GetResponseStream())
            using (Stream input = compressed ? new GZipStream(body, CompressionMode.Decompress) : body)
            using (FileStream file = File.Create(localPath))
                input.CopyTo(file, m_bufferSize);
            return true;
        }

        private string Url(string action, string remotePath)
        {
            return string.Format("{0}/{1}?path={2}", m_connection.ServiceAddress, action, Uri.EscapeDataString(remotePath));
        }

        public void Dispose()
        {
        }
    }
}
