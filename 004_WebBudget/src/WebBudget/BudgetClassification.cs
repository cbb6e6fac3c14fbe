using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Allabex.Budget.DomainObjects;
using Allabex.Budget.DomainObjects.Adapters;
using Allabex.Core.Collections;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    /// <summary>
    /// Класс, выполняющий сборку структурной части для формы БК и данных
    /// </summary>
    public class BudgetClassification
    {
        /// <summary>
        /// Таблица для сборки заголовочных реквизитов с данными
        /// </summary>
        private DataTable m_hdTable;
        /// <summary>
        /// Таблица для сборки данных реквизитов строк с данными
        /// </summary>
        private DataTable m_bkTable;
        /// <summary>
        /// Структурная информация модели формы БК
        /// </summary>
        private DataSet m_bkPartSchemas;
        /// <summary>
        /// Схема на форму БК
        /// </summary>
        private FormSchema m_bkSchema;
        /// <summary>
        /// Полная таблица данных для назначений
        /// </summary>
        private DataTable m_allBKTable;
        /// <summary>
        /// Объект экстрактор параметров
        /// </summary>
        private ParamsClient m_clp;

        private List<List<ColumnSchema>> m_parentColumns;
        private int m_parentBKorder;
        private int m_parentROWSorder;
        private string m_strParentRow;
        private string m_strBKTable;

        private string[] m_addColumnNames = null;
        private string[] m_addColumnValues = null;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="clp"></param>
        public BudgetClassification(ParamsClient clp)
        {
            m_clp = clp;

            // The names list may come wrapped in braces, which are stripped before splitting;
            // values are split positionally, so index i of names pairs with index i of values.
            m_addColumnNames = clp["addColumnNames"].Replace("{", "").Replace("}", "").Split(','); ;
            m_addColumnValues = clp["addColumnValues"].Split(',');

            m_parentColumns = UtilsConvert.ClientDataSchema(clp["parentColumns"]);

            // Both aliases arrive 1-based and are turned into 0-based indexes into
            // m_parentColumns; for example strBKAlias "2" selects m_parentColumns[1].
            m_parentBKorder = int.Parse(clp["strBKAlias"]) - 1;
            m_parentROWSorder = int.Parse(clp["strRelAlias"]) - 1;

            m_strParentRow = m_clp["strRelRow"];
            m_strBKTable = m_clp["strBKTable"];

            m_allBKTable = UtilsConvert.DataTable(m_strBKTable, m_parentColumns[m_parentBKorder]);

            // Clone copies structure only, so m_bkTable starts empty and is filled later by
            // Syncm_bkTable with rows for the current parent only.
            m_bkTable = m_allBKTable.Clone();
            
            m_bkPartSchemas = DomainProxy<DataSet>.ExecuteCommand(new BudgetClassAdapter().GetSchema, CommandArgumentsBuilder.Create());

            // Корректируем имена добавляемых реквизитов. Если их alias'а имеет формат некой tabName.fieldName, то для формы данное имя реквизита оставляем без alias'а
            CorrectColumnNames_RemoveAlias();
            // Готовим общий для таблиц структурной информации справочник с полем visible=2 (не видимо)
            PrepareCommonBKData();

            // Синхронизируем таблицу назначения с первичной 'строкой' - именно в m_bkTable
            // ещё сказать - синхронизация с первичной строкой нужна только для определённого подмножества данных.
            Syncm_bkTable();

            // Добавляем дополнительно доопределённые реквизиты, часто через них идёт идентификация назначений в базе данных
            AddCustomFields();
        }

        /// <summary>
        /// Синхронизирует таблицу назначения с первичной 'строкой'
        /// </summary>
        private void Syncm_bkTable()
        {
            // Если я на закладке, не связанной с таблицей БК, то выхожу
            if (Utils.IsStringEmpty(m_strParentRow)) { return; }
            // Если закладка, на которой я, не связана с таблицей БК, то выхожу
            if (Utils.IsStringEmpty((object)m_parentROWSorder)) { return; }

            // Получаю из переданного параметра родительской таблицы первичную строку. За одно перестраиваю её в таблицу (одну строку)
            DataRow parentRow = UtilsConvert.DataTable(m_strParentRow, m_parentColumns[m_parentROWSorder]).Rows[0];

            string strRelKF = m_clp["relKF"];
            string strKF = m_clp["KF"];
            string strKU = m_clp["KU"];

            // The parent's link value is placed unquoted into the Select filter, so it is expected
            // to be numeric; an empty value means the parent has no identity yet and nothing is
            // synchronized.
            string strRSidValue = string.Format("{0}", parentRow[strRelKF]);
            if (Utils.IsStringEmpty(strRSidValue)) { return; }
            string strFilter = string.Format("[{0}]={1}", strKU, strRSidValue);

            DataRow[] refRows = m_allBKTable.Select(strFilter);
            DataRow thisRow;
            // With no assignment for this parent yet, a new row is placed first in the full table,
            // takes the parent's sum and gets dt_ct 3.
            if (refRows.Length == 0)
            {
                m_allBKTable.Rows.InsertAt(m_allBKTable.NewRow(), 0);
                thisRow = m_allBKTable.Rows[0];
                FormData.SetValueToDataRow(thisRow, "summa", parentRow["summa"]);
                FormData.SetValueToDataRow(thisRow, "dt_ct", 3);
            }
            else
            {
                strFilter = string.Format("[{0}]={1} AND first_rec=1", strKU, strRSidValue);
                DataRow[] firstRows = m_allBKTable.Select(strFilter);
                // An existing row already marked first_rec=1 is preferred; otherwise the first
                // matching row becomes the primary one.
                thisRow = firstRows.Length == 0 ? refRows[0] : firstRows[0];
                // The sum is copied only when there is a single assignment, because with several
                // rows the parent sum is split between them and must not be overwritten.
                if (refRows.Length == 1)
                {
                    FormData.SetValueToDataRow(thisRow, "summa", parentRow["summa"]);
                }
            }
            thisRow["first_rec"] = 1;
            thisRow[strKU] = strRSidValue;

            foreach (DataColumn dc in m_bkTable.Columns)
            {
                string columnName = dc.ColumnName;
                // Key fields, the sum and dt_ct are kept from the assignment row; every other
                // column shared with the parent is copied from it.
                if (Utils.IsStringsEqual(strKF, columnName) || Utils.IsStringsEqual(strKU, columnName) || Utils.IsStringsEqual("summa", columnName) || Utils.IsStringsEqual("dt_ct", columnName)) continue;
                if (parentRow.Table.Columns.Contains(columnName))
                {
                    FormData.SetValueToDataRow(thisRow, columnName, parentRow[columnName]);
                }
            }

            strFilter = string.Format("[{0}]={1}", strKU, strRSidValue);
            // Sorting by first_rec DESC puts the primary row first in m_bkTable.
            DataRow[] rows = m_allBKTable.Select(strFilter, "first_rec DESC");
            foreach (DataRow dr in rows)
            {
                m_bkTable.Rows.Add(dr.ItemArray);
            }
        }

        private void PrepareCommonBKData()
        {
            DataTable commonData = m_bkPartSchemas.Tables[0].Clone();
            // The schema set is expected to hold at least three tables; a field listed in more
            // than one is added once, keyed by OBJ_CODE, and every field is marked FIELD_ALIAS 2.
            for (int i = 0; i < 3; i++)
            {
                for (int n = 0; n < m_bkPartSchemas.Tables[i].Rows.Count; n++)
                {
                    DataRow dr = m_bkPartSchemas.Tables[i].Rows[n];
                    dr["FIELD_ALIAS"] = "2";
                    if (commonData.Select(string.Format("OBJ_CODE='{0}'", dr["OBJ_CODE"])).Length == 0) commonData.Rows.Add(dr.ItemArray);
                }
            }

            DataRow rowGridBk = commonData.NewRow();
            rowGridBk["obj_code"] = "gridbk";
            rowGridBk["CLASS_NAME"] = "GRID_CLASS";
            rowGridBk["VISIBLE"] = "2";
            rowGridBk["ATTRIBUTES"] = "<?xml version='1.0' encoding='windows-1251' ?><Attr><Ctrl><prop name='style'>overflow:hidden;table-layout:fixed;z-index:109;position:absolute;left:0px;top:31px;font-family:Verdana;font-size:8pt;</prop>" +
                                                          "<prop name='WIDTH'>100%</prop>" +
                                                          "<prop name='Height'>100%</prop><prop name='AutoSize'>false</prop></Ctrl>" +
                                      "</Attr>";
            rowGridBk["FIELD_ALIAS"] = "2";
            rowGridBk["ORDERS"] = "100";

            // Split always yields at least one element, so this branch always runs; empty names
            // are skipped, e.g. "a,,b" gives COPY_METHOD "a,b".
            if (m_addColumnNames.Length > 0)
            {
                string strcolumnNamesValue = string.Empty;
                for (int i = 0; i < m_addColumnNames.Length; i++)
                {
                    if (Utils.IsStringEmpty(m_addColumnNames[i]))
                        continue;
                    strcolumnNamesValue += string.Format("{0},", m_addColumnNames[i]);
                }
                strcolumnNamesValue = strcolumnNamesValue.TrimEnd(',');

                rowGridBk["COPY_METHOD"] = strcolumnNamesValue;
            }

            commonData.Rows.Add(rowGridBk.ItemArray);

            DocumentEditSchemaOutcome dsOutCome = new DocumentEditSchemaOutcome();
            DocumentEditSchemaAdapter.BuildEditSchema(null, dsOutCome, commonData);

            m_bkSchema = FormSchema.GetDocumentEditSchema("form_bk_mode");
            m_bkSchema.Controls = dsOutCome.ControlSchemas;
        }

        /// <summary>
        /// Строка заполнения информации по доступности для редактирования реквизитов формы БК в клиентской части
        /// </summary>
        public string ColumnsEnableInfo
        {
            get
            {
                string colEnableInfo = "";
                // The result has the form "0:,f1,f2,#1:,f3,#2:,#" with FIELD_DATA used and
                // FIELD_KEY as a fallback.
                for (int i = 0; i < 3; i++)
                {
                    colEnableInfo += string.Format("{0}:,", i);
                    for (int n = 0; n < m_bkPartSchemas.Tables[i].Rows.Count; n++)
                    {

                        string fldData = string.Format("{0}", m_bkPartSchemas.Tables[i].Rows[n]["FIELD_DATA"]);
                        string fldKey = string.Format("{0}", m_bkPartSchemas.Tables[i].Rows[n]["FIELD_KEY"]);

                        colEnableInfo += string.Format("{0},", (!Utils.IsStringEmpty(fldData)) ? fldData : fldKey);
                    }
                    colEnableInfo += "#";
                }

                // Unless nsep equals 1 the string is lowercased and dt_ct is dropped from the list
                // of editable columns.
                return !Utils.IsStringsEqual(m_clp["nsep"], (object)1) ? colEnableInfo.ToLower().Replace(",dt_ct,", ",") : colEnableInfo;
            }
        }

        /// <summary>
        /// Схема для для назначения формы
        /// </summary>
        public FormSchema Schema
        {
            get { return m_bkSchema; }
        }

        /// <summary>
        /// Заполненная данными таблица с назначением
        /// </summary>
        public FormData Data
        {
            get
            {
                // headerData is "name1,name2|value1^value2"; values are matched to names by
                // position, so fewer values than names throws.
                string[] hdColNames = m_clp["headerData"].Split('|')[0].Split(',');
                string[] hdColValues = m_clp["headerData"].Split('|')[1].Split('^');

                m_hdTable = new DataTable();
                foreach (string cs in hdColNames)
                {
                    m_hdTable.Columns.Add(cs, typeof(string));
                }
                DataRow dr = m_hdTable.NewRow();
                for (int n = 0; n < hdColNames.Length; n++)
                {
                    dr[hdColNames[n]] = hdColValues[n];
                }
                m_hdTable.Rows.Add(dr);

                DataTable aliasTable = new DataTable("alias");
                aliasTable.Columns.Add("key_field");
                aliasTable.Columns.Add("orders");

                aliasTable.Rows.Add("link", "1");
                aliasTable.Rows.Add("link", "2");

                DataSet data = new DataSet();
                data.Tables.Add(m_hdTable);
                data.Tables.Add(m_bkTable.Copy());

                return new FormData
                    {
                        DocEditOutcome = new DocumentEditOutcome()
                            {
                                Data = data
                            },
                        AliasTable = aliasTable
                    };
            }
        }

        /// <summary>
        /// Выбрать из таблицы алиасов информацию по алиасу бюджетной классификации
        /// </summary>
        /// <param name="aliasTable"></param>
        /// <returns></returns>
        public string[] GetBKInfo(DataTable aliasTable)
        {
            DataRow[] rows = aliasTable.Select("table_type = 11");
            // Если в алиасах не задана информация по бюджетной класификации, то выхожу
            if (rows.Length == 0) return null;
            return new[]
                   {
                       rows[0]["calias"].ToString(),
                       rows[0]["orders"].ToString(),
                       rows[0]["relation"].ToString(),
                       rows[0]["tab_name"].ToString(),
                       rows[0]["link_table"].ToString(),
                       rows[0]["table_type"].ToString()
                   };
        }

        /// <summary>
        /// По таблице алиасов получить текущую таблицу назначений
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        public DataTable Getm_bkTable(FormData formData)
        {
            // Синхронизирую таблицу алиасов с формы.
            Utils.DataTableByStringValues(formData.AliasTable, m_clp["strAliasTable"], "#sep#", "#sep#", "|");

            // Из таблицы алиасов выбираю информацию по алиасу БК
            string[] bkInfo = GetBKInfo(formData.AliasTable);

            // bkInfo is null when no alias has table_type 11, so this line needs that alias to be
            // present.
            return formData.CurrentTable(bkInfo[0]);
        }

        /// <summary>
        /// Корректирует имена доопределённых добавляемых полей, убирая примечание алиаса (оно обычно имеет формат tabName.fieldName)
        /// </summary>
        private void CorrectColumnNames_RemoveAlias()
        {
            for (int i = 0; i < m_addColumnNames.Length; i++)
            {
                if (Utils.IsStringEmpty(m_addColumnNames[i]))
                    continue;
                // Only the part after the first dot is kept, e.g. "doc.kbk" becomes "kbk".
                m_addColumnNames[i] = m_addColumnNames[i].IndexOf(".") != -1 ? m_addColumnNames[i].Split('.')[1] : m_addColumnNames[i];
            }
        }

        /// <summary>
        /// Добавляет в таблицу назначений дополнительные реквизиты, выступающие ключевыми для опознавания назначения
        /// </summary>
        private void AddCustomFields()
        {
            
            for (int i = 0; i < m_addColumnNames.Length; i++)
            {
                string columnName = m_addColumnNames[i];
                if (Utils.IsStringEmpty(columnName))
                    continue;
                // m_bkTable already holds the rows for the current parent here; the value is
                // applied to every row that exists when it runs.
                m_bkTable.Columns.Add(columnName, typeof(string));
                foreach (DataRow dr in m_bkTable.Rows)
                {
                    dr[columnName] = m_addColumnValues[i];
                }
            }
        }

        /// <summary>
        /// Возвращает модель формы назначений (бюджетной классификации)
        /// </summary>
        /// <param name="clp"></param>
        /// <returns></returns>
        public static DocumentModel GetModel(ParamsClient clp)
        {
            BudgetClassification bkc = new BudgetClassification(clp);

            Document bkDoc = new Document
                             {
                                 Data = bkc.Data,
                                 Code = "form_bk_mode",
                                 Link = "0",
                                 Mode = "null",
                                 Schema = bkc.Schema,
                                 SumAttributes = new List<string>()
                             };

            return new DocumentModel
                   {
                       ClientIdentifier = new ClientDocumentEditIdentifier
                                          {
                                              Link = "0",
                                              ObjectCode = "form_bk_mode"
                                          },
                       Controls = bkDoc.GetControlsInfo(),
                       Data = bkDoc.GetClientData(),
                       tbItems = null,
                       CustomObject = bkc.ColumnsEnableInfo
                   };
        }

        /// <summary>
        /// Корректировка назначений. Меняет первый индекс на правильный
        /// </summary>
        /// <param name="doc"></param>
        public static void AdjustBK(Document doc)
        {
            FormData formData = doc.Data;

            ObjectAliases.Alias aliases = formData.ObjectAliases.Aliases.Find(p => p.TableType == 11);
            FormSchema formSchema = FormSchema.GetDocumentEditSchema(doc.Code);

            if (aliases == null)
                return;

            int bkOrder = aliases.Order;
            string bkRCA = aliases.Relation.ParentTableName;
            string cCol = aliases.Relation.ChildColumnName;
            string pCol = aliases.Relation.ParentColumnName;
            string kField = aliases.KeyField;

            // The parent table is found through the alias named by the relation's parent table;
            // alias orders are 1-based, so 1 is subtracted to index the data set.
            DataTable bkTable = formData.DocEditOutcome.Data.Tables[formData.ObjectAliases.Aliases.Find(p => p.Name == bkRCA).Order - 1];
            DataTable choiceBk = formData.DocEditOutcome.Data.Tables[bkOrder - 1];

            // Для всех строк главной таблице делаю следующее...
            if (bkTable.Rows.Count == 0)
            {
                choiceBk.Clear();
                return;
            }

            IEnumerator rowsEn = bkTable.Rows.GetEnumerator();
            while (rowsEn.MoveNext())
            {
                DataRow parentRow = (DataRow)rowsEn.Current;
                // получаю ключевое значение связи - связь может работать как с таблицей документов, которая имеет поле 'link', так и связь между разными объектами данных, а часто и информационными объектами, и полем не будет
                string keyValue = parentRow[pCol].ToString();
                // если ключевое значение не пустое, то для таких строк буду проверять следующее
                if (!Utils.IsStringEmpty(keyValue))
                {
                    string filter = string.Format("[{0}]={1}", cCol, keyValue);
                    DataRow[] dataRows = choiceBk.Select(filter);
                    // если в таблице назначения для искомого ключевого значения ничего нет - значит на этот элемент не делали назначений и его надо добавить
                    if (dataRows.Length == 0)
                    {
                        DataRow tRow = choiceBk.NewRow();
                        foreach (DataColumn dc in bkTable.Columns)
                        {
                            if (tRow.Table.Columns.Contains(dc.ColumnName) && !Utils.IsStringsEqual(kField, dc.ColumnName) && !Utils.IsStringsEqual(cCol, dc.ColumnName) &&
                                !Utils.IsStringsEqual(pCol, dc.ColumnName))
                                tRow[dc.ColumnName] = parentRow[dc.ColumnName];
                        }
                        FormData.SetValueToDataRow(tRow, "dt_ct", !Utils.IsStringEmpty(formSchema.Property("DT_CT")) ? formSchema.Property("DT_CT") : "3");
                        FormData.SetValueToDataRow(tRow, "first_rec", 1);
                        FormData.SetValueToDataRow(tRow, cCol, keyValue);
                        // New assignments receive decreasing negative-style keys from
                        // minimalLinkValue so they do not collide with stored ones.
                        FormData.SetValueToDataRow(tRow, kField, formData.minimalLinkValue--);

                        choiceBk.Rows.Add(tRow.ItemArray);
                        continue;
                    } //if (dataRows.Length == 0)
                    // в противном случае (если в таблице bkTable есть значение с id искомым), то надо проверить есть ли в таблице назначеий назначения для этого iD
                    // и если нет назначений для этого id таблицы link'ов, то надо любое назначение сделать первичным - т.е. посставить в явной виде first_rec=1
                    filter = string.Format("[{0}]={1} AND first_rec=1", cCol, keyValue);
                    dataRows = choiceBk.Select(filter);

                    // No primary row exists, so the first matching assignment is made primary and
                    // takes the parent's sum.
                    if (dataRows.Length == 0)
                    {
                        filter = string.Format("[{0}]={1}", cCol, keyValue);
                        dataRows = choiceBk.Select(filter);
                        if (choiceBk.Columns.Contains("summa") && bkTable.Columns.Contains("summa"))
                        {
                            FormData.SetValueToDataRow(dataRows[0], "summa", parentRow["summa"]);
                        }
                    }
                    foreach (DataColumn dc in parentRow.Table.Columns)
                    {
                        if (dataRows[0].Table.Columns.Contains(dc.ColumnName) && !Utils.IsStringsEqual(cCol, dc.ColumnName) && !Utils.IsStringsEqual(kField, dc.ColumnName) &&
                            !Utils.IsStringsEqual(pCol, dc.ColumnName))
                        {
                            // With several assignments the sum belongs to the split and is not
                            // overwritten from the parent.
                            if (choiceBk.Select(string.Format("[{0}]={1}", cCol, keyValue)).Length > 1 && Utils.IsStringsEqual("summa", dc.ColumnName))
                                continue;

                            if (choiceBk.Columns.Contains("dt_ct") && Utils.IsStringEmpty(dataRows[0]["dt_ct"]))
                                FormData.SetValueToDataRow(dataRows[0], "dt_ct", !Utils.IsStringEmpty(formSchema.Property("DT_CT")) ? formSchema.Property("DT_CT") : "3");

                            FormData.SetValueToDataRow(dataRows[0], "first_rec", 1);
                            dataRows[0][dc.ColumnName] = parentRow[dc.ColumnName];
                        }
                    }
                } //if (!Utils.IsStringEmpty(keyValue))
            } // while (rowsEn.MoveNext())
        }
    }
}
