using System;
using System.Reflection;
using Allabex.Core.Collections;
using Allabex.Core.Collections.Models;
using Allabex.Core.Data;

namespace Allabex.Core
{
    /// <summary>
    /// Тип приложения, в котором работает комплекс.
    /// </summary>
    public enum ApplicationType
    {
        Web
    }

    /// <summary>
    /// Контекст приложения: пользователь, сессия, кэш, подключение к базе данных.
    /// Конкретный контекст задаёт приложение при старте (ApplicationContext.Current).
    /// </summary>
    public abstract class ApplicationContext
    {
        public static ApplicationContext Current { get; set; }

        public abstract string UserName { get; set; }
        public abstract bool IsAnonymousUser { get; }
        public abstract string SessionID { get; set; }
        public abstract ConnectionSettings ConnectionSettings { get; set; }
        public abstract ProjectClass ProjectClass { get; }
        public abstract bool ProjectClassBuilt { get; }
        public abstract ICollectionStore UserSession { get; }
        public abstract IMemoryCache Cache { get; }
        public abstract Assembly EntryAssembly { get; }
        public abstract ApplicationType ApplicationType { get; }

        /// <summary>
        /// Папка запуска приложения.
        /// </summary>
        public virtual string StartupPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }

    /// <summary>
    /// Значения текущего потока выполнения.
    /// </summary>
    public static class ThreadCurrent
    {
        public static string SessionID
        {
            get { return ApplicationContext.Current.SessionID; }
        }
    }
}
