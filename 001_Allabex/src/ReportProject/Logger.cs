/*
 * Static logging front end over a log4net ILog held by one lazily created Logger instance. Callers
 * must assign Current.Log before logging; until then every wrapper drops its message without
 * error. Each wrapper checks the logger's level, then prefixes the message with userName and the
 * calling method and file, which it finds by walking the stack.
 */
using System;
using log4net;
using System.Diagnostics;
using System.IO;

/*
* Класс использует одиночку (Singleton)
*/
namespace ReportProject
{
/*
 * Начало реализации
 */
    public class Logger
    {
        /// <summary>
        /// The static wrappers read this only through Current, and the private constructor leaves
        /// Current as the sole instance, so it must be assigned as Logger.Current.Log.
        /// </summary>
        private ILog log;
        public ILog Log
        {
            set { log = value; }
            get { return log; }
        }

        private Logger() {}
        
        /*
        * Вводим volatile так как Singletone не дружит с многопоточностью
        */
        private static volatile Logger m_current = null;
        /*
         * для обеспечения многопоточности вводим объект блокировку
         */
        private static Object syncRoot = new Object();

        /*
         * Current возвращает инициализированный класс Logger
         */
        public static Logger Current
        {
            // The outer null test skips the lock once the instance exists. The inner test stops a
            // thread that waited on the lock from replacing the instance the first thread created.
            // Volatile makes the published reference visible to all threads.
            get
            {
                // если вначале все потоки идут по такому адресу
                if (m_current == null)
                {
                    // другим потокам закрываем доступ к методу
                    System.Threading.Monitor.Enter(syncRoot);
                    try
                    {
                        // если пришел первый поток
                        if (m_current == null)
                        {
                            m_current = new Logger();
                        }
                    }
                    finally
                    {
                        // освобождаем метод для других потоков
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }
                return m_current;
            }
        }
/*
 * Конец реализации
 */      
        
        // даем возможность использовать класс из других файлов
        public static String configPath;
        /// <summary>
        /// ExtractInfo prefixes this to every message; if it is left null it formats as an empty
        /// bracket pair.
        /// </summary>
        public static String userName;
        
        // добавляем параметры загрузки и записи 
        public static void Debug(String message)
        {
            // The level check comes first so that ExtractInfo, which walks the stack, runs only
            // for messages that will be written; each wrapper repeats this pattern.
            if (Current.log != null)
                if (Current.log.IsDebugEnabled)
                {
                    Current.log.Debug(ExtractInfo(message));
                }
        }

        public static void Info(String message)
        {
            if (Current.log != null)
                if (Current.log.IsInfoEnabled)
                {
                    Current.log.Info(ExtractInfo(message));
                }
        }

        public static void Warn(String message)
        {
            if (Current.log != null)
                if (Current.log.IsWarnEnabled)
                {
                    Current.log.Warn(ExtractInfo(message));
                }
        }


        public static void Error(String message, Exception e)
        {
            if (Current.log != null)
                if (Current.log.IsErrorEnabled)
                {
                    Current.log.Error(ExtractInfo(message), e);
                }
        }
        

        public static void Error(String message)
        {
            if (Current.log != null)
                if (Current.log.IsErrorEnabled)
                {
                    Current.log.Error(ExtractInfo(message));
                }
        }

        public static void Fatal(String message)
        {
            if (Current.log != null)
                if (Current.log.IsFatalEnabled)
                {
                    Current.log.Fatal(ExtractInfo(message));
                }
        }

        private static String ExtractInfo(String message)
        {
            // Frame 0 is ExtractInfo and frame 1 is the public wrapper, so depth 2 is the code
            // that called Debug, Info and the others; calling ExtractInfo from any other depth
            // would report the wrong caller.
            StackFrame sf = new StackFrame(2, true);

            String className = sf.GetMethod().ToString();
            // GetFileName returns null without symbol information; Path.GetFileName then passes
            // null through and the slot formats empty.
            String fileName = Path.GetFileName(sf.GetFileName());
            // Example: userName admin and caller Run() in Report.cs give [admin][Report.cs - Void
            // Run()] message.
            return String.Format("[{0}][{1} - {2}] {3}", userName, fileName, className, message);
        }
    }
}
