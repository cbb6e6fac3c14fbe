// Stand-in for the file transfer service (UploadService) that WebBudget reaches through
// Allabex.WCF.UploadService.Client at the AlternativeUploadService setting. It listens on
// 127.0.0.1 at the port of its command line (--port) and keeps the files under a folder
// (--root, "files" beside the exe by default), one folder a user:
//   POST upload?user=&name=&overwrite=&gzip=  the body is the file (gzip-compressed when gzip=1);
//                                             answers the file's path on the service, user/name
//   GET  info?path=                           answers "name|length", 404 when there is no file
//   GET  download?path=[&gzip=1]              answers the file's content
// Each request goes to its log (--log, stdout when not given).
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace UploadService
{
    public static class Program
    {
        private static string root;
        private static string logPath;

        public static int Main(string[] args)
        {
            int port = 14340;
            root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--root") root = args[i + 1];
                else if (args[i] == "--log") logPath = args[i + 1];
            }
            Directory.CreateDirectory(root);
            root = Path.GetFullPath(root);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Log(string.Format("UploadService listening on 127.0.0.1:{0}, files in {1}", port, root));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Log("error: " + ex.Message);
                    Answer(context, 500, ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string action = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            Log(request.HttpMethod + " " + request.Url.PathAndQuery);
            if (action == "upload" && request.HttpMethod == "POST")
            {
                string user = Name(request.QueryString["user"]);
                string name = Name(request.QueryString["name"]);
                string path = user + "/" + name;
                string file = FullPath(path);
                if (request.QueryString["overwrite"] != "1" && File.Exists(file))
                {
                    Answer(context, 409, "file exists: " + path);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (Stream input = request.QueryString["gzip"] == "1" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream)
                using (FileStream output = File.Create(file))
                    input.CopyTo(output);
                Answer(context, 200, path);
            }
            else if (action == "info" || action == "download")
            {
                string path = request.QueryString["path"] ?? string.Empty;
                string file = FullPath(path);
                if (file == null || !File.Exists(file))
                {
                    Answer(context, 404, "no file: " + path);
                    return;
                }
                if (action == "info")
                {
                    Answer(context, 200, string.Format("{0}|{1}", Path.GetFileName(file), new FileInfo(file).Length));
                    return;
                }
                context.Response.StatusCode = 200;
                using (Stream output = request.QueryString["gzip"] == "1" ? new GZipStream(context.Response.OutputStream, CompressionMode.Compress) : context.Response.OutputStream)
                using (FileStream input = File.OpenRead(file))
                    input.CopyTo(output);
                context.Response.Close();
            }
            else
            {
                Answer(context, 404, "unknown request");
            }
        }

        // A user or file name: the last part of what was sent, so that it stays in its folder.
        private static string Name(string value)
        {
            string name = Path.GetFileName((value ?? string.Empty).Replace('\\', '/'));
            if (name.Length == 0 || name == "." || name == "..")
                throw new ArgumentException("bad name: " + value);
            return name;
        }

        // The file of a service path user/name under the root; null for another path.
        private static string FullPath(string path)
        {
            string[] parts = path.Replace('\\', '/').Split('/');
            if (parts.Length != 2)
                return null;
            return Path.Combine(root, Name(parts[0]), Name(parts[1]));
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static void Log(string line)
        {
            line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line;
            Console.WriteLine(line);
            if (logPath != null)
                File.AppendAllText(logPath, line + Environment.NewLine);
        }
    }
}
