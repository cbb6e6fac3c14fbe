using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Newtonsoft.Json;

namespace WebBudget
{
    /// <summary>
    /// Серверный элемент управления по строке полей схемы (FormControls): создаёт контрол страницы,
    /// рисует его в контейнер и отдаёт/принимает его содержимое.
    /// </summary>
    public partial class ControlTemplate
    {
        /// <summary>Контрол страницы</summary>
        [JsonIgnore]
        public Control ThisControl { get; set; }
        /// <summary>Порядок таблицы данных (FIELD_ALIAS)</summary>
        public string Alias { get; set; }
        /// <summary>Метод словаря с метками параметров (#parameterstart# ...)</summary>
        public string PseudoDictMethod { get; set; }
        /// <summary>Код справочника (DICTIONARY)</summary>
        public string DictionaryCode { get; set; }
        /// <summary>Функции потери фокуса (XML-строка)</summary>
        public string ControlLostFocus { get; set; }
        /// <summary>Все элементы формы</summary>
        [JsonIgnore]
        public FormControls DocumentControls { get; set; }

        /// <summary>Скрытое поле ключа (FIELD_KEY)</summary>
        private HtmlInputHidden m_keyField;

        private void InitByRow(DataRow row)
        {
            Attributes = new Allabex.Core.Collections.SerializableDictionary<string, string>();
            ObjCode = Utils.CellValueToLower(row, "OBJ_CODE");
            AspType = Utils.CellValueToLower(row, "ASPTYPE");
            Alias = Utils.CellValue(row, "FIELD_ALIAS");
            FieldAlias = Alias;
            FieldData = Utils.CellValueToLower(row, "FIELD_DATA");
            FieldKey = Utils.CellValueToLower(row, "FIELD_KEY");
            Title = Utils.CellValue(row, "TITLE");
            ParentCode = Utils.CellValueToLower(row, "PARENT_OBJECT");
            DictionaryCode = Utils.CellValue(row, "DICTIONARY");
            ControlLostFocus = Utils.CellValue(row, "CONTROL_LOST_FOCUS");
            PseudoDictMethod = XMLParserUserFunction.PseudoFunctions(Utils.CellValue(row, "CONTROL_DICT_METHOD"));
            SetAttributesByRow(Utils.CellValue(row, "ATTRIBUTES"));
            int order;
            Order = int.TryParse(Utils.CellValue(row, "ORDERS"), out order) ? order : 0;
            // Имена как у ControlTemplate по схеме: c<порядок таблицы>_<поле>, без поля - код объекта
            ControlNameFieldData = !Utils.IsStringEmpty(FieldData) ? string.Format("c{0}_{1}", Alias, FieldData) : ObjCode;
            ControlNameFieldKey = !Utils.IsStringEmpty(FieldKey) ? string.Format("c{0}_{1}", Alias, FieldKey) : "";
            CtrlCodeFD = ControlNameFieldData;
            CtrlCodeFK = ControlNameFieldKey;
        }

        /// <summary>
        /// Атрибуты из XML (&lt;attr&gt;&lt;ctrl&gt;&lt;prop name=..&gt;) или из строк вида имя=значение
        /// </summary>
        private void SetAttributesByRow(string attributes)
        {
            if (Utils.IsStringEmpty(attributes))
                return;
            if (attributes.TrimStart().StartsWith("<"))
            {
                foreach (AttrProperty property in ControlAttributes.GetControlAttributes(attributes).Ctrl.Props)
                    if (property != null && !Utils.IsStringsEqual(property.name, "unused"))
                        Attributes[property.name] = property.Value;
                return;
            }
            foreach (string line in attributes.Split('\n'))
            {
                int idx = line.IndexOf('=');
                if (idx > 0)
                    Attributes[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
            }
        }

        /// <summary>
        /// Контрол страницы по типу (ASPTYPE), если наследник его не создал
        /// </summary>
        private Control CreateThisControl()
        {
            switch (AspType)
            {
                case "button":
                    return new Button { Text = Title };
                case "label":
                    return new Label { Text = Title };
                case "checkbox":
                    return new CheckBox { Text = Title };
                case "groupbox":
                case "panel":
                case "tabcontrol":
                case "tabgrid":
                    return new Panel { GroupingText = Title };
                case "hr":
                case "vr":
                    return new HtmlGenericControl("hr");
                default:
                    return new TextBox();
            }
        }

        public virtual void Draw(Control container)
        {
            if (ThisControl == null)
                ThisControl = CreateThisControl();
            ThisControl.ID = ControlNameFieldData;
            if (ThisControl is TextBox || ThisControl is ListControl || ThisControl is WebControl && !(ThisControl is Button) && !(ThisControl is Label) && !(ThisControl is CheckBox) && !(ThisControl is Panel))
                container.Controls.Add(new Label { ID = "lbl_" + ControlNameFieldData, Text = Title, AssociatedControlID = ControlNameFieldData });
            container.Controls.Add(ThisControl);
            if (!Utils.IsStringEmpty(FieldKey) && m_keyField == null)
            {
                m_keyField = new HtmlInputHidden { ID = ControlNameFieldKey };
                container.Controls.Add(m_keyField);
            }
        }

        public virtual ControlContent GetContent()
        {
            return new ControlContent(Text, Value);
        }

        public virtual void SetContent(ControlContent controlContent)
        {
            if (controlContent == null)
                return;
            Text = controlContent.Text;
            Value = controlContent.Value;
        }

        /// <summary>
        /// Значение: ключ (FIELD_KEY) при нём, иначе текст
        /// </summary>
        public virtual object Value
        {
            get
            {
                if (m_keyField != null)
                    return m_keyField.Value;
                return Text;
            }
            set
            {
                if (m_keyField != null)
                    m_keyField.Value = Convert.ToString(value);
                else if (Utils.IsStringEmpty(FieldKey))
                    Text = Convert.ToString(value);
            }
        }

        public virtual string Text
        {
            get
            {
                if (ThisControl is CheckBox)
                    return (ThisControl as CheckBox).Checked ? "1" : "0";
                if (ThisControl is ITextControl)
                    return (ThisControl as ITextControl).Text;
                return null;
            }
            set
            {
                if (ThisControl is CheckBox)
                    (ThisControl as CheckBox).Checked = Utils.IsStringsEqual(value, "1") || Utils.IsStringsEqual(value, "true");
                else if (ThisControl is ITextControl && !(ThisControl is Button) && !(ThisControl is Label))
                    (ThisControl as ITextControl).Text = value;
            }
        }
    }
}
