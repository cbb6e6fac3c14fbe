using System;
using System.Threading;

namespace Allabex.Core.Multithreading
{
    /// <summary>
    /// Способ выполнения фоновых задач.
    /// </summary>
    public enum BGHandlerTypes
    {
        ThreadPool
    }

    /// <summary>
    /// Исполнитель фоновых задач.
    /// </summary>
    public interface IBackgroundHandler
    {
        BGHandlerTypes HandlerType { get; set; }
        void Run(Action action);
    }

    /// <summary>
    /// Исполнитель фоновых задач на пуле потоков; ошибка задачи пишется в основной журнал.
    /// </summary>
    public class BackgroundHandler : IBackgroundHandler
    {
        public BGHandlerTypes HandlerType { get; set; }

        public void Run(Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logging.Loggers.Main.Error("Ошибка фоновой задачи", ex);
                }
            });
        }
    }

    /// <summary>
    /// Диспетчер многопоточности: хранит зарегистрированный исполнитель фоновых задач.
    /// </summary>
    public static class MTManager
    {
        public static IBackgroundHandler BGHandler { get; private set; }

        public static void RegisterBGHandler<T>(BGHandlerTypes handlerType) where T : IBackgroundHandler, new()
        {
            BGHandler = new T { HandlerType = handlerType };
        }
    }
}
