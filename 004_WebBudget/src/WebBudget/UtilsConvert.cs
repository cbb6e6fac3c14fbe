/*
 * Turns what the client posts back into DataTable, DataSet and schema objects: row data arrives as
 * separator-delimited strings, and column schemas and aliases arrive as JSON. From these it
 * assembles a Document, and ConvertJsonNS serializes objects back to JSON. Document is the main
 * path. It builds the edit identifier, data, schema and aliases, then corrects key fields, copies
 * Link and Code, and adjusts budget classification. The save identifier is derived last, from the
 * finished document. Column schemas are always deserialized with ColumnSchemaConverter. The
 * default separators are "#sep#" for keys and rows and "|" for cells.
 */
namespace WebBudget
{
    using Allabex.Core.DomainObjects;
    using Allabex.Meta.DomainObjects;
    using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
    using Allabex.Meta.DomainObjects.OutcomeFilters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Represents a client side data type convertion
    /// </summary>
    public class UtilsConvert
    {
        /// <summary>
        /// The indexed overloads pick one table's columns from the per-table schema list. The
        /// overloads without separators use the defaults.
        /// </summary>
        public static DataTable DataTable(string strData, List<List<ColumnSchema>> DsColumnsSchema, int indexColumnSchema)
        {
            return DataTable(strData, DsColumnsSchema[indexColumnSchema]);
        }

        public static DataTable DataTable(string strData, List<ColumnSchema> TableColumnsSchema)
        {
            return DataTable(strData, TableColumnsSchema, "#sep#", "#sep#", "|");
        }

        /// <summary>
        /// Creates a <see cref="DataTable"/> from client data and client columns
        /// </summary>
        public static DataTable DataTable(string jsonData, string jsonColumnsInfo)
        {
            return DataTable(jsonData, JsonConvert.DeserializeObject(jsonColumnsInfo, typeof(List<ColumnSchema>), new ColumnSchemaConverter()) as List<ColumnSchema>, "#sep#", "#sep#", "|");
        }

        public static DataTable DataTable(string strData, List<List<ColumnSchema>> DsColumnsSchema, int indexColumnSchema, string sepKeys, string sepRows, string sepCells)
        {
            return DataTable(strData, DsColumnsSchema[indexColumnSchema], sepKeys, sepRows, sepCells);
        }

        public static DataTable DataTable(string strData, List<ColumnSchema> TableColumnsSchema, string sepKeys, string sepRows, string sepCells)
        {
            // Builds an empty table whose columns follow the schema's order, names and data types,
            // then fills it from the string data.
            DataTable table = new DataTable();
            for (int i = 0; i < TableColumnsSchema.Count; i++)
            {
                table.Columns.Add(TableColumnsSchema[i].ColumnName, TableColumnsSchema[i].DataType);
            }

            return Utils.DataTableByStringValues(table, strData, sepKeys, sepRows, sepCells);
        }
        
        /// <summary>
        /// Creates a <see cref="DataSet"/> from client data and client columns
        /// </summary>
        public static DataSet DataSet(string jsonColumnInfo)
        {
            return DataSet(null, ClientDataSchema(jsonColumnInfo));
        }

        /// <summary>
        /// Creates a <see cref="DataSet"/> from string data values and client columns
        /// </summary>
        public static DataSet DataSet(string[] strData, string jsonColumnInfo)
        {
            return DataSet(strData, ClientDataSchema(jsonColumnInfo));
        }

        public static DataSet DataSet(string[] strData, List<List<ColumnSchema>> ColumnsSchema)
        {
            // Table i reads strData[i + 1], so the first element of strData is not used here. When
            // strData is null, an array of nulls one longer than the schema list is used instead,
            // so every table gets its columns with a null data string.
            strData = strData ?? new string[ColumnsSchema.Count + 1];

            var dataSet = new DataSet();

            for (int i = 0; i < ColumnsSchema.Count; i++)
            {
                DataTable dataTable = new DataTable();
            
                for (int j = 0; j < ColumnsSchema[i].Count; j++) {
                    dataTable.Columns.Add(ColumnsSchema[i][j].ColumnName, ColumnsSchema[i][j].DataType);
                }

                Utils.DataTableByStringValues(dataTable, strData[i + 1], "#sep#", "#sep#", "|");
                dataSet.Tables.Add(dataTable);
            }

            return dataSet;
        }

        public static List<List<ColumnSchema>> ClientDataSchema(string jsonColumnInfo)
        {
            // Expects a JSON array of arrays, with one inner array of column schemas per table.
            return JsonConvert.DeserializeObject(jsonColumnInfo, typeof(List<List<ColumnSchema>>), new ColumnSchemaConverter()) as List<List<ColumnSchema>>;
        }

        public static List<List<ColumnSchema>> ClientDataSchema(TableSchemaCollection tsc)
        {
            // Goes the other way: each table schema becomes a column list, in collection order.
            List<List<ColumnSchema>> ClientDataSchema = new List<List<ColumnSchema>>();
            for (int i = 0; i < tsc.Count; i++)
            {
                ClientDataSchema.Add(tsc[i].ToList());
            }

            return ClientDataSchema;
        }

