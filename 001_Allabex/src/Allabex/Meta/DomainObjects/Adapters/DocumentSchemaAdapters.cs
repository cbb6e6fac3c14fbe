/*
 * Builds form schemas and object settings from stored-procedure result rows. The base adapter maps
 * ASP type names to control kinds and loads field rows. The edit-schema adapter turns each field
 * row into a ControlSchema2: it reads text and numbers leniently, merges XML attributes with
 * column values, fills a missing field length from table schemas, and keys the controls by object
 * code. The dispense adapter loads fields for a variant record code. The settings adapter reads
 * properties, table aliases and child object types from three result tables, using the edit
 * adapter's Text reader.
 */
using Allabex.Core.Data;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using Allabex.Core.Collections;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;

namespace Allabex.Meta.DomainObjects.Adapters
{
    /// <summary>
    /// Схемы форм: строки полей объекта из процедуры WEB_GET_DOC_FIELD_COLUMNS
    /// (колонки CLASS_NAME, OBJ_CODE, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, ... ASPTYPE, VISIBLE).
    /// </summary>
    public class BaseDocumentSchemaAdapter : DomainObjectAdapter
    {
        /// <summary>
        /// Свойства полей, запрашиваемые для схемы формы редактирования.
        /// </summary>
        protected const string EDIT_PROPERTIES = "CLASS_NAME, OBJ_CODE, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, FIELD_CALCULATION, " +
            "DICTIONARY, CONTROL_DICT_METHOD, CONTROL_LOST_FOCUS, ATTRIBUTES, ALLOWEMPTY, ORDERS, LEN_VALUE, EDITABLE, AUTO_FILL_CONTEXT, " +
            "TITLE, TOOLTIP, ASPTYPE, VISIBLE, COPY_METHOD, PARENT_OBJECT, NASTR_SHOW_DISABLE";

        /// <summary>
        /// Вид элемента по ASP-типу; колонки таблиц имеют тип "gc_*".
        /// </summary>
        public static ControlType GetControlType(string aspType)
        {
            // Null becomes empty, and the name is trimmed and lower-cased, so " GC_TextBox " maps
            // like "gc_textbox".
            string type = (aspType ?? string.Empty).Trim().ToLower();
            switch (type)
            {
                case "gc_textbox": return ControlType.TextBox;
                // Several names map to one kind; for example, gc_moneybox and gc_numeric both give
                // MoneyBox.
                case "gc_moneybox":
                case "gc_numeric": return ControlType.MoneyBox;
                case "gc_moneybox4": return ControlType.MoneyBox4;
                case "gc_moneybox6": return ControlType.MoneyBox6;
                case "gc_checkbox": return ControlType.CheckBox;
                case "gc_datetime": return ControlType.Date;
                // A gc_image column is shown with the same HyperKey control as gc_hyperkey.
                case "gc_hyperkey":
                case "gc_image": return ControlType.HyperKey;
                case "gc_combobox": return ControlType.GridComboBox;
                case "label": return ControlType.Label;
                case "groupbox":
                case "frame": return ControlType.Frame;
                case "panel":
                case "splitpanel1":
                case "splitpanel2": return ControlType.Panel;
                case "button": return ControlType.Button;
                case "menuitem": return ControlType.MenuItem;
                case "commandbutton": return ControlType.CommandButton;
                case "keybox": return ControlType.KeyBox;
                case "combobox":
                case "webcombo":
                case "dropdownlist": return ControlType.ComboBox;
                case "card": return ControlType.Card;
                case "tabcontrol": return ControlType.Tab;
                case "tabpage": return ControlType.TabPage;
                case "grid":
                case "tabgrid":
                case "ultrawebgrid": return ControlType.Grid;
            }
            // Unlisted names that start with gc_, such as "gc_memo", fall back to TextBox. Any
            // other unknown name, including an empty one, gives None.
            return type.StartsWith("gc_") ? ControlType.TextBox : ControlType.None;
        }

