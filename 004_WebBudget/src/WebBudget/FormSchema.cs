/*
 * Holds a document's form schema, meaning its ordered control schemas and its settings, and
 * assembles it from domain commands. Edit schemas are cached in process per object code, link and
 * user name. Each request sends the cached modification time, so a not-modified answer reuses the
 * cached copy. A loaded schema can then be extended in place. Controls of other objects are
 * appended by key without replacing existing ones. The other objects come from a comma list, from
 * a coded mode string, or from SCHEMA_MERGE macros named in the OBJECT_LOAD_BEFORE_EVENT property.
 */
namespace WebBudget
{
    using Allabex.Budget.DomainObjects.Adapters;
    using Allabex.Budget.DomainObjects.OutcomeIdentifiers;
    using Allabex.Core.Data;
    using Allabex.Core.DomainObjects;
    using Allabex.Meta.DomainObjects;
    using Allabex.Meta.DomainObjects.Adapters;
    using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
    using Allabex.Webservice.Lib;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;

    [Serializable]
    public partial class FormSchema
    {
        public string Code { get; set; }

        /// <summary>
        /// Set directly by the loaders, or built lazily from EditFields by the Controls getter.
        /// </summary>
        private OrderedDictionary controls;

        /// <summary>
        /// Элементы схемы; у схемы из строк полей (GetSchema) строятся по EditFields при первом обращении.
        /// </summary>
        public OrderedDictionary Controls
        {
            get
            {
                // The dictionary is built on the first read when none was assigned and EditFields
                // is present; later reads return the same dictionary.
                if (controls == null && EditFields != null)
                {
                    controls = new OrderedDictionary();
                    AddControls(controls, EditFields);
                }
                return controls;
            }
            set { controls = value; }
        }

        public DocumentSettingsOutcome Settings { get; set; }
               
        public DateTime ModificationTime { get; set; }
        
        public static FormSchema GetDocumentListSchema(string objectCode)
        {
            return GetDocumentListSchema(objectCode, string.Empty);
        }               

        public static FormSchema GetDocumentEditSchema(string objectCode)
        {
            return GetDocumentEditSchema(objectCode, string.Empty);
        }

        public static FormSchema GetDocumentEditSchema(string objectCode, string link, string mode)
        {
            // Only the part before the first underscore picks the path, e.g. "dispense_10_20_1"
            // goes to GetDispenseEditSchema with the whole mode, and any other mode goes to the
            // ordinary edit schema.
            string[] strArray = mode.Split(new char[] { '_' });
            string str = strArray[0];
            string str2 = str;
            if ((str != null) && (str2 == "dispense"))
            {
                return GetDispenseEditSchema(objectCode, mode);
            }
            return GetDocumentEditSchema(objectCode, link);
        }

        public static FormSchema GetDocumentEditSchema(string objectCode, string link)
        {
            // The user name is part of the key, so each user has a separate cached copy of the
            // same form.
            string key = $"schema_edit_{objectCode}_{link}_{UserID.Current.Name}";
            FormSchema cache = WBCache.Get(key, WBCache.MODE.INPROC) as FormSchema;
            DocumentSchemaIdentifier documentIdentifier = new DocumentSchemaIdentifier(objectCode);
            documentIdentifier.Link = link;
            DocumentSchemaIdentifier outcomeIdentifier = documentIdentifier;
            // The cached copy's time is sent with NeedVerification, and MinValue is sent when
            // nothing is cached.
            LoadCommandArguments commandArguments = new LoadCommandArguments(null, null, outcomeIdentifier)
            {
                CacheID = key,
                NeedVerification = true,
                ModificationTime = (cache == null) ? DateTime.MinValue : cache.ModificationTime
            };

            DocumentEditSchemaOutcome outcome = DomainProxy<DocumentEditSchemaOutcome>.ExecuteCommand(new DomainCommand<DocumentEditSchemaOutcome>(new DocumentEditSchemaAdapter().LoadOutcome), commandArguments);
            // A null or not-modified outcome falls back to the cached schema, which is null if
            // nothing was cached.
            if (outcome == null)
            {
                return cache;
            }
            if (outcome.IsNotModified)
            {
                return cache;
            }
            FormSchema obj2 = new FormSchema
            {
                Controls = outcome.ControlSchemas,
                Settings = GetDocumentSettings(objectCode),
                Code = objectCode,
                ModificationTime = outcome.ModificationTime
            };
            // The fresh schema replaces the cache entry under the same key, along with its new
            // modification time.
            WBCache.Set(obj2, key, WBCache.MODE.INPROC);
            return obj2;
        }

