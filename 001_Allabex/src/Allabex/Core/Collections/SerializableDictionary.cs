using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allabex.Core.Collections
{
    /// <summary>
    /// Словарь, сохраняемый сериализацией (кэш сессии, копирование схем).
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Параметры по именам (значения: число, дата, строка или null).
    /// </summary>
    [Serializable]
    public class SerializableStringDictionary : SerializableDictionary<string, object>
    {
        public SerializableStringDictionary()
        {
        }

        protected SerializableStringDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
