namespace Allabex.Core
{
    /// <summary>
    /// Проект (база данных комплекса), с которым работает пользователь.
    /// </summary>
    public class ProjectClass
    {
        public ProjectClass(string server, string dataBase)
        {
            Server = server;
            DataBase = dataBase;
        }

        public string Server { get; private set; }
        public string DataBase { get; private set; }
    }
}
