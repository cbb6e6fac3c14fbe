/*
 * Writes a ColumnSchema as a flat JSON object with eight properties in a fixed order, and reads it
 * back. ReadJson ignores property names and takes values purely by position. Its step count must
 * therefore match the order WriteJson uses exactly. ColumnName and DataTypeName are lowercased on
 * write, so their original case does not survive a round trip.
 */
using System;
using Newtonsoft.Json;
using Allabex.Core.DomainObjects;
using WebBudget;

namespace Newtonsoft.Json.Converters
{
    public class ColumnSchemaConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ColumnSchema cs = value as ColumnSchema;

            writer.WriteStartObject();
            writer.WritePropertyName("ColumnName");
            writer.WriteValue(cs.ColumnName.ToLower());

            writer.WritePropertyName("ColumnOrdinal");
            writer.WriteValue(cs.ColumnOrdinal);

            writer.WritePropertyName("ColumnSize");
            writer.WriteValue(cs.ColumnSize);

            writer.WritePropertyName("DataType");
            // Type.ToString gives the full name without the assembly, for example "System.Int32".
            // On read, Type.GetType resolves such a name only for core-library or calling-assembly
            // types and otherwise yields null.
            writer.WriteValue(cs.DataType.ToString());

            writer.WritePropertyName("DataTypeName");
            writer.WriteValue(cs.DataTypeName.ToLower());

            writer.WritePropertyName("NumericPrecision");
            writer.WriteValue(cs.NumericPrecision);

            writer.WritePropertyName("NumericScale");
            writer.WriteValue(cs.NumericScale);

            writer.WritePropertyName("ProviderType");
            writer.WriteValue(cs.ProviderType);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Assumes the reader is on the object's StartObject. Each pair of Read calls moves past a
        /// property name onto its value. Any reordered, missing or extra property shifts every
        /// later value into the wrong field.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Read();
            reader.Read();
            string name = (string)reader.Value;

            reader.Read();
            reader.Read();
            // Json.NET reports JSON integers as Int64, so Convert.ToInt32 narrows them. A value
            // above Int32 range throws OverflowException.
            int ordinal = Convert.ToInt32(reader.Value);

            reader.Read();
            reader.Read();
            int size = Convert.ToInt32(reader.Value);

            reader.Read();
            reader.Read();
            Type type = Type.GetType((string)reader.Value);

            reader.Read();
            reader.Read();
            string typeName = (string)reader.Value;

            reader.Read();
            reader.Read();
            int numericPrecision = Convert.ToInt32(reader.Value);

            reader.Read();
            reader.Read();
            int numericScale = Convert.ToInt32(reader.Value);

            reader.Read();
            reader.Read();
            int providerType = Convert.ToInt32(reader.Value);

            // Moves onto EndObject so the reader sits on the object's last token when the
            // converter returns.
            reader.Read();
            return new ColumnSchema(name, ordinal, size, numericPrecision, numericScale, providerType, type, typeName);
        }

        /// <summary>
        /// Matches ColumnSchema exactly, not derived types.
        /// </summary>
        public override bool CanConvert(Type valueType)
        {
            return valueType == typeof(ColumnSchema);
        }
    }
}
