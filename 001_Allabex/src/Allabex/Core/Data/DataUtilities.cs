/*
 * Makes a deep copy of an object graph by serializing it with BinaryFormatter into a memory stream
 * and deserializing it back.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.Core.Data
{
    public static class DataUtilities
    {
        /// <summary>
        /// Полная копия сериализуемого объекта.
        /// </summary>
        public static T Clone<T>(T source) where T : class
        {
            // Null passes through without serialization.
            if (source == null) return null;
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                // Every object in the graph must be serializable, or this throws
                // SerializationException.
                formatter.Serialize(stream, source);
                // The stream is rewound so deserialization reads from the start.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
