using System.Collections.Generic;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Stores signatures received back from the signing service, or removes them; both methods
    /// return a string result.
    /// </summary>
    public interface ISignatureSaver
    {
        /// <summary>
        /// Сохранить подписи в БД.
        /// </summary>
        /// <param name="data">Структура, 
        /// полученная в предыдущем запросе из расширения WebSigner службой подписи</param>
        /// <returns></returns>
        string Save(List<DataForSign> data);

        /// <summary>
        /// Удаление подписей
        /// </summary>
        /// <returns></returns>
        string Delete();
    }
}
