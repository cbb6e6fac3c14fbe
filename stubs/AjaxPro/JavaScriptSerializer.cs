// Stand-in for AjaxPro's JavaScriptSerializer: turns an object into JSON (a JavaScript literal)
// with Newtonsoft.Json. The answers of AjaxHandlerFactory use the same settings.
using System;
using System.Data;
using Newtonsoft.Json;

namespace AjaxPro
{
    public static class JavaScriptSerializer
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new DataRowConverter() },
            // A property whose getter throws is left out instead of failing the whole answer.
            Error = (sender, e) => e.ErrorContext.Handled = true
        };

        public static string Serialize(object o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }

        /// <summary>A DataRow is written as an object of its column values.</summary>
        private class DataRowConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanConvert(Type objectType)
            {
                return typeof(DataRow).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                DataRow row = (DataRow)value;
                writer.WriteStartObject();
                foreach (DataColumn column in row.Table.Columns)
                {
                    writer.WritePropertyName(column.ColumnName);
                    serializer.Serialize(writer, row[column] == DBNull.Value ? null : row[column]);
                }
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
