using System.Data;
using System.IO;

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
    }
}
