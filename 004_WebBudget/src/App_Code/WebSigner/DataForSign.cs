using System;
using System.Collections.Generic;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Данные одной записи для подписания: текст (Base64) от получателя данных,
    /// подпись, серийный номер и субъект сертификата - от службы подписи на клиенте.
    /// </summary>
    [Serializable]
    public class DataForSign
    {
        /// <summary>
        /// Дополнительное значение подписываемой записи.
        /// </summary>
        [Serializable]
        public class SignDataValues
        {
            public int Orders;
            public string Code;
            public string Value;
        }

        public Guid Id;
        public int Link;
        public string Data;
        public int Template;
        public int Level;
        public List<SignDataValues> DataValues;
        public string AnalitCode;
        public string Comment;

        /// <summary>
        /// Временный файл на веб-сервере, из которого взяты данные.
        /// </summary>
        public string File;

        public string Signature;
        public string Serial;
        public string SubjectX500;

        public DataForSign()
        {
        }
    }
}
