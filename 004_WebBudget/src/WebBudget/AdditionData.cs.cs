/*
 * Collects the additional attributes that apply to a document's columns and presents them as an
 * editable two-column ExtJS grid. The constructor parses the client column structure into
 * DocumentDSInfo and loads the attribute schema into Schema. FillSourceTable then adds a
 * DataSource row for each client column that has a schema entry. GetExtGridModel reads DataSource
 * afterwards, so the grid shows only matched columns.
 */
using System.Data;

using Allabex.Budget.DomainObjects.Adapters;
using Allabex.Core.Data;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    public class AdditionData
    {
        /// <summary>
        /// Источник данных для добавляемых реквизитов
        /// </summary>
        public DataTable DataSource { get; set; }

        /// <summary>
        /// Информация по структуре данных, приходящих с клиента
        /// </summary>
        public DataSet DocumentDSInfo { get; set; }

        /// <summary>
        /// Данные по добавляемым реквизитам на клиента и их типам представления (тип грида)
        /// </summary>
        public DataTable Schema { get; set; }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="jsonColumns"></param>
        public AdditionData(string jsonColumns)
        {
            DefineMembers(jsonColumns);
        }

        private void DefineMembers(string jsonColumns)
        {
            DataSource = new DataTable();
            DataSource.Columns.Add("PROP", typeof(string));
            DataSource.Columns.Add("VALUE", typeof(string));
            DataSource.Columns.Add("CODE", typeof(string));
            DataSource.Columns.Add("ALIAS", typeof(string));
            DataSource.Columns.Add("ORDER", typeof(string));
            DataSource.Columns.Add("ASPTYPE", typeof(string));
            DataSource.Columns.Add("CDM", typeof(string));

            DocumentDSInfo = UtilsConvert.DataSet(jsonColumns);
            // Only the third table of the returned set is used as the schema.
            Schema = DomainProxy<DataSet>.ExecuteCommand(new AdditionalPropsAdapter().GetSchema, CommandArgumentsBuilder.Create("documents_extra_attr_edit")).Tables[2];

            FillSourceTable();
        }

        /// <summary>
        /// Заполнение таблицы DataSource информацией о назссчии реквизита, его типом представления и алиасом, откуда был сгенерирован реквизит
        /// </summary>
        private void FillSourceTable()
        {
            foreach (DataRow dr in Schema.Rows)
            {
                // FIELD_DATA is lowercased and trimmed in place, and null becomes empty. Because
                // column names are normalized the same way below, matching ignores case and
                // padding.
                dr["FIELD_DATA"] = string.Format("{0}", dr["FIELD_DATA"]).ToLower().Trim();
            }

            for (int n = 0; n < DocumentDSInfo.Tables.Count; n++)
            {
                DataTable dt = DocumentDSInfo.Tables[n];
                foreach (DataColumn dataColumn in dt.Columns)
                {
                    string colName = dataColumn.ColumnName.ToLower().Trim();
                    // When several schema rows share a name only the first is used, and columns
                    // with none are skipped.
                    DataRow[] rows = Schema.Select(string.Format("[FIELD_DATA]='{0}'", colName));

                    if(rows.Length==0) continue;

                    DataRow rs = DataSource.NewRow();
                    rs["PROP"] = rows[0]["TITLE"].ToString();
                    rs["ALIAS"] = dt.TableName;
                    rs["ASPTYPE"] = string.Format("{0}", rows[0]["ASPTYPE"]);
                    // ORDER is the 1-based position of the source table, so columns from the first
                    // table get "1".
                    rs["ORDER"] = n + 1;
                    rs["CODE"] = colName;
                    // CONTROL_DICT_METHOD is optional in the schema; without it CDM is empty
                    // before conversion.
                    rs["CDM"] = Schema.Columns.Contains("CONTROL_DICT_METHOD")
                                    ? rows[0]["CONTROL_DICT_METHOD"]
                                    : "";
                    rs["CDM"] = XMLParserUserFunction.FunctionsStringJS(rs["CDM"].ToString());
                    // VALUE is not set here and is filled through the grid editor.
                    DataSource.Rows.Add(rs);
                }   
            }
        }

        public object GetExtGridModel()
        {
            ExtJSPattern.ExtGridModel leftFormModel = new ExtJSPattern.ExtGridModel(DataSource);
            ExtJSPattern.ExtColumnModel cmRekvizit = leftFormModel.ExtColumnModelOBJ;

            //Сделаю все свойства колонок скрытыми, а дальше буду включать и устанавливать нужные мне
            foreach (ExtJSPattern.ExtColumn col in leftFormModel.ExtColumnModel)
            {
                col.hidden = true;
            }

            // After the loop hides every column, only PROP, a read-only caption, and VALUE, an
            // editable text box, are made visible.
            ExtJSPattern.ExtColumn colPROP = cmRekvizit.ByName("PROP");
            colPROP.width = 180;
            colPROP.hidden = false;
            colPROP.editable = false;
            colPROP.header = "Реквизит";

            ExtJSPattern.ExtColumn colVALUE = cmRekvizit.ByName("VALUE");
            colVALUE.width = 250;
            colVALUE.hidden = false;
            colVALUE.editable = true;
            colVALUE.header = "Значение";
            colVALUE.editor = "extColumn_textbox";
            
            // Array data is taken after the column settings, from the configured column model.
            leftFormModel.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(DataSource, cmRekvizit);
            leftFormModel.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            leftFormModel.ID = "grRekvizit";

            return leftFormModel;
        }
    }
}
