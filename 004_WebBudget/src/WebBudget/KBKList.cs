/*
 * Dictionary list that loads KBK rows through a domain adapter. LoadList copies the date, document
 * code, code field, correspondence values, accounts and every KBK component from ListParameters
 * into one identifier. It then runs the adapter's LoadOutcome through DomainProxy, keeps the
 * returned schema in TableSchemaCollection and returns the data set. On error, context text is
 * appended to HelpLink and the exception is thrown again.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ExtJSPattern;
using Allabex.Core;
using Allabex.Core.Configuration;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects;
using Allabex.Core.Data;
using Allabex.Core.Identifiers;
using Allabex.Core.MetaData;
using Allabex.Webservice.Lib;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Budget.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeFilters;

namespace WebBudget
{
    /// <summary>
    /// Список KBK
    /// </summary>
    public class KBKList : DictionaryList
    {
        /// <summary>
        /// Список КБК
        /// </summary>
        public TableSchemaCollection TableSchemaCollection { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="listParameters"></param>
        public KBKList(ListParameters listParameters)
            : base(listParameters) { }

        public override DataSet LoadList(ListParameters lp)
        {
            try
            {
                DictionaryKBKIdentifier outcomeIdentifier = new DictionaryKBKIdentifier();
                outcomeIdentifier.Date = lp.Date;
                outcomeIdentifier.FilterData.DocCode = lp.ObjectCode;
                outcomeIdentifier.CodeField = lp.CodeField;
                outcomeIdentifier.CodeFieldName = lp.CodeFieldName;
                outcomeIdentifier.Corr1 = lp.Corr1;
                outcomeIdentifier.Corr2 = lp.Corr2;
                outcomeIdentifier.Bcorr = lp.Bcorr;
                outcomeIdentifier.BkType = lp.BkType;
                outcomeIdentifier.Account1 = lp.Account1;
                outcomeIdentifier.Account2 = lp.Account2;
                outcomeIdentifier.KBK.Dep = lp.KBK.Dep;
                outcomeIdentifier.KBK.Div = lp.KBK.Div;
                outcomeIdentifier.KBK.Tgt = lp.KBK.Tgt;
                outcomeIdentifier.KBK.Exp = lp.KBK.Exp;
                outcomeIdentifier.KBK.AddBk = lp.KBK.AddBK;
                outcomeIdentifier.KBK.Item = lp.KBK.Item;
                outcomeIdentifier.KBK.Lcl = lp.KBK.Lcl;
                outcomeIdentifier.KBK.Src = lp.KBK.Src;
                outcomeIdentifier.KBK.Svc = lp.KBK.Svc;
                outcomeIdentifier.KBK.Prg = lp.KBK.Prg;
                outcomeIdentifier.KBK.Prp = lp.KBK.Prp;
                outcomeIdentifier.KBK.Inc = lp.KBK.Inc;

                // The command receives the filter only through this identifier; the other two
                // argument slots are null.
                var arguments = new LoadCommandArguments(null, null, outcomeIdentifier);
                var adapter = new DictionaryKBKAdapter();
                // ссылка на источник данных исходит из аргументов команды, в которые
                // мы по возможности должны помещать всю необходимую информацию
                var result = DomainProxy<DocumentKBKSelectOutcome>.ExecuteCommand(adapter.LoadOutcome, arguments);
                // TableSchemaCollection is overwritten on each successful call and is null when
                // the result carries no schema.
                TableSchemaCollection = result.DataSchema == null ? null : result.DataSchema;
                return result.Data;
            }
            catch (SqlException sqlex)
            {
                // SQL errors are caught first, so they get only the procedure, message and line
                // text and not the generic text below. Appending to a null HelpLink simply yields
                // the new text.
                sqlex.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sqlex.Procedure, sqlex.Message, sqlex.LineNumber);
                throw sqlex;
            }
            catch (Exception e)
            {
                // Every other exception gets the list-loading message appended, with no separator
                // from any HelpLink text already present, and the same object is thrown again.
                e.HelpLink += "Ошибка при получении списка документов";
                throw e;
            }
        }
    }
}
