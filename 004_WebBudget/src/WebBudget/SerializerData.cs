using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace WebBudget
{
    /// <summary>
    /// Хранение данных (DataSet, DataTable), которые нельзя сериализовать вместе с объектом:
    /// данные пишутся в файл временной папки под ключом, в объекте остаётся только ключ.
    /// </summary>
    public static class SerializerData
    {
        private static string DataPath(string key)
        {
            string folder = Path.Combine(PathProvider.TempFolder, "SERIALIZED");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, PathProvider.ReplaceInvalidFileNameChars(key) + ".bin");
        }

        /// <summary>
        /// Сохранить данные под ключом
        /// </summary>
        public static void SerializeData(string key, object data)
        {
            using (FileStream fs = File.Create(DataPath(key)))
            {
                new BinaryFormatter().Serialize(fs, data);
            }
        }

        /// <summary>
        /// Прочитать данные, сохранённые под ключом
        /// </summary>
        public static object DeserializeData(string key)
        {
            using (FileStream fs = File.OpenRead(DataPath(key)))
            {
                return new BinaryFormatter().Deserialize(fs);
            }
        }
    }
}
