/*
 * Builds the model of an editable dispense split form from client parameters. The constructor
 * reads the raw strings first, then resolves the form schema from the variant and document link,
 * then builds the data. Building the data creates a DataSet from the serialized column
 * description, fills the source and receiver tables, and creates a source row when the source is
 * empty. GetModel wraps the result in a Document and then a DocumentModel for the client, and
 * removes the toolbar items of one detail grid.
 */
using Allabex.Meta.DomainObjects;
using System;
using System.Web;
using System.Xml.Serialization;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Linq;
using Allabex.Core.Data;
using Allabex.Webservice.Lib;
using System.Data;
using Allabex.Core.DomainObjects;

namespace WebBudget
{
    public class DispenseSplit
    {
        /// <summary>
        /// сериализованые данные полей источник строка
        /// </summary>
        private readonly string m_sData;

        /// <summary>
        /// сериализованые данные полей приемник строка
        /// </summary>
        private readonly string m_rData;

        /// <summary>
        /// псевдоним таблицы источника строка
        /// </summary>
        private readonly string m_sAlias;

        /// <summary>
        /// псевдоним таблицы приемника строка
        /// </summary>
        private readonly string m_rAlias;

        /// <summary>
        /// Ссылка документа (для вывода схемы)
        /// </summary>
        private readonly string m_linkDoc;
        
        /// <summary>
        /// Вариант (для вывода схемы)
        /// </summary>
        private readonly string m_variant;

        /// <summary>
        /// код, тип КФН источника строка
        /// </summary>
        private readonly string m_sKFN;

        /// <summary>
        /// код, тип КУН источника строка
        /// </summary>
        private readonly string m_sKUN;

        /// <summary>
        /// код, тип КУВ источника строка
        /// </summary>
        private readonly string m_sKUV;

        /// <summary>
        /// минимальный линк мероприятия
        /// </summary>
        private readonly string m_minLink;

        /// <summary>
        /// сериализованые данные из columns
        /// </summary>
        private readonly string m_columns;

        /// <summary>
        /// сериализованые данные из aliasTable
        /// </summary>
        private readonly string m_aliasTable;

        /// <summary>
        /// Data and Schema are both assigned by the constructor.
        /// </summary>
        public FormData  Data { get; set; }

        public FormSchema Schema { get; set; }



        public DispenseSplit(ParamsClient clp)
        {
            m_sData = clp["sData"];
            m_rData = clp["rData"];
            m_linkDoc = clp["Link"];
            m_variant = clp["variant"];

            m_sAlias = clp["sAlias"];
            m_rAlias = clp["rAlias"];

            m_sKFN = clp["kfn"];
            m_sKUN = clp["kun"];
            m_sKUV = clp["kuv"];
            m_minLink = clp["minLink"];

            m_columns = clp["columns"];
            m_aliasTable = clp["aliasTable"];

            DefineSchema();

            DefineData();
        }

        private void DefineSchema()
        {
            // Example: variant "2" and link "15" give the schema code "dispense_2_15_1".
            string code = string.Format("dispense_{0}_{1}_1", m_variant, m_linkDoc);

            Schema = FormSchema.GetDispenseEditSchema("documents_dispense", code);
        }

        /// <summary>
        /// Определяет данные документа
        /// </summary>
        private void DefineData()
        {
            //== Создаем DataSet
            var ds = UtilsConvert.DataSet(m_columns);

            //== Создаем алиас таблицу
            DataTable aliasTable = Utils.DataTableByStringValues(null, m_aliasTable, "#sep#", "#sep#", "|");
            
            
            Data = new FormData
                {
                    DocEditOutcome = new DocumentEditOutcome()
                    {
                       Data = ds 
                    },
                    AliasTable = aliasTable
                };

            //== Наполняем данные источника и приемника
            DataTable sourceTable = Data.CurrentTable(m_sAlias);
            // Fills the existing source table in place from the serialized field data, using the
            // same separators as the alias table.
            Utils.DataTableByStringValues(sourceTable, m_sData, "#sep#", "#sep#", "|");

            DataTable receiverTable = Data.CurrentTable(m_rAlias);
            Utils.DataTableByStringValues(receiverTable, m_rData, "#sep#", "#sep#", "|");

            // If the client sent no source rows, one is built. Columns the receiver also has are
            // copied from the receiver's first row, so the receiver must then hold at least one
            // row.
            if (sourceTable.Rows.Count == 0)
            {
                DataRow dr = sourceTable.NewRow();
                foreach (DataColumn col in sourceTable.Columns)
                {
                    if (receiverTable.Columns.Contains(col.ColumnName))
                    {
                        FormData.SetValueToDataRow(dr, col.ColumnName, receiverTable.Rows[0][col.ColumnName]);
                    }
                }
                // These fields are set after the copy, so they overwrite any copied value. The
                // column named by the KFN parameter gets the minimal link, and the column named by
                // the KUN parameter gets the KUV value.
                FormData.SetValueToDataRow(dr, m_sKFN, m_minLink);
                FormData.SetValueToDataRow(dr, m_sKUN, m_sKUV);
                sourceTable.Rows.Add(dr);
            }

        }


        public static DocumentModel GetModel(ParamsClient clp)
        {
            var ds = new DispenseSplit(clp);
            // The document uses a fixed code, link "0" and an empty sum attribute list, and takes
            // its data and schema from the split.
            var d = new Document
            {
                Data = ds.Data,
                Code = "form_budget_mode",
                Link = "0",
                Schema = ds.Schema,
                SumAttributes = new List<string>()
            };

             var dm = new DocumentModel()
            {
                ClientIdentifier = new ClientDocumentEditIdentifier()
                {
                    Link = "0",
                    ObjectCode = ds.Schema.Code,
                },
                Controls = d.GetControlsInfo(),
                Data = d.GetClientData()
            };
             // The schema must contain this control as a DocumentGrid; otherwise the `as` cast
             // gives null and the next line throws.
             var ex = dm.ControlByObjCode("DISPENSE_GRID_2_DETAIL") as DocumentGrid;

             // Removes this grid's toolbar item list before the model is returned.
             ex.gridModel.ExtToolBar.extItemsTB = null;

             return dm;
        }
    }
}
