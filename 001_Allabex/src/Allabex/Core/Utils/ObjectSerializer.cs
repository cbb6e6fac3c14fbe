using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.Core.Utils
{
    public static class ObjectSerializer
    {
        /// <summary>
        /// Объект из его двоичного представления (ответ сервера приложений); type - тип ожидаемого
        /// результата, двоичный формат хранит тип сам. Пустой ответ - null.
        /// </summary>
        public static object Deserialize(byte[] data, Type type)
        {
            if (data == null || data.Length == 0) return null;
            using (var stream = new MemoryStream(data))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