        public static TableSchemaCollection DataSchema(string jsonColumnInfo)
        {
            return DataSchema(ClientDataSchema(jsonColumnInfo));
        }

        public static TableSchemaCollection DataSchema(List<List<ColumnSchema>> ColumnsSchema)
        {
            // For each client table, builds a schema table with the columns ADO.NET schema tables
            // use (ColumnName, ColumnOrdinal, DataType and so on). Each client column becomes one
            // row, and the set is wrapped in a TableSchemaCollection.
            var _DataSet = new DataSet();
            var _SchemaTable = new DataTable();
            _SchemaTable.Columns.Add("ColumnName");
            _SchemaTable.Columns.Add("ColumnOrdinal", typeof(int));
            _SchemaTable.Columns.Add("ColumnSize", typeof(int));
            _SchemaTable.Columns.Add("NumericPrecision", typeof(short));
            _SchemaTable.Columns.Add("NumericScale", typeof(short));
            _SchemaTable.Columns.Add("DataType", typeof(Type));
            _SchemaTable.Columns.Add("DataTypeName");
            _SchemaTable.Columns.Add("ProviderType", typeof(int));

            for (int i = 0; i < ColumnsSchema.Count; i++)
            {
                // Clone copies the column layout without rows, so each table starts empty.
                DataTable _DataTable = _SchemaTable.Clone();
                for (int j = 0; j < ColumnsSchema[i].Count; j++)
                {
                    _DataTable.Rows.Add(  ColumnsSchema[i][j].ColumnName,
                                          ColumnsSchema[i][j].ColumnOrdinal,
                                          ColumnsSchema[i][j].ColumnSize,
                                          ColumnsSchema[i][j].NumericPrecision,
                                          ColumnsSchema[i][j].NumericScale,
                                          ColumnsSchema[i][j].DataType,
                                          ColumnsSchema[i][j].DataTypeName,
                                          ColumnsSchema[i][j].ProviderType);
                }

                _DataSet.Tables.Add(_DataTable);
            }

            return new TableSchemaCollection(_DataSet);
        }

        public static DocumentEditOutcome DocumentEditOutcome(string[] strData, string jsonColumnsInfo)
        {
            var Result = new DocumentEditOutcome();

            // Data and schema are built from the same JSON, so their table positions agree. The
            // JSON is parsed once for each.
            Result.Data = DataSet(strData, jsonColumnsInfo);
            Result.DataSchema = DataSchema(jsonColumnsInfo);

            return Result;
        }

        /// <summary>
        /// Creates a <see cref="DocumentEditIdentifier"/> typed <see cref="IOutcomeIdentifier"/> from a JSON client document edit identifier
        /// </summary>
        /// <param name="jsonDei">JSON client document edit identifier</param>
        /// <returns><see cref="IOutcomeIdentifier"/> instance</returns>
        public static DocumentEditIdentifier DocumentEditIdentifier(string jsonDei)
        {
            // The nested FilterData initializer sets members on the identifier's existing
            // FilterData object instead of assigning a new one. Rid is a fresh GUID on every call.
            var cdei = JsonConvert.DeserializeObject(jsonDei, typeof(ClientDocumentEditIdentifier)) as ClientDocumentEditIdentifier;

            var documentEditIdentifier = new DocumentEditIdentifier
                                        {
                                            ObjectCode = cdei.ObjectCode,
                                            Link = cdei.Link,
                                            FilterData =  {
                                                               DocCode = cdei.FilterDataDocCode,
                                                               CMode = cdei.FilterDataCMode,
                                                               Rid = Guid.NewGuid()
                                                          }
                                        };

            return documentEditIdentifier;
        }

        /// <summary>
        /// Creates a <see cref="DocumentSaveIdentifier"/> typed <see cref="IOutcomeIdentifier"/> from <see cref="Document"/> instance
        /// </summary>
        /// <param name="document"><see cref="Document"/> instance</param>
        /// <returns><see cref="IOutcomeIdentifier"/> instance</returns>
        public static DocumentSaveIdentifier DocumentSaveIdentifier(Document document)
        {
            string templateName = "";
            string sFmode = document.Data.DocEditIdentifier.FilterData.CMode;

            // A CMode containing "template#sep#" carries a template name. For example,
            // "template#sep#T1" splits into "template" and "T1", giving CMode "template" and
            // TemplateName "T1".
            if (document.Data.DocEditIdentifier.FilterData.CMode.IndexOf("template#sep#") >= 0)
            {
                templateName = sFmode.Split(new[] { "#sep#" }, StringSplitOptions.RemoveEmptyEntries)[1];
                sFmode = sFmode.Split(new[] { "#sep#" }, StringSplitOptions.RemoveEmptyEntries)[0];
            }

            // Reuses the edit identifier's DocCode and Rid and takes the data, aliases and stamp
            // from the document. The document's Data, Code and Link must therefore be set before
            // this is called.
            var documentSaveIdentifier = new DocumentSaveIdentifier(document.Code, document.Link)
                                         {
                                             DocumentEditOutcome = document.Data.DocEditOutcome,
                                             Aliases = document.Data.ObjectAliases,
                                             ObjectCode = document.Code,
                                             Link = document.Link,
                                             Stamp = document.Data.DocEditOutcome.Stamp,
                                             TemplateName = templateName,
                                             FilterData = 
                                                        {
                                                            DocCode = document.Data.DocEditIdentifier.FilterData.DocCode,
                                                            CMode = sFmode,
                                                            Rid = document.Data.DocEditIdentifier.FilterData.Rid
                                                        }
                                         };

            return documentSaveIdentifier;
        }

