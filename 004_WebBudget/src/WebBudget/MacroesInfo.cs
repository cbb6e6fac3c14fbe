/*
 * Maps macro descriptions read from XML: each Func element gives a function name as an attribute
 * and its parameter-name list as text, and FuncsInfo looks one up by name.
 */
using System;
using System.Xml.Serialization;

namespace WebBudget
{
    [Serializable]
    public class FuncsInfo
    {
        [XmlElement(ElementName = "Func")]
        public Func[] function;
        
        /// <summary>
        /// Returns the first entry whose name matches, skipping null entries, or null when none
        /// does.
        /// </summary>
        public Func this[string functionName]
        {
            get
            {
                foreach (Func func in function)
                {
                    if (func == null)
                        continue;
                    if (Utils.IsStringsEqual(functionName, func.Name))
                        return func;
                }
                return null;
            }
        }
    }

    [Serializable]
    public class Func
    {
        [XmlAttribute]
        public string Name;
        [XmlText]
        public string NamesParameters;
    }
}
