using System;

namespace Allabex.Webservice.Lib
{
    /// <summary>
    /// Результат запроса: код (отрицательный - ошибка) и сообщение.
    /// </summary>
    [Serializable]
    public class QueryResult
    {
        public QueryResult(int result, string message)
        {
            Result = result;
            Message = message;
        }

        public int Result { get; set; }
        public string Message { get; set; }
    }
}