        /// <summary>
        /// Loads the field rows of objectCode with the requested property columns and an optional
        /// where filter; the class parameter is always empty.
        /// </summary>
        protected static DataTable LoadFields(CommandArguments arguments, string objectCode, string properties, string where)
        {
            DataSet ds = ExecuteProcedure(arguments, "WEB_GET_DOC_FIELD_COLUMNS",
                Parameter("@obj_code", objectCode),
                Parameter("@prop_list", properties),
                Parameter("@cClass", string.Empty),
                Parameter("@cWhere", where));
            // With no result set an empty table is returned, so callers can iterate its rows
            // without a null check.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
    }

    /// <summary>
    /// Схема формы редактирования документа.
    /// </summary>
    public class DocumentEditSchemaAdapter : BaseDocumentSchemaAdapter
    {
        /// <summary>
        /// Атрибуты из XML строки свойства ATTRIBUTES; для пустой строки - null.
        /// </summary>
        public static WebBudget.Attr ExtractAttributes(string xmlString)
        {
            return WebBudget.ControlAttributes.GetControlAttributes(xmlString);
        }

        /// <summary>
        /// Переносит свойства (тег &lt;prop&gt;) в словарь атрибутов: имя свойства - ключ.
        /// </summary>
        public static void ParseAttributes(IDictionary<string, string> attributes, WebBudget.AttrProperty[] props)
        {
            // A later prop with the same name overwrites an earlier one, and a null props array
            // throws in the loop.
            foreach (WebBudget.AttrProperty prop in props)
                attributes[prop.name] = prop.Value;
        }

        /// <summary>
        /// Аргументы: LoadCommandArguments с DocumentSchemaIdentifier.
        /// </summary>
        public DocumentEditSchemaOutcome LoadOutcome(CommandArguments arguments)
        {
            var identifier = (DocumentSchemaIdentifier)((LoadCommandArguments)arguments).Identifier;
            // A non-empty Link is appended after a space, so object "DOC" with link "15" loads the
            // fields of "DOC 15".
            string code = string.IsNullOrEmpty(identifier.Link) ? identifier.ObjectCode : identifier.ObjectCode + " " + identifier.Link;
            var outcome = new DocumentEditSchemaOutcome { ModificationTime = DateTime.Now };
            // No data schemas are passed here, so field lengths come only from LEN_VALUE.
            BuildEditSchema(null, outcome, LoadFields(arguments, code, EDIT_PROPERTIES, string.Empty));
            return outcome;
        }

        /// <summary>
        /// Заполняет схему элементами по строкам полей.
        /// </summary>
        /// <param name="dataSchema">Схемы таблиц данных (длина поля по колонке), может быть null</param>
        public static void BuildEditSchema(TableSchemaCollection dataSchema, DocumentEditSchemaOutcome outcome, DataTable fields)
        {
            // Rows are added in result order, and each row gets no fallback parent, so only
            // PARENT_OBJECT sets its parent code.
            foreach (DataRow row in fields.Rows)
                AddControlToDocumentSchema(outcome.ControlSchemas, row, BuildControlSchema(null, row, dataSchema));
        }

        /// <summary>
        /// Добавляет (заменяет) элемент по его коду; поле с VISIBLE = 0 не добавляется.
        /// </summary>
        public static void AddControlToDocumentSchema(OrderedDictionary controls, DataRow row, ControlSchema2 schema)
        {
            // A field whose VISIBLE is exactly "0" after trimming is skipped; an absent or empty
            // VISIBLE counts as visible.
            if (Text(row, "VISIBLE") == "0") return;
            // The OrderedDictionary indexer keeps insertion order. A later row with the same code
            // replaces the earlier control in its original position.
            controls[schema.ObjectCode] = schema;
        }

