// Stand-in for the report service that WebBudget reaches through
// Allabex.Webservice.Lib.LongCommands.LongCommandProxy at the ReportService setting (long
// commands: a report printed on the service, the list of a user's commands, their cancel).
// It listens on 127.0.0.1 at the port of its command line (--port) and runs each command on the
// program's own assemblies, loaded from a folder (--bin, the site's bin). Every request is a POST
// with the form fields user= and version= (the versions the program works with, comma-separated;
// a request that does not name this service's version is refused):
//   commands/run?id=&type=&method=  field arguments= (the command's CommandArguments, binary
//                                   serialized, base64): runs type.method(arguments) on a thread
//   commands/progress?id=           answers the command's state, then its progress messages, a line each
//   commands/result?id=             answers the command's result (or its exception), serialized as above
//   commands/list                   answers the user's commands as a DataSet in XML with its schema:
//                                   table 0 the commands, table 1 COLUMN, CAPTION for showing them
//   commands/cancel?id=             stops the command if it runs and takes it off the list
// Each request goes to its log (--log, stdout when not given).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Web;

namespace ReportService
{
    public static class Program
    {
        private const string Version = "13.1";
        private static string bin;
        private static string logPath;
        private static readonly List<Command> commands = new List<Command>();

        private class Command
        {
            public Guid Id;
            public string User, Name, State = "Выполняется";
            public DateTime Start = DateTime.Now;
            public DateTime? Finish;
            public readonly List<string> Progress = new List<string>();
            public object Result;
            public Thread Thread;
        }

        public static int Main(string[] args)
        {
            int port = 14350;
            bin = AppDomain.CurrentDomain.BaseDirectory;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--bin") bin = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--log") logPath = args[i + 1];
            }
            // The command's assemblies (and those its arguments name) come from the program's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(bin, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Log(string.Format("ReportService {0} listening on 127.0.0.1:{1}, assemblies from {2}", Version, port, bin));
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
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string user = form["user"] ?? string.Empty;
            Log(string.Format("{0} {1} user={2} version={3}", request.HttpMethod, request.Url.PathAndQuery, user, form["version"]));
            if (!(form["version"] ?? string.Empty).Split(',').Contains(Version))
            {
                Answer(context, 400, string.Format("Версия сервиса отчётов {0} не входит в требуемые ({1}).", Version, form["version"]));
                return;
            }
            Command command = null;
            if (action != "commands/run" && action != "commands/list")
            {
                Guid id;
                lock (commands)
                    command = Guid.TryParse(request.QueryString["id"], out id) ? commands.FirstOrDefault(c => c.Id == id && c.User == user) : null;
                if (command == null)
                {
                    Answer(context, 404, "Команда не найдена: " + request.QueryString["id"]);
                    return;
                }
            }
            switch (action)
            {
                case "commands/run":
                    Answer(context, 200, Run(user, request.QueryString["id"], request.QueryString["type"], request.QueryString["method"], form["arguments"]).ToString());
                    break;
                case "commands/progress":
                    lock (command)
                        Answer(context, 200, command.State + "\n" + string.Join("\n", command.Progress));
                    break;
                case "commands/result":
                    var stream = new MemoryStream();
                    lock (command)
                        new BinaryFormatter().Serialize(stream, command.Result);
                    Answer(context, 200, Convert.ToBase64String(stream.ToArray()));
                    break;
                case "commands/list":
                    Answer(context, 200, List(user));
                    break;
                case "commands/cancel":
                    lock (command)
                        if (command.Thread.IsAlive) command.Thread.Abort();
                    lock (commands)
                        commands.Remove(command);
                    Answer(context, 200, command.Id.ToString());
                    break;
                default:
                    Answer(context, 404, "unknown request");
                    break;
            }
        }

        // Starts type.method(arguments) on a thread of its own; answers the command's id.
        private static Guid Run(string user, string id, string typeName, string methodName, string arguments)
        {
            Type type = Type.GetType(typeName, true);
            MethodInfo method = type.GetMethod(methodName);
            if (method == null)
                throw new MissingMethodException(typeName, methodName);
            object args = new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(arguments ?? string.Empty)));
            Guid commandId;
            var command = new Command
            {
                Id = Guid.TryParse(id, out commandId) && commandId != Guid.Empty ? commandId : Guid.NewGuid(),
                User = user,
                Name = type.Name + "." + method.Name,
            };
            command.Progress.Add("Начато выполнение команды");
            command.Thread = new Thread(() =>
            {
                object result;
                string state;
                try
                {
                    result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), new[] { args });
                    state = "Выполнена";
                }
                catch (TargetInvocationException ex)
                {
                    result = ex.InnerException;
                    state = "Ошибка";
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                lock (command)
                {
                    command.Result = result;
                    command.State = state;
                    command.Finish = DateTime.Now;
                    command.Progress.Add(state == "Ошибка" ? "Ошибка: " + ((Exception)result).Message : "Команда выполнена");
                }
                Log(string.Format("command {0} {1}: {2}", command.Id, command.Name, state));
            });
            lock (commands)
                commands.Add(command);
            command.Thread.Start();
            return command.Id;
        }

        private static string List(string user)
        {
            var data = new DataSet("commands");
            DataTable table = data.Tables.Add("commands");
            table.Columns.Add("checked", typeof(int));
            table.Columns.Add("ID");
            table.Columns.Add("NAME");
            table.Columns.Add("STATE");
            table.Columns.Add("PROGRESS");
            table.Columns.Add("START", typeof(DateTime));
            table.Columns.Add("FINISH", typeof(DateTime));
            lock (commands)
                foreach (Command c in commands.Where(c => c.User == user))
                    lock (c)
                        table.Rows.Add(0, c.Id.ToString(), c.Name, c.State, c.Progress.Last(), c.Start, (object)c.Finish ?? DBNull.Value);
            DataTable columns = data.Tables.Add("columns");
            columns.Columns.Add("COLUMN");
            columns.Columns.Add("CAPTION");
            columns.Rows.Add("CHECKED", "М");
            columns.Rows.Add("NAME", "Команда");
            columns.Rows.Add("STATE", "Состояние");
            columns.Rows.Add("PROGRESS", "Ход выполнения");
            columns.Rows.Add("START", "Начало");
            columns.Rows.Add("FINISH", "Окончание");
            var writer = new StringWriter();
            data.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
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
                lock (commands)
                    File.AppendAllText(logPath, line + Environment.NewLine);
        }
    }
}
