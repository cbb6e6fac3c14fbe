/*
 * Turns attribute text from the form schema into objects and applies attribute pairs to a web
 * control. GetControlComplexAttributes normalises tag case and deserialises an Attr root element
 * into AttrComplex; SetAttributes sends each pair of a ControlTemplate to the control's style,
 * size or markup attributes.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
    public partial class ControlAttributes
    {
        /// <summary>
        /// Атрибуты элементов пакета (несколько тегов &lt;ctrl&gt;); пустая строка - без элементов.
        /// </summary>
        public static AttrComplex GetControlComplexAttributes(string xmlString)
        {
            // Empty input yields an object whose Ctrls is null instead of an exception.
            if (Utils.IsStringEmpty(xmlString))
                return new AttrComplex { Ctrls = null };

            // XmlSerializer matches element names case-sensitively, so only the exact lowercase
            // attr and ctrl tags are rewritten to Attr and Ctrl; tags written any other way are
            // left as they are.
            xmlString = xmlString.Replace("<attr>", "<Attr>").Replace("</attr>", "</Attr>");
            xmlString = xmlString.Replace("<ctrl>", "<Ctrl>").Replace("</ctrl>", "</Ctrl>");
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(AttrComplex), new System.Xml.Serialization.XmlRootAttribute("Attr"));
                // DTDs are prohibited and no resolver is set, so the string cannot pull in
                // external definitions or entities.
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                return (AttrComplex)serializer.Deserialize(System.Xml.XmlReader.Create(new StringReader(xmlString), readerSettings));
            }
            catch (Exception e)
            {
                // Both the log entry and the new exception carry the whole XML string and the
                // parser's message.
                string message = string.Format("Attribute: Ошибка десериализации XML строки : {0} [{1}]", xmlString, e.Message);
                Logger.Error(message, e);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Атрибуты элемента формы на его контрол: style - в стиль, width/height - в размеры,
        /// прочие - в атрибуты разметки. Контейнер элемента остаётся как есть.
        /// </summary>
        public static void SetAttributes(WebControl control, ControlTemplate controlTemplate, Control container)
        {
            if (control == null || controlTemplate == null || controlTemplate.Attributes == null)
                return;
            foreach (var attribute in controlTemplate.Attributes)
            {
                // Keys are matched trimmed and lowercased, so " Style " counts as style; the
                // default branch still stores the trimmed key in its own case.
                string name = attribute.Key.Trim().ToLower();
                string value = attribute.Value == null ? "" : attribute.Value.Trim();
                switch (name)
                {
                    case "style":
                        // Each declaration is split at its first colon; pieces without a colon or
                        // starting with one are skipped, so "color: red; ;:x" sets only color to
                        // red.
                        foreach (string style in value.Split(';'))
                        {
                            int colon = style.IndexOf(':');
                            if (colon > 0)
                                control.Style[style.Substring(0, colon).Trim()] = style.Substring(colon + 1).Trim();
                        }
                        break;
                    case "width":
                        // Unit.Parse accepts values such as 100px or 50% and throws on text it
                        // cannot parse.
                        control.Width = Unit.Parse(value);
                        break;
                    case "height":
                        control.Height = Unit.Parse(value);
                        break;
                    default:
                        control.Attributes[attribute.Key.Trim()] = value;
                        break;
                }
            }
        }
    }
}
