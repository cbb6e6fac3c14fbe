/*
 * Exposes a COM entry point that passes report jobs to a separate report manager process over TCP.
 * Each public create call first makes sure the manager is running. It checks a named mutex and, if
 * that is absent, launches the executable whose path is read from the registry and waits two
 * seconds. It then sends one string to the host and port read from the same registry key.
 * CreateReport and CreateReportNew normalise the mode and build a bullet-separated command, while
 * CreateReportTaskCommands sends the caller's string unchanged. Each error is shown in a message
 * box and also returned as text starting with "Ошибка"; success returns "ОК".
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

namespace ReportCom
{
	/// <summary>
	/// A dual interface lets COM clients call these members both through IDispatch late binding and
	/// through the vtable.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IReportMakerCOM
	{
		string CreateReport(string connection, string sqlData, string userTemplateName, string sqlTemplateName, string sqlNastr, string repMode);
		string CreateReportNew(string connection, string sqlData, string userTemplateName, string systemTemplateName, string sqlTemplateName, string sqlNastr, string repMode);
		string CreateReportTaskCommands(string Parameters);
		string GetVersionCOM();	
		string GetVersionRM();
	}
	
	/// <summary>
	/// With ClassInterfaceType.None, COM clients see the class only through IReportMakerCOM, so any
	/// new member must also be added to that interface to be callable.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ReportMakerCOM : IReportMakerCOM
	{
        /// <summary>
        /// Both version values are fixed text; GetVersionRM does not query the running manager.
        /// </summary>
        private const string VersionCOM = "1.0";
        private const string VersionRM = "1.0";
		
		public string CreateReport(string connection, string sqlData, string userTemplateName, string sqlTemplateName, string sqlNastr, string repMode)
		{
			// Any mode other than "openoffice" or "html" after lowercasing becomes "excel", so
			// "PDF" or "" both give "excel".
			repMode = repMode.ToLower();
			if (repMode != "openoffice" && repMode != "html")
				repMode = "excel";
			// Passes an empty system template name, which becomes an empty seventh field in the
			// command.
			return CreateReportTask(connection, sqlData, userTemplateName, "", sqlTemplateName, sqlNastr, repMode);
		}
       
        public string CreateReportNew(string connection, string sqlData, string userTemplateName, string systemTemplateName,
                                      string sqlTemplateName, string sqlNastr, string repMode)
        {
            repMode = repMode.ToLower();
            if (repMode != "openoffice" && repMode != "html")
                repMode = "excel";
            return CreateReportTask(connection, sqlData, userTemplateName, systemTemplateName, sqlTemplateName, sqlNastr, repMode);
        }
       
        /// <summary>
        /// The string is sent unchanged and its parameters are not checked, so the caller must
        /// already have built it in the form the manager expects.
        /// </summary>
        public string CreateReportTaskCommands(string commands)
        {
            // An empty result means the manager was found or has just been started; any other text
            // is an error the user has already seen.
            string temp = StartReportManager();
            if (temp != "")
                return temp;

            try
            {
                SendStringToPort(commands);
            }
            catch (System.Exception)
            {
                MessageBox.Show("Произошла ошибка запуска Менеджера Печати (ReportMaker).\n\rПожалуйста, запустите его самостоятельно и повторите печать.", "Ошибка при запуске Менеджера Печати", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "Ошибка: Не удалось связаться с менеджером печати";
            }
            return "ОК";
        }
        

		
        public string GetVersionCOM()
        {
            return VersionCOM;
        }
        
        public string GetVersionRM()
        {
            return VersionRM;
        }
        
        
        ///Запускает процесс ReportManager
        private static string StartReportManager()
        {
            
            
            //Проверяем существует ли Мьютекс - признак запущенного менеджера печати
            try
            {
                // Opening the mutex and disposing it at once only tests that it exists; the catch
                // below handles the case where the manager is not running.
                using (Mutex.OpenExisting(@"CLIENTPOOLnew"))
                {
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                //Пробуем запустить процесс
                string procName = GetClientPoolPath();
                if (!System.IO.File.Exists(procName))
                {
                    MessageBox.Show("Ошибка запуска менеджера печати.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "Ошибка: Ошибка запуска менеджера печати";
                }

                ProcessStartInfo processInfo = new ProcessStartInfo(procName);
                processInfo.WorkingDirectory = Path.GetDirectoryName(procName);
                Process.Start(processInfo);
                // Process.Start returns before the manager is listening, so this pause gives it
                // time to open its port; if two seconds is not enough, the later connect fails
                // into the caller's catch.
                Thread.Sleep(2000);
            }
            // This is also returned after a launch, without confirming that the new process is
            // listening.
            return "";
        }
        
        
        /// Передать соманду в порт
        private static void SendStringToPort(string command)
        {
            
            // An empty or missing address selects localhost; any other value is used as the host
            // after a warning box.
            string ip = ReadIPToListen();
            if (string.IsNullOrEmpty(ip))
            {
                ip = "localhost";
            }
            else
            {
            MessageBox.Show("Внимание! Сейчас произойдёт подключение к менеджеру печати на удалённой машине.\n\rЭто отладочная функция и не предназначена для рабочего использования.\n\rАдрес подключения: " + ip, "Предупреждение об отладочном режиме", MessageBoxButtons.OK);
            }
            
            // Connection errors are not caught here; they reach the caller, which turns them into
            // the "could not contact" result.
            using (TcpClient tcpClient = new TcpClient(ip, ReadPortToListen()))
            {
                using (NetworkStream networkStream = tcpClient.GetStream())
                {
                    // The command is encoded as UTF-16 little-endian with no length prefix or
                    // terminator; the only boundary after the last byte is the connection close
                    // that follows.
                    byte[] bytesToSend = System.Text.Encoding.Unicode.GetBytes(command);
                    networkStream.Write(bytesToSend, 0, bytesToSend.Length);
                    networkStream.Close();
                }
                tcpClient.Close();
            }
        }
        
		/// Стартует печать
		private static string CreateReportTask(string connection, string sqlData,
		                                              string userTemplateName, string systemTemplateName, string sqlTemplateName, string sqlNastr, string repMode)
		{
			// Only these three are required; the template names and the mode may be empty.
			if ((String.IsNullOrEmpty(connection)) || (String.IsNullOrEmpty(sqlData)) || (String.IsNullOrEmpty(sqlNastr)))
			{
				MessageBox.Show("Некорректные параметры вызова.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "Ошибка: Некорректные параметры вызова";
			}
			
            

            string temp = StartReportManager();
            if (temp != "")
                return temp;
            
            string command;
            
            // Fields are joined with the bullet character, with systemTemplateName placed last
            // after repMode. A field that itself contains a bullet shifts every field after it.
            try
            {
                ////Дальше шлём команды
                command = String.Format("{0}•{1}•{2}•{3}•{4}•{5}•{6}", connection, sqlData, userTemplateName, sqlTemplateName, sqlNastr, repMode, systemTemplateName);

                //Щелкаем клиента и посылаем ему строку
                SendStringToPort(command);					
			}
			catch(System.Exception)
			{
				MessageBox.Show("Произошла ошибка запуска Менеджера Печати (ReportMaker).\n\rПожалуйста, запустите его самостоятельно и повторите печать.", "Ошибка при запуске Менеджера Печати", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "Ошибка: Не удалось связаться с менеджером печати";
			}
			return "ОК";
			
		}	
        
        /// Возвращает путь к исполняемому файлу процесса-клиента
        private static string GetClientPoolPath()
        {
            // HKLM\Software is opened for writing so that a missing subkey can be created, which
            // needs write access to that hive.
            RegistryKey mainKey = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey ks = mainKey.OpenSubKey("AllaBex");
            //Create Key If Key Does not exists
            if (ks == null)
            {
                ks = mainKey.CreateSubKey("AllaBex");
                // The default path is written only when the subkey is new; an existing subkey
                // without RM_PATH yields null, which File.Exists then reports as missing.
                ks.SetValue("RM_PATH", @"c:\Program Files\KS\ReportManager\ReportManager.exe");
            }
            Object pathobj = ks.GetValue("RM_PATH");
            ks.Close();
			return pathobj as String;
		}
        
        
        /// Прочитать с какого порта клиент будет прослушивать запросы.
        private static int ReadPortToListen()
        {
            int port;
            RegistryKey mainKey = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey ks = mainKey.OpenSubKey("AllaBex");
            //Create Key If Key Does not exists
            if (ks == null)
            {
                ks = mainKey.CreateSubKey("AllaBex");
                // The port is stored as a string. A missing, non-string, empty or non-numeric
                // value falls back to 18000, so "abc" also gives 18000.
                ks.SetValue("RM_PORT", @"18000");
            }
            Object portobj = ks.GetValue("RM_PORT");
            ks.Close();
            String portStr = portobj as String;
            if (String.IsNullOrEmpty(portStr) || !int.TryParse(portStr, out port))
                port = 18000;
            return port;
        }
        
        /// Прочитать адрес, на котором клиент будет прослушивать запросы.
        private static string ReadIPToListen()
        {
            RegistryKey mainKey = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey ks = mainKey.OpenSubKey("AllaBex");
            //Create Key If Key Does not exists
            if (ks == null)
            {
                // No default address is written, so a new key has no RM_IP value and the caller
                // uses localhost.
                ks = mainKey.CreateSubKey("AllaBex");
            }
            Object portobj = ks.GetValue("RM_IP");
            ks.Close();
            // Returns null when the value is missing or is not a string, such as a DWORD.
            return portobj as String;
        }
		

	}
}
