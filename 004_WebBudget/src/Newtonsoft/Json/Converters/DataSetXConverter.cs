/*
 * Writes a DataSet to JSON as a raw JavaScript call, ClientDataSetByNSJSON([...]), whose argument
 * is an array holding each table as written by DataTableXConverter. Reading back is not supported,
 * and CanConvert claims only the exact DataSet type.
 */
using System;
using System.Data;
using System.IO;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters
{
    public class DataSetXConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writerMain, object value, JsonSerializer serializer)
        {
            DataSet dataSet = (DataSet)value;
            DataTableXConverter dataTableConverter = new DataTableXConverter();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            StringWriter sw = new StringWriter(sb);

            // The tables go to a separate text writer over a StringBuilder, so the whole array is
            // captured as one string and can be wrapped before it reaches the outer writer.
            JsonWriter writer = new JsonTextWriter(sw);

            writer.WriteStartArray();
            foreach(DataTable data in dataSet.Tables)
            {
                dataTableConverter.WriteJson(writer, data, serializer);
            }
            writer.WriteEndArray();

            string csrow = sw.ToString();
            writer.Close();
            sw.Close();

            // WriteRawValue inserts the text unquoted and unescaped, so the outer JSON holds a
            // function call rather than a string.
            writerMain.WriteRawValue($"ClientDataSetByNSJSON({csrow})");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type valueType)
        {
            return valueType == typeof(DataSet);
        }
    }
}