        public static DocumentSettingsOutcome GetDocumentSettings(string objectCode)
        {
            DocumentSchemaIdentifier documentIdentifier = new DocumentSchemaIdentifier(objectCode);
            // Settings are cached under the object code plus "settings", apart from the per-user
            // edit schema.
            LoadCommandArguments commandArguments = new LoadCommandArguments(null, null, documentIdentifier)
            {
                CacheID = objectCode + "settings"
            };

            return DomainProxy<DocumentSettingsOutcome>.ExecuteCommand(new DomainCommand<DocumentSettingsOutcome>(new DocumentSettingsAdapter().LoadOutcome), commandArguments);
        }

        /// <summary>
        /// Значение свойства схемы (см. Property)
        /// </summary>
        public string ValueInSchemaProperties(string propertyName)
        {
            return Property(propertyName);
        }

        public string Property(string propertyName)
        {
            // Settings must be set; a missing property gives an empty string instead of null.
            if (Settings.Properties[propertyName] != null)
            {
                return Settings.Properties[propertyName].ToString();
            }
            return string.Empty;
        }

        public static FormSchema AddSchemasBySchemaMergeMacros(FormSchema baseSchema, Document document)
        {

            if (document == null)
            {
                return baseSchema;
            }
            // The macros are XML text in this property. A document, non-empty text and at least
            // one parsed function are all needed; otherwise the schema comes back unchanged.
            string functionsText = baseSchema.Property("OBJECT_LOAD_BEFORE_EVENT");
            if (Utils.IsStringEmpty(functionsText))
            {
                return baseSchema;
            }
            Functions functions = XMLParserUserFunction.FunctionsByXMLstring(functionsText);
            if (functions == null)
            {
                return baseSchema;
            }
            if (functions.Items.Length == 0)
            {
                return baseSchema;
            }
            // All SCHEMA_MERGE functions run first in their listed order, and each one takes the
            // schema the previous one returned.
            List<FunctionsFunction> list = functions.Items.ToList<FunctionsFunction>().FindAll(p => Utils.IsStringsEqual(p.Name, "SCHEMA_MERGE"));
            foreach (FunctionsFunction function2 in list)
            {
                baseSchema = MacrosManager.SchemaMerge(document, function2, baseSchema);
            }
            // SCHEMA_MERGE_EDIT_ADD functions run only after every SCHEMA_MERGE has run.
            list = functions.Items.ToList<FunctionsFunction>().FindAll(p => Utils.IsStringsEqual(p.Name, "SCHEMA_MERGE_EDIT_ADD"));
            foreach (FunctionsFunction function in list)
            {
                baseSchema = MacrosManager.SchemaMergeEditAdd(document, function, baseSchema);
            }
            return baseSchema;
        }

        public static FormSchema AddSchemas(FormSchema baseSchema, string addObjCodes)
        {
            // Spaces are removed before splitting, so "A, B" gives "A" and "B"; AddSchema skips
            // empty entries such as the middle one in "A,,B".
            addObjCodes = addObjCodes.Replace(" ", "");
            string[] strArray = addObjCodes.Split(new char[] { ',' });
            for (int i = 0; i < strArray.Length; i++)
            {
                // AddSchema changes baseSchema's Controls in place, so its return value is not
                // needed here.
                AddSchema(baseSchema, strArray[i], string.Empty);
            }
            return baseSchema;
        }

        public static FormSchema AddSchema(FormSchema baseSchema, string addObjCode, string link)
        {
            if (Utils.IsStringEmpty(addObjCode))
            {
                return baseSchema;
            }
            addObjCode = addObjCode.Replace(" ", "");
            FormSchema schema = GetDocumentEditSchema(addObjCode, link);
            foreach (object obj2 in schema.Controls.Keys)
            {
                // Keys already in the base win, so a control with the same key from the added
                // schema is dropped, and new keys go after the existing ones.
                if (!baseSchema.Controls.Contains(obj2))
                {
                    baseSchema.Controls.Add(obj2, schema.Controls[obj2]);
                }
            }
            return baseSchema;
        }

