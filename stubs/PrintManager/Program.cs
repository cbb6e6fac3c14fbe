// Stand-in for the desktop print manager (ReportManager) that ReportCom.ReportMakerCOM starts
// from the RM_PATH registry setting. It creates the "CLIENTPOOLnew" mutex that ReportMakerCOM
// checks for, listens on 127.0.0.1 at the RM_PORT registry setting (18000 by default, as
// ReportMakerCOM reads it), and logs each command it receives, one line a command, to the log
// file named by its first argument (PrintManager.log beside the exe by default) and to stdout.
// It makes no report: the command is only logged.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace PrintManager
{
    public static class Program
    {
        private static string logPath;

        public static int Main(string[] args)
        {
            logPath = args.Length > 0 ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintManager.log");

            // Under Mono a named mutex is seen only inside its own process, so ReportMakerCOM
            // never finds it and starts a new manager for every report; the new one finds the
            // port taken by the running one and exits.
            bool createdNew;
            using (Mutex mutex = new Mutex(true, "CLIENTPOOLnew", out createdNew))
            {
                if (!createdNew)
                    return 0;

                int port = ReadPortToListen();
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException)
                {
                    Console.WriteLine("Порт " + port + " занят: менеджер печати уже запущен.");
                    return 0;
                }
                Log("Менеджер печати запущен, порт " + port + ", процесс " + System.Diagnostics.Process.GetCurrentProcess().Id);

                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    using (MemoryStream received = new MemoryStream())
                    {
                        // ReportMakerCOM sends the command as UTF-16 and closes the connection.
                        stream.CopyTo(received);
                        Log("Команда: " + Encoding.Unicode.GetString(received.ToArray()));
                    }
                }
            }
        }

        /// Прочитать порт так же, как его читает ReportMakerCOM.
        private static int ReadPortToListen()
        {
            int port;
            RegistryKey ks = Registry.LocalMachine.OpenSubKey(@"Software\AllaBex");
            String portStr = ks == null ? null : ks.GetValue("RM_PORT") as String;
            if (ks != null)
                ks.Close();
            if (String.IsNullOrEmpty(portStr) || !int.TryParse(portStr, out port))
                port = 18000;
            return port;
        }

        private static void Log(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            Console.WriteLine(line);
            File.AppendAllText(logPath, line + Environment.NewLine);
        }
    }
}
