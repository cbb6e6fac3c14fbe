/*
 * Immutable two-part key that compares scope and name by ordinal string equality. The constructor
 * turns null parts into empty strings, so equality and hashing never see null.
 */
using System;

namespace Allabex.Core.Storage.Base
{
    /// <summary>
    /// Ключ хранилища из двух строк: области (сессии) и имени значения.
    /// </summary>
    public sealed class StringStorageKey : IEquatable<StringStorageKey>
    {
        public StringStorageKey(string scope, string name)
        {
            Scope = scope ?? string.Empty;
            Name = name ?? string.Empty;
        }

        public string Scope { get; private set; }
        public string Name { get; private set; }

        public bool Equals(StringStorageKey other)
        {
            return other != null && Scope == other.Scope && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StringStorageKey);
        }

        public override int GetHashCode()
        {
            // Multiplying the scope hash by 31 means swapped parts, such as ("a","b") and
            // ("b","a"), usually hash differently. An overflow wraps silently in the default
            // unchecked context.
            return Scope.GetHashCode() * 31 + Name.GetHashCode();
        }
    }
}
