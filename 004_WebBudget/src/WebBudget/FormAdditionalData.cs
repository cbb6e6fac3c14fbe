/*
 * Builds the edit form for an additional-data dialog from client request parameters. It parses the
 * posted document and related rows into tables and places them in a DataSet at positions taken
 * from the alias parameters. It then runs an optional init macro and appends a grid to the loaded
 * form schema, plus summary controls for the permission-split macro. GetModel is the entry point:
 * it constructs this object and turns it into a DocumentModel for the client, carrying the init
 * macro name and a pre-macro copy of the document table. The static DoMacrosOnSave handles the
 * matching save step on its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    public class FormAdditionalData
    {
        public FormAdditionalData(ParamsClient clp)
        {
            sData = clp["cData"];
            rData = clp["rData"];
            ObjCode = clp["cObjCode"];
            MacrosOnInit = clp["macrosOnInit"];
            MacrosOnSave = clp["macrosOnSave"];
            DocAlias = clp["cAlias"];
            RelAlias = clp["irAlias"];
            // Aliases are 1-based positions, so cAlias "2" gives iDocOrder 1. int.Parse throws if
            // either value is not a number.
            iDocOrder = int.Parse(DocAlias) - 1;
            iRelOrder = int.Parse(RelAlias) - 1;

            Schema = FormSchema.GetDocumentEditSchema(ObjCode);
            NASTR_SINGLE_ORDER = Schema.Property("NASTR_SINGLE_ORDER");
            Title = Schema.Settings.Title;

            var dataSchema = UtilsConvert.ClientDataSchema(clp["parentColumns"]);
            // The row count of AliasTable decides how many tables the DataSet below receives.
            this.AliasTable = Utils.DataTableByStringValues(null, clp["aData"], "#sep#", "#sep#", "|");
            var docTable = UtilsConvert.DataTable(this.sData, dataSchema[iDocOrder]);
            var relTable = UtilsConvert.DataTable(this.rData, dataSchema[iRelOrder]);
            var ds = new DataSet();

            // One table per alias row keeps table indexes aligned with alias positions. With three
            // alias rows, cAlias "1" and irAlias "3", the DataSet holds docTable, an empty table,
            // then relTable. If both orders are equal, the document table takes the slot.
            for (var i = 0; i < this.AliasTable.Rows.Count; i++)
            {
                if (i == iDocOrder) ds.Tables.Add(docTable);
                else if (i == iRelOrder) ds.Tables.Add(relTable);
                else ds.Tables.Add(new DataTable());
            }

            Data = new FormData
            {
                DocEditOutcome = new DocumentEditOutcome {Data = ds},
                AliasTable = this.AliasTable
            };

            // The copy is taken before DoMacrosOnInit runs, so it keeps the document rows as the
            // client sent them. Without an init macro it stays null.
            SourceStart = Utils.IsStringEmpty(MacrosOnInit) ? null : Data.DocEditOutcome.Data.Tables[iDocOrder].Copy();
            // DoMacrosOnInit must run before AddRecordsToSchema, because it sets the flag that
            // decides the grid position and whether the extra controls are added.
            DoMacrosOnInit();
            AddRecordsToSchema();
        }

        public string ObjCode { get; private set; }

        public string DocAlias { get; private set; }

        public int iDocOrder { get; private set; }

        public string RelAlias { get; private set; }

        public int iRelOrder { get; private set; }

        public string Title { get; private set; }

        public string NASTR_SINGLE_ORDER { get; private set; }

        public string MacrosOnInit { get; private set; }

        public string MacrosOnSave { get; private set; }

        public DataTable SourceStart { get; set; }

        public DataTable AliasTable { get; private set; }

        public FormSchema Schema { get; private set; }

        public FormData Data { get; set; }

        public void DoMacrosOnInit()
        {
            if (!Utils.IsStringEmpty(MacrosOnInit))
            {
                // Macro names are matched exactly, including the parentheses, and any other name
                // does nothing.
                switch (MacrosOnInit)
                {
                    case "InitRaspExtendEdit()": MacrosManager.InitRaspExtendEdit(this); break;
                    case "InitPermSplit()": IsExistInitPermSplit = true; break;
                }
            }
        }

        /// <summary>
        /// This is the static save counterpart. It returns a table built from the posted data for a
        /// known save macro, and null when the name is empty or not recognised, so callers must
        /// handle null.
        /// </summary>
        public static DataTable DoMacrosOnSave(string sData, string bData, string macrosOnSave, string NASTR_SINGLE_ORDER)
        {
            if (!Utils.IsStringEmpty(macrosOnSave))
            {
                switch (macrosOnSave)
                {
                    case "RaspExtendEdit": return MacrosManager.RaspExtendEdit(sData, bData, NASTR_SINGLE_ORDER);
                    // Parses sData with the same separators that the constructor uses for aData.
                    case "ProcessPermSplit()": return Utils.DataTableByStringValues(null, sData, "#sep#", "#sep#", "|");
                }
            }

            return null;
        }

        private void AddRecordsToSchema()
        {
            // A schema that already has a system grid is left unchanged: no control is rebound and
            // nothing is added.
            if (Schema.Controls.Values.Cast<ControlSchema2>().Any(cs => cs.Type == ControlType.System_Grid)) return;

            foreach (ControlSchema2 controlSchema in Schema.Controls.Values)
            {
                // Every existing control is pointed at the document table alias before the grid
                // row is added.
                controlSchema.TableName = this.DocAlias;
                controlSchema.TableOrder = this.DocAlias;
            }

            // The grid's bottom edge stays at 440. An h of 20 gives top 20 and height 420, and an
            // h of 60 gives top 60 and height 380, which leaves room for the two rows of summary
            // controls at tops 10 and 35.
            var h = IsExistInitPermSplit ? 60 : 20;
            // Clone copies the template's columns but no rows, so the shared template itself is
            // never changed here.
            var schemaDataTableShablon = FormSchema.SchemaDataTableShablon.Clone();
            DataRow row;
            row = schemaDataTableShablon.NewRow();
            row["obj_code"] = this.ObjCode;
            row["CLASS_NAME"] = "GRID_CLASS";
            row["VISIBLE"] = "2";
            row["ATTRIBUTES"] = "<?xml version='1.0' encoding='windows-1251' ?>" +
                                "<Attr>" +
                                    "<Ctrl>" +
                                        "<prop name='style'>overflow:hidden;table-layout:fixed;z-index:109;font-family:Verdana;font-size:8pt;</prop>" +
                                        "<prop name='LEFT'>5</prop>" +
                                        "<prop name='top'>" + h + "</prop>" +
                                        "<prop name='width'>675</prop>" +
                                        "<prop name='height'>" + (440 - h) + "</prop>" +
                                        "<prop name='ExtendToRight'>true</prop>" +
                                        "<prop name='ExtendToBottom'>true</prop>" +
                                    "</Ctrl>" +
                                "</Attr>";
            row["ORDERS"] = "100";
            row["FIELD_ALIAS"] = this.DocAlias;
            // Adding the values via ItemArray inserts a fresh row with the same values. The row
            // from NewRow only serves as a builder and is replaced for each following control.
            schemaDataTableShablon.Rows.Add(row.ItemArray);
            if(IsExistInitPermSplit)
            {
                row = schemaDataTableShablon.NewRow();
                row["obj_code"] = "summa_lb";
                row["class_name"] = "x";
                row["editable"] = "0";
                row["asptype"] = "label";
                row["title"] = "Разрешено на сумму";
                row["attributes"] = "<?xml version='1.0' encoding='windows-1251'?>" +
                                    "<Attr>" +
                                    "<Ctrl>" +
                                    "<prop name='POSITION'>absolute</prop>" +
                                    "<prop name='LEFT'>5</prop>" +
                                    "<prop name='TOP'>10</prop>" +
                                    "<prop name='Height'>22</prop>" +
                                    "<prop name='Width'>120</prop>" +
                                    "</Ctrl>" +
                                    "</Attr>";
                schemaDataTableShablon.Rows.Add(row.ItemArray);
                row = schemaDataTableShablon.NewRow();
                row["obj_code"] = "summar_lb";
                row["class_name"] = "x";
                row["editable"] = "0";
                row["asptype"] = "label";
                row["title"] = "Остаток";
                row["attributes"] = "<?xml version='1.0' encoding='windows-1251'?>" +
                                    "<Attr>" +
                                    "<Ctrl>" +
                                    "<prop name='POSITION'>absolute</prop>" +
                                    "<prop name='LEFT'>5</prop>" +
                                    "<prop name='TOP'>35</prop>" +
                                    "<prop name='Height'>22</prop>" +
                                    "<prop name='Width'>120</prop>" +
                                    "</Ctrl>" +
                                    "</Attr>";
                schemaDataTableShablon.Rows.Add(row.ItemArray);
                row = schemaDataTableShablon.NewRow();
                // Both numeric fields bind to field alias 1, and the client computes their values
                // from the formula in 'autonumcalculation'.
                row["obj_code"] = "sum_perm";
                row["class_name"] = "x";
                row["editable"] = "0";
                row["asptype"] = "webnumericedit";
                row["field_data"] = "sum_perm";
                row["field_alias"] = 1;
                row["attributes"] = "<?xml version='1.0' encoding='windows-1251'?>" +
                                    "<Attr>" +
                                    "<Ctrl>" +
                                    "<prop name='POSITION'>absolute</prop>" +
                                    "<prop name='LEFT'>150</prop>" +
                                    "<prop name='TOP'>10</prop>" +
                                    "<prop name='Height'>20</prop>" +
                                    "<prop name='Width'>100</prop>" +
                                    "<prop name='autonumcalculation'>" +
                                        "GridAllRow(2.SUMMA)" +
                                    "</prop>" +
                                    "</Ctrl>" +
                                    "</Attr>";
                schemaDataTableShablon.Rows.Add(row.ItemArray);
                row = schemaDataTableShablon.NewRow();
                row["obj_code"] = "sum_rest";
                row["class_name"] = "x";
                row["editable"] = "0";
                row["asptype"] = "webnumericedit";
                row["field_data"] = "sum_rest";
                row["field_alias"] = 1;
                row["attributes"] = "<?xml version='1.0' encoding='windows-1251'?>" +
                                    "<Attr>" +
                                    "<Ctrl>" +
                                    "<prop name='POSITION'>absolute</prop>" +
                                    "<prop name='LEFT'>150</prop>" +
                                    "<prop name='TOP'>35</prop>" +
                                    "<prop name='Height'>20</prop>" +
                                    "<prop name='Width'>100</prop>" +
                                     "<prop name='autonumcalculation'>" +
                                    	"column(1.SUMMA)-GridAllRow(2.SUMMA)" +
                                    "</prop>" +
                                    "</Ctrl>" +
                                    "</Attr>";
                schemaDataTableShablon.Rows.Add(row.ItemArray);
            }
            // The built rows, grid first, are handed to FormSchema.AddControls together with the
            // schema's control collection.
            FormSchema.AddControls(Schema.Controls, schemaDataTableShablon);
        }

        public static DocumentModel GetModel(ParamsClient clp)
        {
            // Constructing the object performs all parsing, macro handling and schema changes
            // before the document is assembled.
            var addData = new FormAdditionalData(clp);
            // Link "0" here and RN "1" below are fixed values for this form.
            var doc = new Document
            {
                Data = addData.Data,
                Code = addData.ObjCode,
                Link = "0",
                Schema = addData.Schema,
                SumAttributes = new List<string>()
            };

            var result = new DocumentModel
            {
                ClientIdentifier = new ClientDocumentEditIdentifier
                {
                    Link = doc.Link,
                    ObjectCode = addData.ObjCode
                },
                RN = "1",
                Controls = doc.GetControlsInfo()
            };

            foreach (var control in result.Controls)
            {
                if (control is DocumentGrid)
                {
                    (control as DocumentGrid).gridModel.ExtToolBar.extItemsTB = null; //Обнуляем тулбар с гридов на форме иначе забьем клиент данными о кнопках, которые он не может обработать
                }
            }

            result.Data = doc.GetClientData();
            result.tbItems = null;
            result.Summs = doc.SumAttributes;
            // The client receives the init macro name and SourceStart, and SourceStart is null
            // when no init macro was given.
            result.CustomObject = new object[]
            {
                addData.MacrosOnInit,
                addData.SourceStart
            };

            return result;
        }

        /// <summary>
        /// Raw posted strings for the related and document rows. sData is parsed with schema entry
        /// iDocOrder and rData with iRelOrder.
        /// </summary>
        private string rData;

        private string sData;

        /// <summary>
        /// Only the InitPermSplit() init macro sets this flag, and AddRecordsToSchema reads it to
        /// shift the grid and add the summary controls.
        /// </summary>
        private bool IsExistInitPermSplit;
    }
}
