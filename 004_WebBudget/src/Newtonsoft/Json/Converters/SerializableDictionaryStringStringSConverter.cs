/*
 * Serializes a string-to-string SerializableDictionary as an object holding two parallel arrays,
 * keys and values, and refuses to deserialize.
 */
using System;

using Allabex.Core.Collections;

namespace Newtonsoft.Json.Converters
{
    public class SerializableDictionaryStringStringSConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            SerializableDictionary<string, string> dictionary = value as SerializableDictionary<string, string>;
            string keys = string.Empty;
            string values = string.Empty;
            // Both lists are built in one pass, so each position in values belongs to the key at
            // the same position.
            foreach (string key in dictionary.Keys)
            {
                // Keys and values are written as escaped JSON string literals.
                keys += string.Format("{0},", JsonConvert.ToString(key));
                values += string.Format("{0},", JsonConvert.ToString(dictionary[key]));
            }

            // Trim drops the trailing comma, so {"a":"1"} gives {'keys':["a"], 'values':["1"]} and
            // an empty dictionary gives two empty arrays.
            writer.WriteRawValue(string.Format("{{'keys':[{0}], 'values':[{1}]}}", keys.Trim(','), values.Trim(',')));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("Чтение не поддерживается");
        }

        public override bool CanConvert(Type valueType)
        {
            // Only the exact closed generic type matches, not derived types.
            return valueType == typeof(SerializableDictionary<string, string>);
        }
    }
}
