/*
 * Maps the XML list of object-setting functions to classes through XmlSerializer: each Function
 * element carries a name, a condition and Param elements. Arrays start empty, so an object built
 * in code has no null arrays.
 */
using System;
using System.Xml.Serialization;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Список функций (макросов) настройки объекта:
    /// &lt;Functions&gt;&lt;Function Name="..." Condition="..."&gt;&lt;Param Name="..." Type="..."&gt;&lt;Value&gt;...&lt;/Value&gt;&lt;/Param&gt;&lt;/Function&gt;&lt;/Functions&gt;
    /// </summary>
    [Serializable]
    [XmlRoot("Functions")]
    public class Functions
    {
        /// <summary>
        /// XmlElement on an array makes Function elements appear directly under the root without a
        /// wrapper element; Param works the same way.
        /// </summary>
        [XmlElement("Function")]
        public FunctionsFunction[] Items = new FunctionsFunction[0];
    }

    [Serializable]
    public class FunctionsFunction
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Condition;

        [XmlElement("Param")]
        public FunctionsFunctionParam[] Param = new FunctionsFunctionParam[0];
    }

    [Serializable]
    public class FunctionsFunctionParam
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Type;

        [XmlElement("Value")]
        public string Value;

        /// <summary>
        /// Связанные значения (через запятую), подставляемые в Value как {1}, {2}...
        /// </summary>
        [XmlElement("Rel")]
        public string Rel;
    }
}