        /// <summary>
        /// Элемент по строке поля.
        /// </summary>
        /// <param name="parentCode">Родительский элемент, если в строке он не задан</param>
        public static ControlSchema2 BuildControlSchema(string parentCode, DataRow row, TableSchemaCollection dataSchema)
        {
            // Missing or null columns read as empty strings and unparsable numbers as 0, so a
            // sparse row still yields a schema. TableOrder and TableName both take FIELD_ALIAS,
            // and TableOrder is later parsed as a 1-based table index.
            var schema = new ControlSchema2
            {
                ObjectCode = Text(row, "OBJ_CODE"),
                Title = Text(row, "TITLE"),
                AspType = Text(row, "ASPTYPE").ToLower(),
                TableOrder = Text(row, "FIELD_ALIAS"),
                TableName = Text(row, "FIELD_ALIAS"),
                ColumnName = Text(row, "FIELD_DATA"),
                KeyColumnName = Text(row, "FIELD_KEY"),
                FieldCalculation = Text(row, "FIELD_CALCULATION"),
                DictionaryCode = Text(row, "DICTIONARY"),
                ParentCode = Text(row, "PARENT_OBJECT").Length > 0 ? Text(row, "PARENT_OBJECT") : parentCode,
                TabOrder = Number(row, "ORDERS"),
                MaxFieldLength = Number(row, "LEN_VALUE"),
                CopyFields = Text(row, "COPY_METHOD"),
                AutoFill = Text(row, "AUTO_FILL_CONTEXT") == "1",
                ControlDictionaryMethod = ParseFunctions(Text(row, "CONTROL_DICT_METHOD")),
                ControlLostFocusMethod = ParseFunctions(Text(row, "CONTROL_LOST_FOCUS"))
            };
            // An empty ASPTYPE falls back to CLASS_NAME: GRID_CLASS in any letter case gives Grid,
            // and anything else gives None.
            schema.Type = schema.AspType.Length > 0 ? GetControlType(schema.AspType)
                : (Text(row, "CLASS_NAME").Equals("GRID_CLASS", StringComparison.OrdinalIgnoreCase) ? ControlType.Grid : ControlType.None);
            // XML attributes are applied first, so the column values below only fill names the XML
            // left unset. For example, an XML editable of 0 wins over an EDITABLE column of 1.
            ParseAttributes(schema.Attributes, schema.LabelAttributes, Text(row, "ATTRIBUTES"));
            SetAttribute(schema.Attributes, "allowempty", Text(row, "ALLOWEMPTY"));
            SetAttribute(schema.Attributes, "editable", Text(row, "EDITABLE"));
            SetAttribute(schema.Attributes, "tooltip", Text(row, "TOOLTIP"));
            SetAttribute(schema.Attributes, "show_disable", Text(row, "NASTR_SHOW_DISABLE"));
            string mask;
            // No column feeds inputmask, so InputMask is set only when the XML attributes carry
            // it.
            if (schema.Attributes.TryGetValue("inputmask", out mask)) schema.InputMask = mask;
            int order;
            // If LEN_VALUE gave 0, the length comes from the data schema. FIELD_ALIAS "2" selects
            // dataSchema[1], and that column's ColumnSize is used when the table has the column.
            // Non-numeric or out-of-range aliases leave the length at 0.
            if (schema.MaxFieldLength == 0 && dataSchema != null && int.TryParse(schema.TableOrder, out order)
                && order > 0 && order <= dataSchema.Count && dataSchema[order - 1].Contains(schema.ColumnName))
                schema.MaxFieldLength = dataSchema[order - 1][schema.ColumnName].ColumnSize;
            return schema;
        }

        /// <summary>
        /// Атрибуты из XML вида &lt;Attr&gt;&lt;Ctrl&gt;&lt;prop name='..'&gt;значение&lt;/prop&gt;&lt;/Ctrl&gt;&lt;Lbl&gt;...&lt;/Lbl&gt;&lt;/Attr&gt;.
        /// </summary>
        private static void ParseAttributes(SerializableDictionary<string, string> control, SerializableDictionary<string, string> label, string xml)
        {
            // Empty XML leaves both dictionaries unchanged; malformed XML throws from Load.
            if (string.IsNullOrEmpty(xml)) return;
            // DTDs are prohibited and no resolver is set, so entity references to external
            // resources are not fetched while loading.
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(new System.IO.StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                document.Load(reader);
            // Only the root's Ctrl and Lbl children are read, matched case-insensitively. Other
            // groups and prop nodes without a name attribute are ignored, and a repeated name
            // keeps the last value.
            foreach (XmlNode group in document.DocumentElement.ChildNodes)
            {
                SerializableDictionary<string, string> target = group.Name.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) ? control
                    : group.Name.Equals("Lbl", StringComparison.OrdinalIgnoreCase) ? label : null;
                if (target == null) continue;
                foreach (XmlNode prop in group.ChildNodes)
                    if (prop.Attributes != null && prop.Attributes["name"] != null)
                        target[prop.Attributes["name"].Value] = prop.InnerText;
            }
        }