        public static FormSchema AddSchemasByMode(FormSchema baseSchema, string mode)
        {
            if (Utils.IsStringEmpty(mode))
            {
                return baseSchema;
            }
            // Only modes that begin with "editdocsv_sepm_" carry extra schemas.
            if (mode.IndexOf("editdocsv_sepm_") != 0)
            {
                return baseSchema;
            }
            // Punctuation is encoded as tokens: _ofs_ and _zfs_ become braces, _sept_ a dot and
            // _sepz_ a comma, while _sepm_ separates fields. For example,
            // "editdocsv_sepm_a_sepm_b_sepm_c_sepm_d_sepm_e_sepm_X_sepm_Y_sepz_Z" gives eight
            // fields, with X at index 6 and "Y,Z" at index 7; fewer than eight fields throws.
            string str = mode.Replace("_ofs_", "{").Replace("_zfs_", "}").Replace("_sept_", ".").Replace("_sepz_", ",");
            string[] strArray = str.Split(new string[] { "_sepm_" }, StringSplitOptions.None);
            string str2 = strArray[6];
            string str3 = strArray[7];
            // OBJ_ACCESS comes from field 6's edit schema when that field names an object;
            // otherwise it is rewritten from the base schema's own value, which is empty when
            // absent.
            baseSchema.Settings.Properties["OBJ_ACCESS"] = (!Utils.IsStringEmpty(str2)) ? GetDocumentEditSchema(str2).Property("OBJ_ACCESS") : baseSchema.Property("OBJ_ACCESS");
            if (Utils.IsStringEmpty(str3))
            {
                return baseSchema;
            }
            // Field 7 is a comma list of object codes whose controls are appended.
            return AddSchemas(baseSchema, str3);
        }

        /// <summary>
        /// Turns each field row into a ControlSchema2 and adds it to the outcome under its
        /// ObjectCode. Columns other than TITLE, FIELD_DATA and ASPTYPE are optional and are read
        /// only when the table has them.
        /// </summary>
        private static void BuildListSchema(DocumentListSchemaOutcome documentSchema, DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                ControlSchema2 schema = new ControlSchema2
                {
                    Title = row["TITLE"].ToString().Trim(),
                    ColumnName = row["FIELD_DATA"].ToString().Trim(),
                    FieldCalculation = row.Table.Columns.Contains("FIELD_CALCULATION") ? row["FIELD_CALCULATION"].ToString().Trim() : string.Empty
                };
                int num2;
                if (row.Table.Columns.Contains("ORDERS"))
                {
                    // A non-numeric ORDERS value leaves TabOrder at 0.
                    int.TryParse(row["ORDERS"].ToString().Trim(), out num2);
                    schema.TabOrder = num2;
                }
                if (row.Table.Columns.Contains("FIELD_ALIAS"))
                {
                    schema.TableName = row["FIELD_ALIAS"].ToString().Trim();
                }
                string className = null;
                if (row.Table.Columns.Contains("class_name"))
                {
                    className = row["class_name"].ToString().Trim();
                }
                string input = row["ASPTYPE"].ToString().Trim().ToLower();
                schema.AspType = input;
                if (row.Table.Columns.Contains("OBJ_CODE"))
                {
                    schema.ObjectCode = row["OBJ_CODE"].ToString().Trim();
                }
                else
                {
                    // Without OBJ_CODE the key is built from type, alias and field, e.g.
                    // "edit/T/NAME".
                    schema.ObjectCode = $"{input}/{schema.TableName}/{schema.ColumnName}";
                }
                // ASPTYPE decides the control type when present. Otherwise a class name of
                // GRID_CLASS, in any letter case, makes the control a grid. Failing both, Type
                // keeps its default.
                if (!string.IsNullOrEmpty(input))
                {
                    schema.Type = BaseDocumentSchemaAdapter.GetControlType(input);
                }
                else if (!string.IsNullOrEmpty(className) && className.Equals("GRID_CLASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    schema.Type = ControlType.GRID_CONTROL;
                }
                documentSchema.ControlSchemas.Add(schema.ObjectCode, schema);
            }
        }

