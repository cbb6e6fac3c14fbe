using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using ReportCom;
using Xunit;

namespace WebBudget.Tests
{
    /// Points ReportMakerCOM's registry settings at a copy of the print manager stand-in
    /// (stubs/PrintManager) on a free port of 127.0.0.1 and starts it; the copy that ReportMakerCOM
    /// starts for each report (Mono shares no named mutex) finds the port taken and exits.
    public sealed class PrintManagerFixture : IDisposable
    {
        public string LogPath { get; }
        private readonly string folder;

        public PrintManagerFixture()
        {
            folder = Path.Combine(Path.GetTempPath(), "PrintManager-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string managerPath = Path.Combine(folder, "PrintManager.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintManager.exe"), managerPath);
            LogPath = Path.Combine(folder, "PrintManager.log");

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // RM_IP stays unset, so ReportMakerCOM connects to localhost without a warning dialog.
            using (RegistryKey ks = Registry.LocalMachine.CreateSubKey(@"Software\AllaBex"))
            {
                ks.SetValue("RM_PATH", managerPath);
                ks.SetValue("RM_PORT", port.ToString());
                ks.DeleteValue("RM_IP", false);
            }
            // The manager runs before the first report, as on a desk where it was started earlier:
            // ReportMakerCOM waits only 2 s for one it starts itself.
            Process.Start(managerPath).Dispose();
            for (int i = 0; i < 300 && !(File.Exists(LogPath) && File.ReadAllText(LogPath).Contains("процесс ")); i++)
                Thread.Sleep(100);
        }

        /// Waits for the command numbered number (from 1) in the stand-in's log and returns it.
        public string Command(int number)
        {
            for (int i = 0; i < 50; i++)
            {
                string[] commands = File.Exists(LogPath)
                    ? File.ReadAllLines(LogPath).Where(l => l.Contains(" Команда: ")).ToArray()
                    : new string[0];
                if (commands.Length >= number)
                    return commands[number - 1].Substring(commands[number - 1].IndexOf(" Команда: ") + 10);
                Thread.Sleep(100);
            }
            return null;
        }

        public int CommandCount()
        {
            return File.Exists(LogPath) ? File.ReadAllLines(LogPath).Count(l => l.Contains(" Команда: ")) : 0;
        }

        public void Dispose()
        {
            // The stand-in logs its process id when it starts.
            string started = File.Exists(LogPath) ? File.ReadAllLines(LogPath).FirstOrDefault(l => l.Contains("процесс ")) : null;
            if (started != null)
            {
                using (Process manager = Process.GetProcessById(int.Parse(started.Substring(started.LastIndexOf(' ') + 1))))
                    manager.Kill();
            }
            Directory.Delete(folder, true);
        }
    }

    public class ReportComTests : IClassFixture<PrintManagerFixture>
    {
        private const string Connection = "Data Source=127.0.0.1;Initial Catalog=Budget";
        private readonly PrintManagerFixture manager;

        public ReportComTests(PrintManagerFixture manager)
        {
            this.manager = manager;
        }

        [Theory]
        [InlineData("OpenOffice", "openoffice")]
        [InlineData("PDF", "excel")]
        public void CreateReportAndCreateReportNew_SendNormalisedRepModeToManager(string repMode, string expected)
        {
            ReportMakerCOM report = new ReportMakerCOM();
            int sent = manager.CommandCount();

            Assert.Equal("ОК", report.CreateReport(Connection, "exec rep_Budget", "Бюджет.xls", "rep_Template", "exec rep_Nastr", repMode));
            Assert.Equal(Connection + "•exec rep_Budget•Бюджет.xls•rep_Template•exec rep_Nastr•" + expected + "•", manager.Command(sent + 1));

            Assert.Equal("ОК", report.CreateReportNew(Connection, "exec rep_Budget", "", "Бюджет.ods", "rep_Template", "exec rep_Nastr", repMode));
            Assert.Equal(Connection + "•exec rep_Budget••rep_Template•exec rep_Nastr•" + expected + "•Бюджет.ods", manager.Command(sent + 2));
        }
    }
}
