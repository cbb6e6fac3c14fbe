using Allabex.Budget.DomainObjects.Adapters.SystemAdapters;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Webservice.Lib;
using System;
using System.Dynamic;
using Allabex.Budget.DomainObjects.Adapters;
using System.IO;
using System.Data;
using System.Linq;


namespace WebBudget
{
    /// <summary>
    /// Reads control attributes stored as XML strings and gives them out as objects or as strings
    /// for the client.
    /// </summary>
    public partial class ControlAttributes
    {
        /// <summary>
        /// Обрабатывает XML строку и выдавет необходимый атрибут, записанный в CTRL 
        /// или пустую строку, если значение атрибута CTRL не определено.
        /// </summary>
        /// <param name="propName">Имя необходимого атрибута</param>
        /// <param name="controlTemplate">Шаблон контрола</param>
        public static string AutoSumAttributeValue(string propName, ControlTemplate controlTemplate)
        {
            // Any missing attribute, whether there is no map, it is empty, has no such key, or has
            // an empty value, gives "" instead of an error.
            if (controlTemplate.Attributes == null)
                return "";

            if (controlTemplate.Attributes.Count == 0)
                return "";

            if (!controlTemplate.Attributes.ContainsKey(propName))
                return "";

            string tempXmlString = controlTemplate.Attributes[propName];
            if (Utils.IsStringEmpty(tempXmlString))
                return "";
            else
                return (propName 
                    + "^" + tempXmlString
                    + "^" + String.Format("{0}.{1}", controlTemplate.FieldAlias, controlTemplate.FieldData));
        }

        /// <summary>
        /// Обрабатывает XML строку и формирует список аттрибутов
        /// </summary>
        public static Attr GetControlAttributes(string xmlString)
        {
            if (Utils.IsStringEmpty(xmlString))
                return null;

            // The stored XML uses lower-case tags while the serializer expects Attr, Ctrl, Lbl and
            // Form; only exact lower-case tags with no attributes are renamed.
            xmlString = xmlString.Replace("<attr>", "<Attr>").Replace("</attr>", "</Attr>");
            xmlString = xmlString.Replace("<ctrl>", "<Ctrl>").Replace("</ctrl>", "</Ctrl>");
            xmlString = xmlString.Replace("<lbl>", "<Lbl>").Replace("</lbl>", "</Lbl>");
            xmlString = xmlString.Replace("<form>", "<Form>").Replace("</form>", "</Form>");

            try
            {
                StringReader stringReader = new StringReader(xmlString);
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Attr));
                // DTDs are refused and no external resolver is set, so the parser never loads
                // outside entities.
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                Attr attr = serializer.Deserialize(System.Xml.XmlReader.Create(stringReader, readerSettings)) as Attr;

                // Ctrl is never null after this, and always gets a marker property "unused", so
                // later checks on Ctrl find at least one item.
                attr.Ctrl = attr.Ctrl ?? new AttrProperties(); // если нет тега ctrl
                attr.Ctrl.Add("unused", "unused"); // фиктивное значения для последующей проверки

                return attr;
            }
            catch (Exception e)
            {
                string innerMessage = string.Format("{0}::[{1}]", e.Message, e.InnerException == null ? "" : e.InnerException.Message);
                string message = string.Format("Attribute: Ошибка десериализации XML строки : {0} [{1}]", xmlString, innerMessage);
                Logger.Error(message, e);
                // A new exception is thrown with the XML in its message; the original exception
                // goes only to the log.
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Обрабатывает XML строку и формирует список аттрибутов для формы.
        /// </summary>
        public static string GetJSStringFormAttributes(string xmlString)
        {
            try
            {
                Attr attr = GetControlAttributes(xmlString);
                if (attr == null)
                {
                    return "";
                }
                if (attr.Form == null)
                {
                    return "";
                }
                if (attr.Form.Count == 0)
                {
                    return "";
                }

                string str = "";
                foreach (var prop in attr.Form.Props)
                {
                    string val = prop.Value;
                    string name = prop.name;

                    if (Utils.IsStringEmpty(val) || Utils.IsStringEmpty(name))
                    {
                        continue;
                    }

                    str += string.Format("{0}={1},", name, val);
                }
                // Removes the comma left after the last pair.
                str = str.TrimEnd(",".ToCharArray());
                return str;

            }
            catch (Exception e)
            {
                string message = string.Format("GetJSStringFormAttributes: Ошибка десериализации XML строки : {0} [{1}]", xmlString, e.Message);
                Logger.Error(message, e);
                throw new Exception(message);
            }
        }
    }

