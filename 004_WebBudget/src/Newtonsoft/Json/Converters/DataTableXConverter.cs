/*
 * Json.NET converter that writes a DataTable as a raw call to ClientDataTableByNSJSON. The call
 * wraps an array of a column list and a row list, with each row written by DataRowXConverter.
 * Reading is not supported.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Newtonsoft.Json.Converters
{
    public class DataTableXConverter : JsonConverter
    {
        /// <summary>
        /// The table is built in a separate writer so that the text can be wrapped in the function
        /// call. For a table with one Int32 column "ID", the output starts as
        /// ClientDataTableByNSJSON([[["System.Int32","id"]],[...]]), which is script, not plain
        /// JSON.
        /// </summary>
        public override void WriteJson(JsonWriter writerMain, object value, JsonSerializer serializer)
        {
            DataTable dt = (DataTable)value;
            var rowConverter = new DataRowXConverter();
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            JsonWriter writer = new JsonTextWriter(sw);
            writer.WriteStartArray();
            writer.WriteStartArray();
            foreach (DataColumn col in dt.Columns)
            {
                writer.WriteStartArray();
                writer.WriteValue(col.DataType.ToString());
                // Column names are lowercased, while the type is the full .NET type name.
                writer.WriteValue(col.ColumnName.ToLower());
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
            writer.WriteStartArray();
            foreach (DataRow row in dt.Rows)
            {
                rowConverter.WriteJson(writer, row, serializer);
            }
            writer.WriteEndArray();
            writer.WriteEndArray();
            var res = sw.ToString();
            writer.Close();
            sw.Close();
            writerMain.WriteRawValue(String.Format("ClientDataTableByNSJSON({0})", res));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only writing is implemented; any attempt to read throws.
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type valueType)
        {
            return valueType == typeof(DataTable);
        }
    }
}
