using System.Collections.Generic;
using System.Web;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Интерфейс получения данных для подписания
    /// </summary>
    public interface IDataForSignGetter
    {
        /// <summary>
        /// Получить данные для подписания
        /// </summary>
        /// <returns></returns>
        List<DataForSign> Get();

        /// <summary>
        /// Удалить временные файлы
        /// </summary>
        /// <param name="data">Данные из метода Get</param>
        void DeleteTempFiles(List<DataForSign> data);

        /// <summary>
        /// Получить отчет для закрытия сессии в виде строки
        /// </summary>
        /// <returns></returns>
        string GetReport();
    }
}