    /// <summary>
    /// Класс-контейнер для хранения данных об атрибутах
    /// </summary>
    [Serializable]
    public class AttrComplex
    {
        /// <summary>
        /// Список атрибутов для контрола, сгруппированных по типу контрола
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Ctrl")]
        public AttrProperties[] Ctrls = new AttrProperties[0];
    }

    /// <summary>
    /// Класс-контейнер для хранения данных об атрибутах
    /// </summary>
    [System.Serializable]
    public class Attr
    {
        /// <summary>
        /// Хранит описатели (коллекции свойств) атрибутов для элементов управления
        /// (тег &lt;ctrl&gt;...&lt;/ctrl&gt;). 
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Ctrl")]
        public AttrProperties Ctrl;

        /// <summary>
        /// Хранит описатели (коллекции свойств) атрибутов для текстов
        /// (тег &lt;lbl&gt;...&lt;/lbl&gt;). 
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Lbl")]
        public AttrProperties Lbl;

        /// <summary>
        /// Хранит описатели (коллекции свойств) атрибутов для форм
        /// (тег &lt;form&gt;...&lt;/form&gt;). 
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Form")]
        public AttrProperties Form;

    }

    /// <summary>
    /// Класс-контейнер для хранения списка свойств
    /// </summary>
    [System.Serializable]
    public class AttrProperties
    {
        /// <summary>
        /// Хранит описатели для свойств объекта (тег &lt;prop&gt;...&lt;/prop&gt;)
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "prop")]
        public AttrProperty[] Props = new AttrProperty[0];

        /// <summary>
        /// Определяет, содержит ли коллекция свойство с указанным именем
        /// </summary>
        /// <param name="propertyName">Имя искомого свойства</param>
        public bool Contains(string propertyName)
        {
            // Null items in Props are skipped, so arrays from the serializer that hold null slots
            // don't throw.
            return System.Linq.Enumerable.Any(Props, property => property != null && Utils.IsStringsEqual(propertyName, property.name));
        }

        /// <summary>
        /// Возвращает значение свойства с указанным именем
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        /// <returns>Возвращает значение свойства или null, если свойства нет</returns>
        public string this[string propertyName]
        {
            // With repeated names, the first match wins.
            get { return Props.Where(property => property != null && Utils.IsStringsEqual(propertyName, property.name)).Select(property => property.Value).FirstOrDefault(); }
        }

        /// <summary>
        /// Возвращает количество свойств в данной коллекции
        /// </summary>
        public int Count
        {
            get { return Props != null ? Props.Length : 0; }
        }

        /// <summary>
        /// Добавляет свойство в конец данной коллекции.
        /// </summary>
        /// <param name="name">Имя добавляемого элемента</param>
        /// <param name="value">Значение добавляемого элемента</param>
        public void Add(string name, string value)
        {
            var property = new AttrProperty() { name = name, Value = value };

            // Builds a new array one item longer each time, so adding n items costs O(n²) copying.
            var props = new AttrProperty[Count + 1];
            for (int i = 0; i < Count; ++i)
            {
                props[i] = Props[i];
            }
            props[Count] = property;
            Props = props;
        }

        /// <summary>
        /// Удаляет свойство с указанным именем
        /// </summary>
        /// <param name="name">Имя удаляемого свойства</param>
        public void Remove(string name)
        {
            // Removes every item with the name; the new array is one shorter, so this assumes the
            // name occurs only once, and a repeated name leaves j short of the array length.
            if (!this.Contains(name))
            {
                return;
            }
            int j = 0;
            AttrProperty[] array = new AttrProperty[this.Count - 1];
            for (int i = 0; i < this.Count; ++i)
            {
                if (!Utils.IsStringsEqual(this.Props[i].name, name))
                {
                    array[j] = this.Props[i];
                    ++j;
                }
            }
            this.Props = array;
        }
    }

    /// <summary>
    /// Класс-контейнер для хранения описания свойства
    /// </summary>
    [System.Serializable]
    public class AttrProperty
    {
        /// <summary>
        /// Хранит имя свойства (атрибут name тега &lt;prop&gt;)
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string name;

        /// <summary>
        /// Хранит значение свойства (текст тега &lt;prop&gt;)
        /// </summary>
        [System.Xml.Serialization.XmlText]
        public string Value;
    }

}