        /// <summary>
        /// Creates a <see cref="Document"/> instance from client data
        /// </summary>
        /// <param name="jsonDei">JSON client document edit identifier</param>
        /// <param name="strData">String document data rows values</param>
        /// <param name="jsonColumnsInfo">Client columns information</param>
        /// <param name="jsonObjAliases">Client table aliases object</param>
        /// <returns><see cref="Document"/> instance</returns>
        public static Document Document(string jsonDei, string[] strData, string jsonColumnsInfo, string jsonObjAliases)
        {
            var dei = DocumentEditIdentifier(jsonDei);
            var den = DocumentEditOutcome(strData, jsonColumnsInfo);

            Document document = new Document();

            document.Data = new FormData()
                            {
                                DocEditIdentifier = dei,
                                DocEditOutcome = den,
                                ObjectAliases = JsonConvert.DeserializeObject(jsonObjAliases, typeof(ObjectAliases)) as ObjectAliases,
                            };

            // Order matters here. Key fields are corrected on the newly built data, and Link and
            // Code are copied before AdjustBK runs. The save identifier comes last because it
            // reads the finished Data, Code and Link.
            FormData.CorrectKeyFieldsValues(document.Data);

            document.Link = document.Data.DocEditIdentifier.Link;
            document.Code = document.Data.DocEditIdentifier.ObjectCode;

            BudgetClassification.AdjustBK(document);

            document.DocSaveIdentifier = DocumentSaveIdentifier(document);

            return document;
        }

        /// <summary>
        /// Creates an <see cref="ObjectAliases"/> instance from client data
        /// </summary>
        /// <param name="jsonObjAliases">Client table aliases object</param>
        /// <returns><see cref="ObjectAliases"/> instance</returns>
        public static ObjectAliases ObjectAliases(string jsonObjAliases)
        {
            return JsonConvert.DeserializeObject(jsonObjAliases, typeof(ObjectAliases)) as ObjectAliases;
        }


        public static DataTable AliasTableByObjectAliases(ObjectAliases objectAliases)
        {
            // Returns null when there are no aliases. Otherwise each alias becomes one row of a
            // text-only table, since columns added by name alone are string-typed. The relation
            // column is always empty. key_up, rel_alias and rel_key_field come from the relation's
            // child column, parent table and parent column, and are empty when the alias has no
            // relation.
            if (objectAliases.Aliases == null) return null;

            var dt = new DataTable("alias");
            dt.Columns.Add("calias"); //alias
            dt.Columns.Add("orders"); //order
            dt.Columns.Add("nosynk"); //NoSync
            dt.Columns.Add("key_field");
            dt.Columns.Add("relation");
            dt.Columns.Add("tab_name");
            dt.Columns.Add("link_table");
            dt.Columns.Add("key_up");
            dt.Columns.Add("rel_alias");
            dt.Columns.Add("rel_key_field");
            dt.Columns.Add("rownumber");
            dt.Columns.Add("type"); 

            List<ObjectAliases.Alias> aliases = objectAliases.Aliases;
            for (int i = 0; i < aliases.Count; i++)
            {
                dt.Rows.Add(   aliases[i].Name,
                               aliases[i].Order,
                               aliases[i].NoSync,
                               aliases[i].KeyField,
                               string.Empty,
                               aliases[i].TableName,
                               aliases[i].TableLink,
                               (aliases[i].Relation == null ? string.Empty : aliases[i].Relation.ChildColumnName),
                               (aliases[i].Relation == null ? string.Empty : aliases[i].Relation.ParentTableName),
                               (aliases[i].Relation == null ? string.Empty : aliases[i].Relation.ParentColumnName),
                               aliases[i].RowNumber,
                               aliases[i].TableType);
            }

            return dt;
        }

        /// <summary>
        /// Converts a <see cref="Object"/> instance to JSON string representation using Null Safe converters
        /// </summary>
        /// <param name="obj"><see cref="Object"/> instance</param>
        /// <returns>String representation</returns>
        public static string ConvertJsonNS(object obj)
        {
            // Custom converters handle column schemas, data sets, tables, rows and string
            // dictionaries in place of Json.NET's default handling of those types.
            return JsonConvert.SerializeObject(obj, new ColumnSchemaConverter(), new DataSetXConverter(), new DataTableXConverter(), new DataRowXConverter(), new SerializableDictionaryStringStringSConverter());
        }
    }
}
