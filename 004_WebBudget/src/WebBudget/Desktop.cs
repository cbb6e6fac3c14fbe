/*
 * Stores a user's desktop layout as JSON text in a file and accepts image uploads for it, both in
 * the folder that PathProvider.Current resolves.
 */
namespace WebBudget
{
    using System;
    using System.IO;
    using System.Web;

    public class Desktop
    {
        public static void Save(string jsonDT)
        {
            // Overwrites the same "desktop" file that Settings reads back.
            Utils.SaveTextToFile(PathProvider.Current.DesktopPathPhis("desktop"), jsonDT);
        }

        public static string Settings
        {
            get
            {
                return Utils.GetTextFromFile(PathProvider.Current.DesktopPathPhis("desktop"));
            }

        }

        public static object SaveImage(HttpContext context)
        {
            if (context.Request.Files.Count == 0)
            {
                throw new Exception("Нет файла [Request.Files=0]");
            }
            try
            {
                HttpPostedFile file = context.Request.Files[0];
                string fileName = file.FileName;
                // Only the part after the last slash or backslash is kept and spaces become
                // underscores, e.g. "C:\pics\my photo.PNG" becomes "my_photo.PNG" with extension
                // ".png".
                string[] strArray = fileName.Replace(@"\", "/").Split(new char[] { '/' });
                string name = strArray[strArray.Length - 1].Replace(" ", "_");
                string extension = Path.GetExtension(name).ToLowerInvariant();
                if (Array.IndexOf(new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }, extension) < 0)
                {
                    throw new Exception("Недопустимый тип файла");
                }
                string path = PathProvider.Current.DesktopPathPhis(name);
                // An earlier upload with the same name is replaced.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                file.SaveAs(path);
                var uploaded = new string[1];
                uploaded[0] = PathProvider.Current.DesktopPathVirt(name);
                // The caller gets a one-element array holding the virtual path of the saved image.
                return uploaded;
            }
            catch (Exception exception)
            {
                // Every failure, including a rejected extension, is logged and rethrown with this
                // wrapped message.
                string message = $"Ошибка при сохранении файла на СП [{exception.Message}]";
                Logger.Error(message);
                throw new Exception(message);
            }
        }
    }
}