        private static void SetAttribute(SerializableDictionary<string, string> attributes, string name, string value)
        {
            // Empty values are not written, and neither are names the XML already set.
            if (value.Length > 0 && !attributes.ContainsKey(name)) attributes[name] = value;
        }

        private static Functions ParseFunctions(string xml)
        {
            // Text without a <Functions element gives null instead of reaching the serializer, so
            // an empty or unrelated value does not throw.
            if (string.IsNullOrEmpty(xml) || xml.IndexOf("<Functions", StringComparison.OrdinalIgnoreCase) < 0) return null;
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Functions));
            using (var reader = XmlReader.Create(new System.IO.StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                return (Functions)serializer.Deserialize(reader);
        }

        internal static string Text(DataRow row, string column)
        {
            // A missing column and DBNull both read as empty. Other values are converted to string
            // and trimmed.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]).Trim() : string.Empty;
        }

        private static int Number(DataRow row, string column)
        {
            int value;
            // Blank or non-integer text gives 0; " 12 " gives 12 after trimming.
            return int.TryParse(Text(row, column), out value) ? value : 0;
        }
    }

    /// <summary>
    /// Схема формы разноски документа: поля объекта для записи-варианта.
    /// </summary>
    public class DispenseEditSchemaAdapter : DocumentEditSchemaAdapter
    {
        /// <summary>
        /// This method hides the base LoadOutcome with new rather than overriding it. A call
        /// through a DocumentEditSchemaAdapter reference therefore runs the base version, which
        /// casts to a different identifier type.
        /// </summary>
        public new DocumentEditSchemaOutcome LoadOutcome(CommandArguments arguments)
        {
            var identifier = (DispenseEditSchemaIdentifier)((LoadCommandArguments)arguments).Identifier;
            var outcome = new DocumentEditSchemaOutcome { ModificationTime = DateTime.Now };
            // The code is always ObjectCode, a space and LinkVar, so an empty LinkVar still leaves
            // a trailing space, as in "DOC ".
            BuildEditSchema(null, outcome, LoadFields(arguments, identifier.ObjectCode + " " + identifier.LinkVar, EDIT_PROPERTIES, string.Empty));
            return outcome;
        }
    }

    /// <summary>
    /// Настройки объекта (процедура WEB_GET_DOC_SETTINGS): таблица свойств (prop_code, value),
    /// таблица псевдонимов таблиц данных и таблица подчинённых объектов (obj_code, doc_type).
    /// </summary>
    public class DocumentSettingsAdapter : DomainObjectAdapter
    {
        public DocumentSettingsOutcome LoadOutcome(CommandArguments arguments)
        {
            // The identifier must be a DocumentSchemaIdentifier; any other type throws on the
            // cast.
            var identifier = (DocumentSchemaIdentifier)((LoadCommandArguments)arguments).Identifier;
            DataSet ds = ExecuteProcedure(arguments, "WEB_GET_DOC_SETTINGS", Parameter("@cObjCode", identifier.ObjectCode));
            var outcome = new DocumentSettingsOutcome { Code = identifier.ObjectCode };
            // Each property row of table 0 is stored under its trimmed prop_code with its trimmed
            // value. A missing table leaves Properties unfilled.
            if (ds.Tables.Count > 0)
                foreach (DataRow row in ds.Tables[0].Rows)
                    outcome.Properties[DocumentEditSchemaAdapter.Text(row, "prop_code")] = DocumentEditSchemaAdapter.Text(row, "value");
            // A missing alias table is replaced by an empty one, so FromTable always receives a
            // table.
            outcome.ObjectAliases = ObjectAliases.FromTable(ds.Tables.Count > 1 ? ds.Tables[1] : new DataTable());
            var types = new System.Collections.Generic.List<string>();
            // Child object types are taken from doc_type in the row order of table 2; without that
            // table the array is empty.
            if (ds.Tables.Count > 2)
                foreach (DataRow row in ds.Tables[2].Rows)
                    types.Add(DocumentEditSchemaAdapter.Text(row, "doc_type"));
            outcome.ChildObjects = new ChildObjects(types.ToArray());
            return outcome;
        }
    }
}
