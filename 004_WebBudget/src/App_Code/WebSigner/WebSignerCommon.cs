/*
 * Writes text to a file inside a user folder and returns its physical path and URL, and reads
 * version strings for signer files. The four-argument WriteDataAndReturnPaths adds a time prefix
 * and calls the five-argument form. That form checks its inputs, resolves the catalog through
 * PathProvider, builds the file name, and passes on to the overload that checks containment before
 * writing. Errors leave as exceptions built by ErrorManager.ErrorAJAX.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

using WebBudget;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Pairs a physical path with a URL. On the way in it names a folder and its base URL; on the
    /// way out it names the written file.
    /// </summary>
    public class PathAndUrl
    {
        public string FilePath;
        public string Url;
        public PathAndUrl()
        { }
    }

    public abstract class WebSignerCommon
    {
        public static PathAndUrl WriteDataAndReturnPaths(string fileNameNote, string fileExtension, string catalogName, string writableContent, bool includeTimePrefix)
        {
            if (String.IsNullOrEmpty(fileNameNote))
                throw ErrorManager.ErrorAJAX(new Exception("Не передан fileNameNote"));
            if (String.IsNullOrEmpty(fileExtension))
                throw ErrorManager.ErrorAJAX(new Exception("Не передан fileExtension"));
            if (String.IsNullOrEmpty(catalogName))
                throw ErrorManager.ErrorAJAX(new Exception("Не передан catalogName"));

            // The stamp is fifteen characters plus an underscore, so note "report" and extension
            // "xml" give "yyyyMMdd_HHmmss_report.xml" in local time. Without the prefix the name
            // is just "report.xml".
            string fileNameTimePart = includeTimePrefix ? String.Format("{0}_", DateTime.Now.ToString("yyyyMMdd_HHmmss")) : "";
            string fileName = String.Format("{0}{1}.{2}", fileNameTimePart, fileNameNote, fileExtension);

            string pathTo = PathProvider.Current.MapUserPhisical(catalogName);
            string urlTo = PathProvider.Current.MapUserVirtual(catalogName);

            // Here the pair still names the folder, and the next overload appends the file name to
            // both parts.
            PathAndUrl result = new PathAndUrl() { FilePath = pathTo, Url = urlTo };

            return WriteDataAndReturnPaths(result, fileName, writableContent);
        }

        public static PathAndUrl WriteDataAndReturnPaths(PathAndUrl pathAndUrl, string fileName, string writableContent)
        {
            string pathFile = String.Format("{0}\\{1}", pathAndUrl.FilePath, fileName);
            string urlFile = String.Format("{0}/{1}", pathAndUrl.Url, fileName);
            try
            {
                // A name such as "..\a.txt" resolves outside the folder and is refused before
                // anything is written.
                if (!IsInsideFolder(pathAndUrl.FilePath, pathFile))
                    throw new IOException(String.Format("Файл {0} находится вне каталога", fileName));
                // Content is written in code page 1251 and replaces any existing file.
                File.WriteAllText(pathFile, writableContent, Encoding.GetEncoding(1251));
            }
            catch (Exception ex)
            {
                // Both the containment IOException and write errors are wrapped and rethrown here.
                throw ErrorManager.ErrorAJAX(ex, "Ошибка записи файла");
            }

            return new PathAndUrl() { Url = urlFile, FilePath = pathFile };
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The appended backslash and the separator check make the base end in a separator, so
            // folder C:\out does not accept C:\outer\x. The length test rejects the folder itself.
            string baseFull = Path.GetFullPath(String.Format("{0}\\", folder));
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }

        public static PathAndUrl WriteDataAndReturnPaths(string fileNameNote, string fileExtension, string catalogName, string writableContent)
        {
            return WriteDataAndReturnPaths(fileNameNote, fileExtension, catalogName, writableContent, true);
        }

        public static string GetFileVersion(string pathToFile)
        {
            if (String.IsNullOrEmpty(pathToFile))
                throw ErrorManager.ErrorAJAX(new Exception("Не передан pathToFile"));

            string version = "";
            string fileNameVersion = String.Format("{0}.version", pathToFile);

            // A missing or unreadable ".version" file is ignored and yields an empty result.
            try
            {
                StreamReader streamReader = new StreamReader(fileNameVersion);
                version = streamReader.ReadLine();
                streamReader.Close();
            }
            catch { }

            // A first line "v" comes back as "#version=v".
            version = !String.IsNullOrEmpty(version) ? String.Format("#version={0}", version) : "";

            return version;
        }

        public static string GetXCryptVersion(string pathDirectory)
        {
            string version = "";

            string[] file = Directory.GetFiles(pathDirectory, "XCrypt_*.msi", SearchOption.TopDirectoryOnly);
            if (file.Length != 0)
            {
                FileInfo fileInfo = new FileInfo(file[0]);
                // The first match's name without "XCrypt_" and ".msi" is returned, and with no
                // installer found the result is empty.
                version = fileInfo.Name.Replace("XCrypt_", "").Replace(".msi", "");
            }

            return version;
        }
    }
}