        public static FormSchema GetDispenseEditSchema(string objectCode, string mode)
        {
            // The underscore fields at index 1 and 2 are required link values, and index 3 is
            // optional, with "1" turning on split mode; e.g. "dispense_10_20_1" gives 10 and 20
            // with split mode on.
            string[] strArray = mode.Split(new char[] { '_' });
            string link = strArray[1];
            string linkVar = strArray[2];
            string str3 = (strArray.Length > 3) ? strArray[3] : string.Empty;
            DispenseEditSchemaIdentifier documentIdentifier = new DispenseEditSchemaIdentifier(objectCode, linkVar)
            {
                LinkVar = link
            };
            documentIdentifier.DispenseSplitMode = str3 == "1";
            DispenseEditSchemaIdentifier outcomeIdentifier = documentIdentifier;
            // Dispense schemas are loaded without caching and without a modification time, unlike
            // ordinary edit schemas.
            LoadCommandArguments commandArguments = new LoadCommandArguments(null, null, outcomeIdentifier)
            {
                CacheMode = CACHE_MODE.NO_CACHE
            };

            return new FormSchema
            {
                Controls = DomainProxy<DocumentEditSchemaOutcome>.ExecuteCommand(new DomainCommand<DocumentEditSchemaOutcome>(new DispenseEditSchemaAdapter().LoadOutcome), commandArguments).ControlSchemas,
                Settings = GetDocumentSettings(objectCode),
                Code = objectCode
            };
        }

        public static DataTable SchemaDataTableShablon
        {
            get
            {
                // Returns an empty table with the schema field columns, built once and afterwards
                // served from the in-process cache. Each column is string-typed, since none is
                // given a type.
                DataTable cache = WBCache.Get("SchemaDataTableShablon", WBCache.MODE.INPROC) as DataTable;
                if (cache != null)
                {
                    return cache;
                }
                cache = new DataTable();
                cache.Columns.Add("CLASS_NAME");
                cache.Columns.Add("OBJ_CODE");
                cache.Columns.Add("FIELD_ALIAS");
                cache.Columns.Add("FIELD_KEY");
                cache.Columns.Add("FIELD_DATA");
                cache.Columns.Add("FIELD_CALCULATION");
                cache.Columns.Add("DICTIONARY");
                cache.Columns.Add("DICTIONARY_FIELDS_LIST");
                cache.Columns.Add("DICTIONARY_COLUMNS_LIST");
                cache.Columns.Add("DICTIONARY_ADD_PARAMETERS");
                cache.Columns.Add("CONTROL_DICT_METHOD");
                cache.Columns.Add("CONTROL_LABEL_DICT_METHOD");
                cache.Columns.Add("CONTROL_LOST_FOCUS");
                cache.Columns.Add("OBJECT_LOAD_COMPLETE_EVENT");
                cache.Columns.Add("OBJECT_LOAD_BEFORE_EVENT");
                cache.Columns.Add("OBJECT_SAVE_COMPLETE_EVENT");
                cache.Columns.Add("ATTRIBUTES");
                cache.Columns.Add("ALLOWEMPTY");
                cache.Columns.Add("ORDERS");
                cache.Columns.Add("LEN_VALUE");
                cache.Columns.Add("NASTR_AUTO_NUMBER");
                cache.Columns.Add("EDITABLE");
                cache.Columns.Add("AUTO_FILL_CONTEXT");
                cache.Columns.Add("TITLE");
                cache.Columns.Add("TOOLTIP");
                cache.Columns.Add("ORDER_NUMBER");
                cache.Columns.Add("ASPTYPE");
                cache.Columns.Add("VISIBLE");
                cache.Columns.Add("PROP_CODE");
                cache.Columns.Add("VALUE");
                cache.Columns.Add("CONTROLSOURCE_EDIT");
                cache.Columns.Add("COPY_METHOD");
                cache.Columns.Add("PARENT_OBJECT");
                cache.Columns.Add("NASTR_SHOW_DISABLE");
                cache.Columns.Add("HELP_TOPIC");
                cache.Columns.Add("OBJ_ACCESS");
                WBCache.Set(cache, "SchemaDataTableShablon", WBCache.MODE.INPROC);
                return cache;
            }

        }

        public static void AddControls(OrderedDictionary controls, DataTable addDT)
        {
            foreach (DataRow row in addDT.Rows)
            {
                // Each row is built into a control schema, and the adapter then adds it to the
                // dictionary by its own rules.
                DocumentEditSchemaAdapter.AddControlToDocumentSchema(controls, row, DocumentEditSchemaAdapter.BuildControlSchema(null, row, null));
            }
        }
    }
}
