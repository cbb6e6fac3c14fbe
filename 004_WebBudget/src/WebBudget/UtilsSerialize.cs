/*
 * Binary-serializes reference-type objects with BinaryFormatter to and from files, byte arrays and
 * memory streams. The file and array readers delegate to DeserializeFromStream, and
 * SerializeToArray builds on SerializeToMemoryStream. The file methods return null or do nothing
 * on an empty path, a missing file or a null object, while the array and stream methods throw
 * ArgumentNullException.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace WebBudget
{
    public class UtilsSerialize<T> where T : class
    {
        /// <summary>
        /// Возвращает десериализованный объект из файла
        /// </summary>
        /// <returns>T</returns>
        public T DeserializeFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return default(T);
            // A missing file yields null instead of an exception.
            if (!File.Exists(path)) return default(T);
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                return DeserializeFromStream(stream);
            }
        }

        /// <summary>
        /// Возрашает десериализованный объект из байтового массива
        /// </summary>
        public T DeserializeFromArray(byte[] buffer)
        {
            // An empty array is rejected the same way as a null one.
            if (buffer == null || buffer.Length <= 0) throw new ArgumentNullException("buffer", "Буффер десериализации не инициализирован");
            MemoryStream stream = new MemoryStream(buffer);
            return DeserializeFromStream(stream);
        }

        /// <summary>
        /// Возрашает десериализованный объект из потока
        /// </summary>
        public T DeserializeFromStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream", "Поток десериализации не инициализирован");
            // The stream is rewound before reading, so it must be seekable; a stream just written
            // by SerializeToMemoryStream can be passed in directly.
            stream.Position = 0;
            BinaryFormatter formatter = new BinaryFormatter();
            // The "as" cast returns null when the deserialized object is not a T.
            return formatter.Deserialize(stream) as T;
        }

        /// <summary>
        /// Сериализует объект в файл
        /// </summary>
        public void SerializeToFile(T t, string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            if (t == null) return;
            // File.Create truncates an existing file at that path.
            using (Stream file = File.Create(path))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(file, t);
                file.Close();
            }
        }

        /// <summary>
        /// Сериализует объект в байповой массив
        /// </summary>
        public byte[] SerializeToArray(T t)
        {
            if (t == null) throw new ArgumentNullException("t", "Объект не инициализирован");
            MemoryStream stream = SerializeToMemoryStream(t);
            // ToArray copies the stream's entire contents, whatever its current position.
            return stream.ToArray();
        }

        /// <summary>
        /// Сериализует объект в сообственный тип MemoryStream
        /// т.к. он позволяет не создавать копии
        /// </summary>
        public MemoryStream SerializeToMemoryStream(T t)
        {
            if (t == null) throw new ArgumentNullException("t", "Объект не инициализирован");
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, t);
            // The returned stream is positioned at its end, so a caller reading it other than
            // through DeserializeFromStream or ToArray must rewind it first.
            return stream;
        }
    }
}
