/*
 * Loads the list of budget obligation documents for a set of list parameters. The parameter fields
 * are copied onto a selection identifier, the budget classification is parsed from its serialized
 * string, and a domain load command returns the DataSet. On any failure, context text is appended
 * to the exception's HelpLink and the exception is thrown again.
 */
using System;
using Allabex.Budget.DomainObjects.Adapters.MacroAdapters;
using Allabex.Budget.DomainObjects.OutcomeIdentifiers.MacroIdentifiers;
using Allabex.Core.DomainObjects;
using Allabex.Core.Data;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects;
using System.Data;
using System.Web.UI;
using Allabex.Webservice.Lib;

namespace WebBudget
{
    /// <summary>
    /// Класс модели списка БО  
    /// </summary>
    public class BOList : DictionaryList
    {
        /// <summary>
        /// Создает экземпляр списка по заданным параметрам
        /// </summary>
        /// <param name="listParameters">Параметры для построения списка</param>
        public BOList(ListParameters listParameters)
            : base(listParameters)
        {
        }

      
        /// <summary>
        /// Загружает список по заданным параметрам
        /// </summary>
        /// <param name="lp">Параметры для загрузки</param>
        /// <returns>Возвращает загруженный набор данных</returns>
        public override System.Data.DataSet LoadList(ListParameters lp)
        {
            try
            {
                var boSelectIdentifier = new BOSelectIdentifier(lp.ObjectCode, null);

                boSelectIdentifier.Corr1 = lp.sCorr1;
                boSelectIdentifier.Corr2 = lp.sCorr2;
                boSelectIdentifier.Account1 = lp.sAccount1;
                boSelectIdentifier.Account2 = lp.sAccount2;
                boSelectIdentifier.Ccorr1 = lp.Ccorr1;
                boSelectIdentifier.Ccorr2 = lp.Ccorr2;
                boSelectIdentifier.Caccount1 = lp.Caccount1;
                boSelectIdentifier.Caccount2 = lp.Caccount2;
                boSelectIdentifier.CDate = lp.Date;
                boSelectIdentifier.CNumBO = lp.CNumBO;
                boSelectIdentifier.Sumkind = lp.Sumkind;
                boSelectIdentifier.IsPP = lp.IsPP;
                boSelectIdentifier.IsDraft = lp.IsDraft;
                // SBKvalues is parsed into a DataSet, and the classification is taken from the
                // first row of the first table. With no rows, the indexing throws and the general
                // catch below handles it.
                DataSet ScipBkSet = Utils.GetDataSetFromSTRData(new string[] { lp.SBKvalues }, true);
                boSelectIdentifier.KBK = Allabex.Meta.DomainObjects.OutcomeIdentifiers.KBKObject.GetBkFromDataRow(ScipBkSet.Tables[0].Rows[0]);

                var arguments = new LoadCommandArguments(null, null, boSelectIdentifier);

                var outcome = DomainProxy<DocumentListOutcome>.ExecuteCommand(new DomainCommand<DocumentListOutcome>(new BOSelectAdapter().LoadOutcome), arguments);
                return outcome.Data;
            }
            catch (System.Data.SqlClient.SqlException sql_e)
            {
                // Appends the SQL procedure, message and line number to HelpLink, so the caller
                // sees them with the error.
                sql_e.HelpLink += string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", sql_e.Procedure, sql_e.Message,sql_e.LineNumber);
                throw sql_e;
            }
            catch (Exception e)
            {
                // Adds a list-loading error note to HelpLink and throws the same exception again.
                e.HelpLink += "Ошибка при получении списка БО";
                throw e;
            }
        }
    }

}
