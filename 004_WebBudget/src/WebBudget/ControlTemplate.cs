/*
 * Builds a flat description of one form control from a ControlSchema2 and, optionally, the data
 * schema of the edited document. Most string fields are copies of schema values, lowercased, or
 * attribute lookups that fall back to "". The constructor also derives the client control ids
 * CtrlCodeFD and CtrlCodeFK. For text columns it can take the maximum length from the data schema
 * and add it to Attributes as "MaxLength", so it changes the dictionary it was given.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Core.Data;
using Allabex.Core.Collections;
using Allabex.Webservice.Lib;
using Allabex.Core.DomainObjects;

namespace WebBudget
{
    public partial class ControlTemplate
    {
        public SerializableDictionary<string, string> Attributes { get; set; }
        public SerializableDictionary<string, string> LabelAttributes { get; set; }
        public bool AllowEmpty { get; set; }
        public bool AutoFill { get; set; }
        public string FieldAlias { get; set; }
        public string FieldKey { get; set; }
        public string FieldData { get; set; }
        public string AspType { get; set; }
        public string ObjCode { get; set; }
        public string ParentCode { get; set; }
        public int Order { get; set; }
        public string ControlNameFieldKey { get; set; }
        public string ControlNameFieldData { get; set; }
        public string Title { get; set; }
        public string Tooltip { get; set; }// подсказка
        public string CalcTooltip { get; set; }// подсказка
        public string Editable { get; set; }
        public string NastrShowDisabled { get; set; }
        public string MultiLine { get; set; }
        public string CopyMethod { get; set; }
        public string CtrlCodeFD { get; set; }
        public string CtrlCodeFK { get; set; }
        public string Len { get; set; }
        public string CtrlDictMethod_JS { get; set; } // значение поля Контрол_Словарь_Метод
        public string CtrlLostFocus_JS { get; set; } // значение поля Контрол_Потеря_фокуса
        public string InputMask { get; set; }
        public ControlType Type { get; set; }
        public ControlSchema2 ControlSchema { get; set; }
        public ControlTemplate(DataRow row)
        {
            InitByRow(row);
        }
        /// <summary>
        /// A null formData passes a null data schema and a null parent code. A null
        /// DocEditIdentifier passes a null parent code only.
        /// </summary>
        public ControlTemplate(ControlSchema2 cSchema, FormData formData)
            : this(cSchema, formData == null ? null : formData.DocEditOutcome.DataSchema, formData == null || formData.DocEditIdentifier == null ? null : formData.DocEditIdentifier.ObjectCode)
        {
        }

        /// <summary>
        /// ObjectCode, ColumnName and KeyColumnName are lowercased directly and so must be
        /// non-null. AspType, ParentCode and InputMask may be null.
        /// </summary>
        public ControlTemplate(ControlSchema2 cSchema, TableSchemaCollection dSchema, string parentObjCode)
        {
            ControlSchema = cSchema;

            Attributes = cSchema.Attributes;
            LabelAttributes = cSchema.LabelAttributes;
            ObjCode = cSchema.ObjectCode.ToLower();
            FieldAlias = cSchema.TableOrder;
            FieldData = cSchema.ColumnName.ToLower();
            FieldKey = cSchema.KeyColumnName.ToLower();
            AspType = cSchema.AspType == null ? "" : cSchema.AspType.ToLower();
            Order = cSchema.TabOrder;
            Title = cSchema.Title;
            NastrShowDisabled = !Attributes.ContainsKey("show_disable") ? "" : Attributes["show_disable"];
            MultiLine = !Attributes.ContainsKey("multiline") ? "" : Attributes["multiline"];
            Tooltip = !Attributes.ContainsKey("tooltip") ? "" : Attributes["tooltip"];
            CalcTooltip = !Attributes.ContainsKey("calctooltip") ? "" : Attributes["calctooltip"];
            // string.Format with "{0}" turns a null CopyFields into "" before lowercasing.
            CopyMethod = string.Format("{0}", cSchema.CopyFields).ToLower();
            Editable = !Attributes.ContainsKey("editable") ? "" : Attributes["editable"];
            ParentCode = cSchema.ParentCode == null ? string.Empty : cSchema.ParentCode.ToLower();
            // Empty input is allowed unless the "allowempty" attribute is present and not equal to
            // "true".
            AllowEmpty = !Attributes.ContainsKey("allowempty") || Utils.IsStringsEqual(Attributes["allowempty"], "true");
            // Len is the schema's maximum field length as text. It can be replaced below by the
            // column size.
            Len = string.Format("{0}", cSchema.MaxFieldLength);
            CtrlDictMethod_JS = XMLParserUserFunction.FunctionsStringJS(cSchema.ControlDictionaryMethod, parentObjCode, ObjCode);
            CtrlLostFocus_JS = XMLParserUserFunction.FunctionsStringJS(cSchema.ControlLostFocusMethod, parentObjCode, ObjCode);
            Type = cSchema.Type;
            AutoFill = cSchema.AutoFill;
            // Both "x" and "X" in the mask become "A", so "xx-X9" turns into "AA-A9". A null mask
            // stays null.
            InputMask = cSchema.InputMask != null ?
                        cSchema.InputMask.Replace("x", "A").
                                          Replace("X", "A") : cSchema.InputMask;

            // The default id is "c", the alias, "_" and the data column, so alias "2" and column
            // "summa" give "c2_summa". With no data column the object code is used, as in
            // "c2_objcode". Each following line can only replace the value with ObjCode, for cards
            // and for container or button types, so their order does not matter.
            CtrlCodeFD = string.Format("c{0}_{1}", FieldAlias, !Utils.IsStringEmpty(FieldData) ? FieldData : ObjCode);
            CtrlCodeFD = Type == ControlType.Card ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "tabcontrol") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "tabgrid") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "button") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "GroupBox") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "panel") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "splitpanel1") ? ObjCode : CtrlCodeFD;
            CtrlCodeFD = Utils.IsStringsEqual(AspType, "splitpanel2") ? ObjCode : CtrlCodeFD;
            // With no key column, CtrlCodeFK is "". Otherwise it uses the same "c{alias}_{column}"
            // pattern.
            CtrlCodeFK = !Utils.IsStringEmpty(FieldKey) ? string.Format("c{0}_{1}", FieldAlias, FieldKey) : "";
            // A "parentcontrol" attribute, lowercased, overrides the parent code taken from the
            // schema.
            ParentCode = Attributes.ContainsKey("parentcontrol") ? Attributes["parentcontrol"].ToLower() : ParentCode;
            // FieldAlias is parsed as a 1-based table index, so alias "1" reads dSchema[0], and
            // non-numeric text throws FormatException. The override applies only when Len compares
            // equal to 0 and the column exists with type name "varchar". For a varchar(50) column,
            // Len becomes "50".
            if (dSchema != null &&
                !Utils.IsStringEmpty(FieldData) &&
                !Utils.IsStringEmpty(Len) &&
                Utils.IsStringsEqual(Len, 0) &&
                dSchema[int.Parse(FieldAlias) - 1].Contains(FieldData) &&
                Utils.IsStringsEqual(dSchema[int.Parse(FieldAlias) - 1][FieldData].DataTypeName, "varchar"))
            {
                Len = dSchema[int.Parse(FieldAlias) - 1][FieldData].ColumnSize.ToString();
            }
            // An existing "MaxLength" attribute is kept. It is added only when Len is numeric
            // text.
            if (!Utils.IsStringEmpty(Len) &&
                Utils.IsNumber(Len) &&
                !Attributes.ContainsKey("MaxLength"))
            {
                // The attribute gets the Len value, possibly taken from the data schema above.
                Attributes.Add("MaxLength", Len);
            }
        }
    }
}
