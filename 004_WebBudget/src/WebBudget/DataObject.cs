using System;
using System.Data;

namespace WebBudget
{
    /// <summary>
    /// Результат команды - набор данных (записи варианта отчета).
    /// </summary>
    [Serializable]
    public class DataObject
    {
        public DataSet Data { get; set; }
    }
}
