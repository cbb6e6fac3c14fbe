using System;
using Allabex.Core.Collections;
using Allabex.Core.DomainObjects;

namespace Allabex.Meta.DomainObjects
{
    /// <summary>
    /// Вид элемента управления формы. Виды колонок таблиц (asptype "gc_*") несут флаг ToolBar.
    /// </summary>
    [Flags]
    public enum ControlType
    {
        None = 0,
        Label = 1,
        Frame = 2,
        Panel = 3,
        Button = 4,
        MenuItem = 5,
        CommandButton = 6,
        KeyBox = 7,
        ComboBox = 8,
        Card = 9,
        Tab = 10,
        TabPage = 11,
        Grid = 12,
        GRID_CONTROL = 13,
        System_Grid = 14,
        ToolBar = 0x100,
        TextBox = ToolBar | 1,
        MoneyBox = ToolBar | 2,
        MoneyBox4 = ToolBar | 3,
        MoneyBox6 = ToolBar | 4,
        CheckBox = ToolBar | 5,
        Date = ToolBar | 6,
        HyperKey = ToolBar | 7,
        GridComboBox = ToolBar | 8
    }

    /// <summary>
    /// Описание элемента управления формы (строка схемы формы объекта).
    /// </summary>
    [Serializable]
    public class ControlSchema2
    {
        public ControlSchema2()
        {
            Attributes = new SerializableDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            LabelAttributes = new SerializableDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string ObjectCode { get; set; }
        public string Title { get; set; }
        public string AspType { get; set; }
        public ControlType Type { get; set; }

        /// <summary>
        /// Порядковый номер таблицы данных (псевдоним поля, "1" - первая таблица).
        /// </summary>
        public string TableOrder { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string KeyColumnName { get; set; }
        public string FieldCalculation { get; set; }

        /// <summary>
        /// Справочник, из которого выбирается значение поля.
        /// </summary>
        public string DictionaryCode { get; set; }
        public string ParentCode { get; set; }
        public int TabOrder { get; set; }
        public int MaxFieldLength { get; set; }
        public string CopyFields { get; set; }
        public bool AutoFill { get; set; }
        public string InputMask { get; set; }
        public Functions ControlDictionaryMethod { get; set; }
        public Functions ControlLostFocusMethod { get; set; }

        /// <summary>
        /// Атрибуты элемента и его подписи (имя без учёта регистра - значение).
        /// </summary>
        public SerializableDictionary<string, string> Attributes { get; set; }
        public SerializableDictionary<string, string> LabelAttributes { get; set; }
    }
}
