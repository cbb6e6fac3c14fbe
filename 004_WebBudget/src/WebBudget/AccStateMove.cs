/*
 * Builds a document list from ListParameters. The constructor sets the parameters, then builds the
 * schema and columns, registers the list in the cache, saves the parameters, and finally loads the
 * rows and the grid model. Each step uses fields set by the steps before it.
 */
using System;
using System.Data;
using System.Web.UI;
using Allabex.Core;
using Allabex.Core.Configuration;
using Allabex.Core.DomainObjects;
using Allabex.Core.Data;
using Allabex.Core.MetaData;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Webservice.Lib;
using ExtJSPattern;

namespace WebBudget
{
    /// <summary>
    /// Список. Связанные документы
    /// </summary>
    public partial class AccStateMove : DocumentList
    {
        /// <summary>
        /// Конструктор списка документов
        /// </summary>
        /// <param name="listParameters"></param>
        public AccStateMove(ListParameters listParameters)
            : base()
        {
            ListParams = listParameters;

            Schema = FormSchema.GetAccStateMoveScheme(ListParams.ObjectCode, ListParams.LinkVar,
                ListParams.IsGrp, ListParams.Field);
            PrepareListColumns();
            // добавляем в кеш objState для ExtViewportClient
            WBCache.Set(this, "list" + ListParams.CacheID, 0);

            listParameters.Save();
            listParameters.RemoveUnusedColumns = false;
            DefineListData();
            DefineGridModel();
        }

        private DataSet LoadList(ListParameters listParameters)
        {
            // Only the part of Mode before the first underscore counts. Both accstmovectrl and
            // accstmovectrl_x pick LoadListMoveCtrl, while a null, empty or any other mode falls
            // back to LoadListAccMove.
            var listMode = !Utils.IsStringEmpty(listParameters.Mode) ?
                listParameters.Mode.Split('_')[0] : "";
            switch (listMode)
            {
                case "accstmovectrl":
                    return LoadListMoveCtrl(listParameters);
                default:
                    return LoadListAccMove(listParameters);
            }
        }

        private void DefineListData()
        {
            DataSet dsList = LoadList(ListParams);
            SourceDT = dsList.Tables[0];
            GridSettID = Utils.GridID(SourceDT);
            GridSettings = ExtJSPattern.ExtGridModel.GetColumnsSettings(GridSettID);
            // Saved column, filter and sort settings are looked up by an id computed from the
            // loaded table. They are placed in ListParams before the unused columns are removed
            // and the filter and ordering steps run.
            ListParams.StrFilterValue = ExtJSPattern.ExtGridModel.GetFilterSettings(GridSettID);
            ListParams.StrOrderValue = ExtJSPattern.ExtGridModel.GetSortSettings(GridSettID);
            RemoveRawUnusedColumns();
            DoFilter();
            PrepareRawDocListForOrder();
        }

    }
}
