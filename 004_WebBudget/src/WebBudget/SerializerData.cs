using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace WebBudget
{
    /// <summary>
    /// Сохранение таблиц и наборов данных в поток и чтение из него (XML со схемой, чтобы типы
    /// колонок читались такими, какими были записаны).
    /// </summary>
    public class SerializerData
    {
        public static void SerializeDataTable(Stream stream, DataTable table)
        {
            if (string.IsNullOrEmpty(table.TableName))
                table.TableName = "Table";
            table.WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        public static DataTable DeserializeTable(Stream stream)
        {
            DataTable table = new DataTable();
            table.ReadXml(stream);
            return table;
        }

        public static void SerializeDataSet(Stream stream, DataSet data)
        {
            data.WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        public static DataSet DeserializeDataSet(Stream stream)
        {
            DataSet data = new DataSet();
            data.ReadXml(stream, XmlReadMode.ReadSchema);
            return data;
        }

        private static string DataPath(string key)
        {
            string folder = Path.Combine(PathProvider.TempFolder, "SERIALIZED");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, PathProvider.ReplaceInvalidFileNameChars(key) + ".bin");
        }

        /// <summary>
        /// Сохранить данные (которые нельзя сериализовать вместе с объектом) в файл временной
        /// папки под ключом.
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
