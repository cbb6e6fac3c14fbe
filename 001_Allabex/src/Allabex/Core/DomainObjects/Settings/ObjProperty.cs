using System;

namespace Allabex.Core.DomainObjects.Settings
{
    /// <summary>
    /// Значение свойства (настройки) объекта.
    /// </summary>
    [Serializable]
    public class ObjProperty
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
