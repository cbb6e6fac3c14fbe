using System;

namespace Allabex.Core.Serialization
{
    public enum SerializationFormat
    {
        Binary,
        Bson
    }

    /// <summary>
    /// Формат, в котором объект класса сохраняется в хранилище сессии.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SerializationFormatAttribute : Attribute
    {
        public SerializationFormatAttribute(SerializationFormat format)
        {
            Format = format;
        }

        public SerializationFormat Format { get; private set; }
    }
}
