/*
 * Wraps BinaryFormatter so that objects of a reference type T can be written to and read back from
 * files, byte arrays and memory streams. Every read path ends in DeserializeFromStream, which
 * rewinds the stream and casts the result with "as", so a payload of another type comes back as
 * null rather than throwing. SerializeToArray builds on SerializeToMemoryStream, while
 * SerializeToFile writes directly to the file. No state is kept between calls, and each call
 * creates its own formatter.
 */
using System;
using System.IO;
using System.Web;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.Core.Utils
{
    public class Serializer<T> where T : class
    {
        /// <summary>
        /// Десериализация из файла
        /// </summary>
        /// <param name="path">путь к файлу</param>
        /// <returns></returns>
        public T DeserializeFromFile(string path)
        {
            // Both a null and an empty path raise ArgumentNullException here, not
            // ArgumentException.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path", "Некорректное имя файла");
            // The existence check comes before opening, so a missing file reports
            // FileNotFoundException with the path attached.
            if (!File.Exists(path)) throw new FileNotFoundException("Не найден файл", path);

            // The file is opened read-only and is disposed only after DeserializeFromStream has
            // returned its result.
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                return DeserializeFromStream(stream);
            }
        }

        /// <summary>
        /// Десериализация из массива
        /// </summary>
        /// <param name="buffer">буффер десериализации</param>
        /// <returns></returns>
        public T DeserializeFromArray(byte[] buffer)
        {
            // A zero-length buffer is rejected in the same way as null, so an empty array never
            // reaches the formatter.
            if (buffer == null || buffer.Length == 0) throw new ArgumentNullException("buffer", "Буффер десериализации не инициализирован");
            MemoryStream stream = new MemoryStream(buffer);
            return DeserializeFromStream(stream);
        }

        /// <summary>
        /// Десериализация из потока
        /// </summary>
        /// <param name="stream">поток десериализации</param>
        /// <returns></returns>
        public T DeserializeFromStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream", "Поток десериализации не инициализирован");

            // Rewinding lets a stream that has just been written be passed straight in, such as
            // the result of SerializeToMemoryStream, which is left positioned at its end. A stream
            // that cannot seek throws NotSupportedException here.
            stream.Position = 0;
            BinaryFormatter bf = new BinaryFormatter();
            // The "as" cast yields null when the stored graph is not a T.
            return bf.Deserialize(stream) as T;
        }

        /// <summary>
        /// Сериализация в файл
        /// </summary>
        /// <param name="t">Объект</param>
        /// <param name="path">путь к файлу</param>
        public void SerializeToFile(T t, string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path", "Некорректное имя файла");
            if (t == null) throw new ArgumentNullException("t", "Объект не инициализирован");

            // File.Create overwrites any existing file at this path.
            using (Stream stream = File.Create(path))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, t);
                stream.Close();
            }
        }

        /// <summary>
        /// Сериализация в массив байт
        /// </summary>
        /// <param name="t">объект</param>
        /// <returns></returns>
        public byte[] SerializeToArray(T t)
        {
            if (t == null) throw new ArgumentNullException("t", "Объект не инициализирован");

            MemoryStream stream = SerializeToMemoryStream(t);
            // ToArray copies the whole contents regardless of the stream's current position.
            return stream.ToArray();
        }

        /// <summary>
        /// Серилизация в поток
        /// </summary>
        /// <param name="t">объект</param>
        /// <returns></returns>
        public MemoryStream SerializeToMemoryStream(T t)
        {
            if (t == null) throw new ArgumentNullException("t", "Объект не инициализирован");
            
            MemoryStream stream = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, t);
            // The stream is returned positioned after the data, so a caller reading it must rewind
            // first.
            return stream;
        }
    }
}
