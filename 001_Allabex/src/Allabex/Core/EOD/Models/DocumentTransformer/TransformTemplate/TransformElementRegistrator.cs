using System;
using System.Collections.Generic;
using System.Reflection;

namespace Allabex.Core.EOD.Models.DocumentTransformer.TransformTemplate
{
    /// <summary>
    /// Помечает класс элемента шаблона преобразования документа; Name - имя элемента в шаблоне.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class TransformElementAttribute : Attribute
    {
        public TransformElementAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Реестр элементов шаблонов преобразования документов: имя элемента - класс.
    /// </summary>
    public static class TransformElementRegistrator
    {
        private static readonly Dictionary<string, Type> m_elements = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Регистрирует все классы сборки, помеченные TransformElementAttribute.
        /// </summary>
        public static void Register(Assembly assembly)
        {
            lock (m_elements)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    var attribute = (TransformElementAttribute)Attribute.GetCustomAttribute(type, typeof(TransformElementAttribute));
                    if (attribute != null)
                        m_elements[attribute.Name] = type;
                }
            }
        }
    }
}
