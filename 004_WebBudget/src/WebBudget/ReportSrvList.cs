/*
 * Lists report-service commands in an ExtJS grid. LoadList asks the report service for the command
 * list over a long-command proxy and keeps the second returned table as a column schema.
 * DefineGridModel uses that schema for captions and hides columns that have none. The constructor
 * loads data, builds the model and saves both the parameters and the list. DeleteTasks cancels
 * running commands by their Guid ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ExtJSPattern;
using Allabex.Core.Configuration;
using Allabex.Core.DomainObjects;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.Webservice.Lib.LongCommands;
using Allabex.Core.Data;

namespace WebBudget
{
    /// <summary>
    /// Обработчик списка ReportSrvList
    /// </summary>
    public class ReportSrvList : DocumentList
    {
        /// <summary>
        /// Схема полученных данных
        /// </summary>
        public DataTable SchemaX { get; set; }

        public ReportSrvList() { }

        public ReportSrvList(ListParameters listParameters)
            : base(listParameters)
        {
            // Columns are kept because the user's grid settings may refer to any of them.
            listParameters.RemoveUnusedColumns = false; // Настройки пользователя

            // Подготовим данные
            DefineListData();
            // Must follow DefineListData, because DefineGridModel reads SchemaX and SchemaX is set
            // by LoadList.
            DefineGridModel();

            // Сохранение настроек
            ListParams.Save();
            Save();            
        }
        #region Методы класса

        /// <summary>
        /// Определяем модель грида
        /// </summary>
        public ExtGridModel DefineGridModel()
        {
            GridModel = new ExtGridModel(SourceDT);

            foreach (ExtColumn extColumn in GridModel.ExtColumnModel)
            {
                string clmName = extColumn.dataIndex;
                // Captions come from the schema row whose COLUMN equals the upper-cased dataIndex;
                // no match leaves the header empty.
                DataRow[] rows = SchemaX.Select(string.Format("COLUMN='{0}'", clmName.ToUpper()));
                extColumn.header = rows.Length == 0 ? string.Empty : rows[0]["CAPTION"].ToString();
                extColumn.editable = Utils.IsStringsEqual(clmName, "checked");
                // The checked column shows a three-state checkbox image and is the only editable
                // column.
                if (Utils.IsStringsEqual(clmName, "checked"))
                {
                    extColumn.crenderer = "extColumn_checkboximage";
                    extColumn.imgData = "images/unchecked.gif,images/checked.gif,images/middle.gif";
                    extColumn.align = "center";
                    extColumn.hideable = false;
                }

                if (GetColumnDataType(clmName) == typeof(DateTime))
                {
                    extColumn.crenderer = "extColumn_datetime";
                    extColumn.format = "d.m.Y";
                    extColumn.align = "right";
                }

                // Скрываем колонку, которая не имеет заголовок (strTitle)
                if (Utils.IsStringEmpty(extColumn.header))
                {
                    extColumn.hidden = true;
                    extColumn.hideable = false;
                }
            }
            // Data requests go through the grid handler, identified by the list parameters' cache
            // id.
            GridModel.ProxyURL = "Handlers/HandlersGrid.ashx?ac=getdata&rn=" + ListParams.CacheID;
            // Saved column settings are applied on top of these defaults, read in XML mode.
            GridModel.SetColumnsSettings(GridSettings, WebBudget.GridSettings.MODE.XML, DataSchema);
            GridModel.SettsID = GridSettID;
            GridModel.StrFilterValue = ListParams.StrFilterValue;
            GridModel.ListParamsCacheID = ListParams.CacheID;

            return GridModel;
        }
        /// <summary>
        /// Получение списка в наборе данных
        /// </summary>
        public override DataSet LoadList(ListParameters lp)
        {
            try
            {
                using (var prox = new LongCommandProxy{ByWebService = true})
                {                    
                    var argumetns = CommandArgumentsBuilder.Create();
                    // The call targets the report service with the web-service timeout from
                    // SystemSettings.
                    argumetns.ConnectionSettings.ServiceUrl = SystemSettings.Instance.ReportService;
                    argumetns.ConnectionSettings.ServiceTimeout = SystemSettings.Instance.WebserviceTimeout;
                    var requiredVersion = MetaPrintQueryLongCommand.GetServiceVersion();
                    var args = argumetns.Arguments;
                    // The required service version is added as one more argument, wrapped in a
                    // list, after the builder's defaults.
                    Array.Resize(ref args, args.Length + 1);
                    args[args.Length - 1] = new List<object>() { requiredVersion };
                    argumetns.Arguments = args;
                    var outcome = prox.GetCommandsList(argumetns);
                    // Table 1 of the result is the schema read by DefineGridModel; the whole
                    // DataSet is returned.
                    SchemaX = outcome.Data.Tables[1];
                    return outcome.Data;
                }                
            }
            catch (System.Data.SqlClient.SqlException exs)
            {
                // SQL errors get the procedure, message and line appended to HelpLink before being
                // thrown again.
                exs.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", exs.Procedure, exs.Message, exs.LineNumber);
                throw exs;
            }
            catch (Exception ex)
            {
                ex.HelpLink += "Ошибка при получении списка отчетов";
                throw ex;
            }            
        }       

        /// <summary>
        /// Отменяет задачу
        /// </summary>
        public static object DeleteTasks(string ids)
        {            
            // Builds the same arguments as LoadList and reuses them for every cancellation.
            var argumetns = CommandArgumentsBuilder.Create();
            argumetns.ConnectionSettings.ServiceUrl = SystemSettings.Instance.ReportService;
            argumetns.ConnectionSettings.ServiceTimeout = SystemSettings.Instance.WebserviceTimeout;
            var requiredVersion = MetaPrintQueryLongCommand.GetServiceVersion();
            var args = argumetns.Arguments;
            Array.Resize(ref args, args.Length + 1);
            args[args.Length - 1] = new List<object>() { requiredVersion };
            argumetns.Arguments = args;

            // Ids are comma-separated Guid strings, and empty items are skipped. A malformed id
            // throws FormatException, leaving the ids before it already cancelled.
            var arrIds = ids.Split(',');
            foreach (var id in arrIds)
            {
                if (Utils.IsStringEmpty(id)) continue;                                
                // Each id gets its own proxy, which is disposed right after its cancel request.
                using (var prox = new LongCommandProxy(new Guid(id)) { ByWebService = true })
                {
                    prox.CancelExecution(argumetns);
                }                
            }
            // Always returns null.
            return null;
        }        
        #endregion
    }
}
