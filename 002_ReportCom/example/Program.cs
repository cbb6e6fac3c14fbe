// Пример: ReportMakerCOM запускает менеджер печати (stubs/PrintManager) по пути из реестра
// и шлёт ему команду отчёта на порт из реестра; пример показывает команду из лога менеджера.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using ReportCom;

namespace ReportComExample
{
    public static class Program
    {
        public static void Main()
        {
            string managerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintManager.exe");
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintManager.log");
            File.Delete(logPath);

            // The settings ReportMakerCOM reads, under Mono a file store (/etc/mono/registry for root).
            // RM_IP stays unset: ReportMakerCOM then connects to localhost without a warning dialog.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (RegistryKey ks = Registry.LocalMachine.CreateSubKey(@"Software\AllaBex"))
            {
                ks.SetValue("RM_PATH", managerPath);
                ks.SetValue("RM_PORT", port.ToString());
                ks.DeleteValue("RM_IP", false);
            }

            ReportMakerCOM report = new ReportMakerCOM();
            Console.WriteLine("GetVersionCOM: " + report.GetVersionCOM());
            Console.WriteLine("GetVersionRM: " + report.GetVersionRM());

            Console.WriteLine("CreateReport: " + report.CreateReport("Data Source=127.0.0.1;Initial Catalog=Budget",
                "exec rep_Budget 2024", "Бюджет.xls", "rep_BudgetTemplate", "exec rep_BudgetNastr", "PDF"));
            Console.WriteLine("  менеджер получил: " + WaitForCommand(logPath, 1));

            Console.WriteLine("CreateReportNew: " + report.CreateReportNew("Data Source=127.0.0.1;Initial Catalog=Budget",
                "exec rep_Budget 2024", "", "Бюджет.ods", "rep_BudgetTemplate", "exec rep_BudgetNastr", "OpenOffice"));
            Console.WriteLine("  менеджер получил: " + WaitForCommand(logPath, 2));

            // Останавливаем менеджер печати: номер процесса он пишет в лог при запуске.
            string started = File.ReadAllLines(logPath).First(l => l.Contains("процесс "));
            int pid = int.Parse(started.Substring(started.LastIndexOf(' ') + 1));
            System.Diagnostics.Process.GetProcessById(pid).Kill();
            Console.WriteLine("Лог менеджера печати: " + logPath);
        }

        /// Ждёт, пока в логе менеджера появится команда с номером number, и возвращает её.
        private static string WaitForCommand(string logPath, int number)
        {
            for (int i = 0; i < 50; i++)
            {
                string[] commands = File.Exists(logPath)
                    ? File.ReadAllLines(logPath).Where(l => l.Contains(" Команда: ")).ToArray()
                    : new string[0];
                if (commands.Length >= number)
                    return commands[number - 1].Substring(commands[number - 1].IndexOf(" Команда: ") + 10);
                Thread.Sleep(100);
            }
            return "(нет команды)";
        }
    }
}
