/*
 * Builds the description of how a dictionary list looks in the interface. The constructor first
 * rewrites the comma-separated parameter strings in ListParams from the BUseRefNastr bit flags. It
 * then loads the list schema and prepares the columns, the data and the ExtJS grid model. Finally
 * it copies the open and close codes and the schema title back into ListParams and saves both the
 * parameters and the list. AdjustListParametersByBUserefNastr runs first, so every later step
 * works with the rewritten ParamNames and ParamValues. DefineGridModel reads
 * ListParams.MultiSelect to decide whether the check column is shown.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Allabex.Core.Data;
using Allabex.Core.Data.Client;
using Allabex.Core.DomainObjects;
using Allabex.Core.Utils;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;


using Allabex.Core.Logging;
using Allabex.Core.DomainObjects.Settings;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.Core.DomainObjects.Adapters;
using System.ServiceModel;
using Allabex.WCF.UploadService.Client;
using System.ServiceModel.Channels;
using Allabex.Webservice;
using Allabex.WCF.Common;
using System.Linq.Expressions;
using System.Security.Cryptography;
using ExtJSPattern;
using WebBudget;
using Allabex.Core.EOD.Models;
using Allabex.Budget.DomainObjects;
using System.Data.Common;

namespace WebBudget {
    /// <summary>
    /// Класс отвечает за создание информации о словарях,т.е. как они должны выглядеть в интерфейсе
    /// </summary>
    public class DictionaryList : List {
        /// <summary>
        /// Сформировать информацию
        /// </summary>
        public DictionaryList() {           
        }
        /// <summary>
        /// Сформировать словарь с заданными параметрами
        /// </summary>
        /// <param name="listParameters"></param>
        public DictionaryList(ListParameters listParameters)
            : base(listParameters) {
            // Runs before the schema, column and data steps, so they all see ParamNames and
            // ParamValues with the flag-driven parameters already appended.
            AdjustListParametersByBUserefNastr();
            listParameters.RemoveUnusedColumns = false;
            // The schema is chosen by ListParams.ObjectCode together with ListParams.LinkVar, and
            // its Settings.Title later becomes the list title.
            Schema = FormSchema.GetDocumentListSchema(ListParams.ObjectCode, ListParams.LinkVar);
            PrepareListColumns();            
            DefineListData();
            DefineGridModel();
            // Values produced by the steps above are copied into ListParams before
            // ListParams.Save, so the stored parameters carry the open and close codes and the
            // title together with the rewritten parameter strings.
            ListParams.OpenCode = OpenCode;
            ListParams.CloseCode = CloseCode;
            ListParams.CloseCodeUnique = CloseCodeUnique;
            ListParams.Title = Schema.Settings.Title;
            ListParams.Save();
            Save();
        }
        /// <summary>
        /// Сформировать модель грид
        /// </summary>
        /// <returns></returns>
        public ExtJSPattern.ExtGridModel DefineGridModel() {
            // Replaces GridModel with a fresh one from GetGridModel on each call, then sets the
            // status text and the fixed client id gridDictList.
            GridModel = GetGridModel();
            GridModel.StatusBarText = StatusBarText;
            GridModel.ID = "gridDictList";
            // When no column named checked exists, a new ExtColumn takes its place, so the
            // assignments below never dereference null.
            ExtColumn column_checked = GridModel.ExtColumnModelOBJ.ByName("checked");
            column_checked = (column_checked == null) ? new ExtColumn() : column_checked;
            // The check column is hidden unless MultiSelect is on, and hideable false keeps it out
            // of the ExtJS column menu.
            column_checked.hidden = !ListParams.MultiSelect;
            column_checked.hideable = false;
            return GridModel;
        }

        public void AdjustListParametersByBUserefNastr()
        {
            // An empty BUseRefNastr counts as 0, and then nothing is added below.
            int BUseRefNastr = Utils.IsStringEmpty(ListParams.BUseRefNastr) ? 0 : ListParams.BUseRefNastr;

            // Null strings become empty, so the concatenations and IndexOf calls below work.
            ListParams.ParamNames = ListParams.ParamNames ?? "";
            ListParams.ParamValues = ListParams.ParamValues ?? "";
            //Алгоритм построения строки ListParams.ParamNames и ListParams.ParamValues такой - он предполагает наличие запятой в качестве разделителя, при этом:
            // 1. Значение параметра может быть Null. Это особенно распространено на стороне БД.
            // 2. Длина обоих строк может непременно должна быть одинакова (отдельные случаи для входящих параметров)
                    
            //Таким образом код ниже исходя их вышеперечисленного задает добавление запятой (длина строки должна быть одинакова), 
            //при этом если не заданы параметры, а порядок задания в БД задан - приоритет имеет порядок в БД
            ListParams.ParamNames += Utils.IsStringEmpty(ListParams.ParamNames) ? "" : ",";
            // This check sees ParamNames after its comma was appended, so ParamValues gets a comma
            // unless both were empty. For example, names "a" and values "" become "a," and ",",
            // which keeps one value slot per name before new pairs follow. The trailing comma on
            // names also lets the IndexOf checks below match a caller-supplied last name.
            ListParams.ParamValues += (Utils.IsStringEmpty(ListParams.ParamValues) && Utils.IsStringEmpty(ListParams.ParamNames)) ? "" : ",";

            //УЧЕТ БУФЕРА ХРАНЕНИЯ ГИВЦ
            if ((BUseRefNastr > 0) && (ListParams.ParamNames.IndexOf("@used_doc_code,") == -1))
            {
                // Any non-zero flag value adds @used_doc_code, bound to CallerCode, ahead of the
                // bit-specific parameters.
                ListParams.ParamNames += "@used_doc_code,";
                ListParams.ParamValues += ListParams.CallerCode + ",";
            }
            //УЧЕТ КОРРЕСПОНДЕНТОВ
            if (((BUseRefNastr & 1) == 1) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                // Bits 1, 4, 64, 128, 256, 512, 1024, 2048 and 4096 all write
                // @used_corr_type_code. Because of the IndexOf guard, the lowest set bit decides
                // the value, unless the caller already supplied that name.
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_CORR_TYPE_SENDER,";
            }
            //УЧЕТ СЧЕТОВ КОРРЕСПОНДЕНТОВ
            if (((BUseRefNastr & 2) == 2) && (ListParams.ParamNames.IndexOf("@used_account_type_code,") == -1))
            {
                // Bits 2, 8 and 32 share @used_account_type_code under the same first-wins rule;
                // for example, a value of 10 yields USED_ACC_TYPE_SENDER, not USED_ACC_TYPE.
                ListParams.ParamNames += "@used_account_type_code,";
                ListParams.ParamValues += "USED_ACC_TYPE_SENDER,";
            }
            //КОРРЕСПОНДЕНТЫ GROUP_CODE='USE_TYPE_CORR'
            if (((BUseRefNastr & 4) == 4) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR,";
            }
            //СЧЕТА КОРРЕСПОНДЕНТОВ GROUP_CODE='USED_ACC_TYPE'
            if (((BUseRefNastr & 8) == 8) && (ListParams.ParamNames.IndexOf("@used_account_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_account_type_code,";
                ListParams.ParamValues += "USED_ACC_TYPE,";
            }
            //ОТБОРОЧНЫЕ ОПЕРАЦИИ С GROUP_CODE=16
            if (((BUseRefNastr & 16) == 16) && (ListParams.ParamNames.IndexOf("@OtborOper,") == -1))
            {
                ListParams.ParamNames += "@OtborOper,";
                ListParams.ParamValues += "16,";
            }
            //СЧЕТА УЧЕРЕЖДЕНИЙ
            if (((BUseRefNastr & 32) == 32) && (ListParams.ParamNames.IndexOf("@used_account_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_account_type_code,";
                ListParams.ParamValues += "USE_TYPE_ACC_UCHR,";
            }
            //ПОЧТОВОЕ УЧРЕЖДЕНИЕ
            if (((BUseRefNastr & 64) == 64) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_POST,";
            }
            //ПОЛУЧАТЕЛЬ ПЛАТЕЖА
            if (((BUseRefNastr & 128) == 128) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_UCHR,";
            }
            //БЮДЖЕТОРАСПОРЯДИТЕЛИ (ЗАКУПКИ)
            if (((BUseRefNastr & 256) == 256) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_GZ_BUY,";
            }
            //ПЛАТЕЛЬЩИКИ (ЗАКУПКИ)
            if (((BUseRefNastr & 512) == 512) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_GZ_ORG,";
            }
            //ВЫЯВЛЕННЫЕ НЕЗАКОННОСТИ (ЗАКУПКИ)
            if (((BUseRefNastr & 1024) == 1024) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_GZ_COOR,";
            }
            //ОРГАНИЗАЦИИ-ПОСТАВЩИКИ (ЗАКУПКИ)
            if (((BUseRefNastr & 2048) == 2048) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_GZ_RECEIVE,";
            }
            //ВЫВОД В ЖУРНАЛ УЧЕТА REFERS
            if (((BUseRefNastr & 4096) == 4096) && (ListParams.ParamNames.IndexOf("@used_corr_type_code,") == -1))
            {
                ListParams.ParamNames += "@used_corr_type_code,";
                ListParams.ParamValues += "USE_TYPE_CORR_DICT,";
            }
            //ВЫВОД В ЖУРНАЛ УЧЕТА с ВИДОМ СУММ НАЗНАЧЕНИЯ
            if (((BUseRefNastr & 16384) == 16384) && (ListParams.ParamNames.IndexOf("@used_sumkind_code,") == -1))
            {
                // Bits 16384 and 32768 share @used_sumkind_code and pass the bit value itself as
                // the parameter value; with both set, only 16384 is sent.
                ListParams.ParamNames += "@used_sumkind_code,";
                ListParams.ParamValues += "16384,";
            }
            if (((BUseRefNastr & 32768) == 32768) && (ListParams.ParamNames.IndexOf("@used_sumkind_code,") == -1))
            {
                ListParams.ParamNames += "@used_sumkind_code,";
                ListParams.ParamValues += "32768,";
            }
        }
    }
}
