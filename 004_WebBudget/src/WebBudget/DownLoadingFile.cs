/*
 * Moves files between this web server and a separate upload service whose address comes from
 * system settings. UploadFile sends one local file under a user folder name that UserPrefix builds
 * from a settings template and keeps in the in-process cache. DownLoadingFiles pulls service files
 * into one fresh local folder per call, shortens each stored name, and returns the info, local
 * path and URL of each file. Both methods open a client, set credentials and dispose the client
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.Win32;
using Allabex.WCF.Common;
using Allabex.WCF.UploadService.Client;
using System.Net.Http;
using System.Net.Http.Headers;

using System.IO;
using System.IO.Compression;
using Allabex.Core;
using Allabex.Core.MetaData;
using Allabex.Core.Configuration;
using System.Text.RegularExpressions;

namespace WebBudget
{
    /// <summary>
    /// Result of one download: the service file info carrying the shortened name, the local path
    /// written to, and the matching address under the server's base address.
    /// </summary>
    public class UploadFileInfo
    {
        public string Url;
        public TransferFileInfo FileInfo;
        public string FilePath;
    }

    public static class UploadServiceWrapper
    {
        public static string UploadServiceURL
        {
            get { return SystemSettings.Instance.AlternativeUploadService; }
        }

        /// <summary>
        /// Throws before connecting when the path is empty. Otherwise it returns the string given
        /// back by the service's UploadFile, with the credential user name set to the UserPrefix
        /// folder name rather than the login name.
        /// </summary>
        public static string UploadFile(string filePath)
        {
            if (Utils.IsStringEmpty(filePath))
                throw new Exception("Не определен файл-источник для отправки его на сервис");

            var credInfo = new CredentialInfo();
            if (credInfo == null)
                throw new Exception("Не удалось создать объект класса UploadService()");

            credInfo.UserName = UserPrefix;
            string serviceAddress = UploadServiceURL;

            ConnectionParams connectionParams = new ConnectionParams(serviceAddress);
            using (var service = new Allabex.WCF.UploadService.Client.UploadService(connectionParams, 65536))
            {
                service.Credentials = credInfo;
                return service.UploadFile(filePath, true, false);
            }

        }

        /// <summary>
        /// загружает файл <param name="relFilePath"/>, расположенный на сервисе, по локальному пути.
        /// возвращает локальный путь к серверу
        /// </summary>
        /// <param name="relFilePath"></param>
        /// <returns></returns>
        public static List<UploadFileInfo> DownLoadingFiles(string relFilePath)
        {
            return DownLoadingFiles(new[] { relFilePath });
        }

        /// <summary>
        /// Built once and cached in-process under NASTR_IMAGE_PATH, so later reads skip the
        /// settings lookup and keep the date parts of the first build until that entry is dropped.
        /// With no template set, the user name with invalid file-name characters replaced is used.
        /// </summary>
        private static string UserPrefix
        {
            get
            {
                // уникальный ключ хранится в кеше, чтобы не повторять его получение каждый раз
                string uniqueFolderForUser = WBCache.Get("NASTR_IMAGE_PATH", WBCache.MODE.INPROC) as string;

                if (uniqueFolderForUser == null)
                {
                    string sPatternUserFolder = UsersSettings.GetObjPropValue("NASTR_IMAGE_PATH",
                                                                              "CHAR_VALUE",
                                                                              0);

                    // parsing uniqueFolderForUser templace :
                    if (string.IsNullOrEmpty(sPatternUserFolder))
	                    uniqueFolderForUser = PathProvider.ReplaceInvalidFileNameChars(UserID.Current.Name);
			        else { 
                        // The template is normalized first: slashes become backslashes,
                        // surrounding spaces, backslashes and line breaks are trimmed, and
                        // everything is lowercased. Tags therefore match in any case, while the
                        // inserted database and user names keep their own case.
                        uniqueFolderForUser = sPatternUserFolder.Replace('/', '\\');
                        uniqueFolderForUser = uniqueFolderForUser.Trim(new[] { ' ', '\\', '\r', '\n' }).ToLower();
                        uniqueFolderForUser = uniqueFolderForUser.Replace("<database>", PathProvider.ReplaceInvalidFileNameChars(UserID.Current.DataBase));
                        uniqueFolderForUser = uniqueFolderForUser.Replace("<user>", PathProvider.ReplaceInvalidFileNameChars(UserID.Current.Name));
                        // приводим все какие есть в фрагменте форматов даты:
                        var datePattern = Regex.Matches(uniqueFolderForUser, @"<[ymd\.]*?>");
			            // Each tag made only of y, m, d and dots is replaced by the current time
			            // in that format. m becomes M because lowercase m means minutes in .NET,
			            // so <yyyy.mm> gives year, dot, month; a one-letter tag such as <d> is
			            // read as a standard format.
			            foreach (var match in datePattern)
                        {
				            string df = match.ToString().Trim(new[] { ' ', '<', '>' });
				            df = df.Replace('m', 'M');
				            uniqueFolderForUser = uniqueFolderForUser.Replace(match.ToString(),
							            DateTime.Now.ToString(df)
						        );
			            }
                    }
                    // помещаем в кеш соль пользователя
                    WBCache.Set(uniqueFolderForUser, "NASTR_IMAGE_PATH", WBCache.MODE.INPROC);
                }

                return uniqueFolderForUser;
            }
        }
        public static List<UploadFileInfo> DownLoadingFiles(string[] relFilePaths)
        {
            var r = new List<UploadFileInfo>();
            // Формируем уникальную папку, куда будет грузиться файл.

            string pathFormat = @"UPLOADS_GATE\FROM_SERVICE\{0}{1}";// относительный путь
            string sessionPart = HttpContext.Current.Session.SessionID;
            var N = DateTime.Now;
            // All files of one call share a folder under UPLOADS_GATE\FROM_SERVICE named by the
            // session id followed directly by DateTime.Now.Ticks, so each call from a session gets
            // its own folder unless two fall in the same tick.
            string relPath = string.Format(pathFormat, sessionPart, N.Ticks);
            string localPath = PathProvider.Current.MapPhisical(relPath);
            string urlPath = PathProvider.Current.RealServerAddress + relPath;

            string serviceAddress = UploadServiceURL;
            var credInfo = new CredentialInfo { UserName = UserID.Current.Name };
            // этой инфой пользуюется сервис для определния уникальной папки для клиентской части
            ConnectionParams connectionParams = new Allabex.WCF.Common.ConnectionParams(serviceAddress);
            var service = new Allabex.WCF.UploadService.Client.UploadService(connectionParams, 65536);
            using (service)
            {
                service.Credentials = credInfo;
                foreach (string filePath in relFilePaths)
                {
                    try
                    {
                        // Blank entries are skipped, so the result can hold fewer items than
                        // relFilePaths.
                        if (Utils.IsStringEmpty(filePath))
                            continue;

                        var fileInfo = service.GetFileInfo(filePath);
                        if (fileInfo == null)
                            throw new Exception("Не найден файл");

                        string fileName = Path.GetFileName(fileInfo.FileName);
                        // The name loses everything up to its first underscore, keeping only the
                        // last 99 characters when that cut lies more than 100 from the end. For
                        // abc_report.xls the index is 3 and 14-3 is 11, giving report.xls. A
                        // 150-character name without an underscore gets index -1; since 151
                        // exceeds 100, the index becomes 50 and 99 characters remain. A short name
                        // without an underscore stays whole.
                        int indexFirstUnderscore = fileName.IndexOf('_');
                        if (fileName.Length - indexFirstUnderscore > 100)
                        {
                            indexFirstUnderscore = fileName.Length - 100;
                        }
                        fileName = indexFirstUnderscore >= 0 && indexFirstUnderscore < fileName.Length - 1 ? fileName.Substring(indexFirstUnderscore + 1) : fileName;
                        fileInfo.FileName = fileName;
                        string uploadfileName = fileInfo.FileName;
                        string uploadFileSpec = string.Format(@"{0}\{1}", localPath, uploadfileName);
                        bool ok = service.DownloadFile(filePath, uploadFileSpec, true, false);
                        if (!ok)
                            throw new Exception("[service.DownloadFile()]");

                        r.Add(new UploadFileInfo
                        {
                            FileInfo = fileInfo,
                            Url = string.Format(@"{0}\{1}", urlPath, uploadfileName),
                            FilePath = uploadFileSpec
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a missing file or a false result from
                        // DownloadFile, ends the whole loop. The message carries the #msg# prefix,
                        // the service address and the path, and the list built so far is not
                        // returned.
                        throw new Exception(
                            string.Format("#msg#Не удалось скачать с сервиса [{0}] файл [{1}]. {2}",
                                serviceAddress, filePath, ex.Message));
                    }
                }
            }
        
            return r;
        }
    }
}
