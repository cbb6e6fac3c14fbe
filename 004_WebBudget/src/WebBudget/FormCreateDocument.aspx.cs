/*
 * Backs a page that creates a document and then runs a server-side creation command for it. On
 * load it reads objcode and rn from the query string, builds a Document, caches its data, sets up
 * hidden fields and button handlers, and stores the document and a copy of its values in WBCache
 * under keys ending in rn. The page's view state is also kept in session under that rn. The client
 * then calls the AJAX method with the same rn. That method takes the cached document, builds an
 * execute statement from its schema, runs it, and returns the first row it yields, so Page_Load
 * must have run for that rn first.
 */
namespace WebBudget
{
    #region Using directives

    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data;
    using AjaxPro;
    #endregion
    
    /// <summary>
    /// Страница создания документа Роспись
    /// </summary>
    public class FormCreateDocument : System.Web.UI.Page, IRequiresSessionState
    {
        protected Literal pageTitle;
        protected Panel pnContainer;
        protected Button btExec;
        protected Button btCancel;
        protected HtmlForm Form1;

        private IForm m_document;
        private string m_randomNumber;
        private string m_documentCode;
        private string m_documentLink;

        protected override object LoadPageStateFromPersistenceMedium()
        {
            // View state lives in session, not in the page, with one slot per rn value; it is null
            // when nothing was saved for that rn.
            return Session["documentViewStateP" + Request.QueryString["rn"]];
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["documentViewStateP" + Request.QueryString["rn"]] = viewState;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormCreateDocument));

            GetRequestParams();

            // The link is always "-1" here (see GetRequestParams), and the third argument is
            // passed as null.
            m_document = new Document(m_documentCode, m_documentLink, null, m_randomNumber);            

            m_document.CacheData();                
            InitWebForm();
            // This key must match the one CreateDocument_SvRospis builds from the rn it receives,
            // or that method finds no document.
            WBCache.Set(m_document, "document" + m_randomNumber);
            // A separate copy of the values is cached under its own rn-suffixed key, apart from
            // the document itself.
            WBCache.Set(m_document.Data.Values.Copy(), "documentcopyds" + m_randomNumber);
        }

        /// <summary>
        /// Получение параметров, переданных через строку запрса
        /// </summary>
        private void GetRequestParams()
        {            
            m_documentCode = Request.QueryString["objcode"];
            m_randomNumber = Request.QueryString["rn"];
            m_documentLink = "-1";
        }

        private void InitWebForm()
        {   
            //Для глобальных переменных
            ClientScript.RegisterHiddenField("m_documentCode", m_documentCode);            
            // The client script reads rn from this hidden field and must send it back to the AJAX
            // method.
            ClientScript.RegisterHiddenField("m_rn", m_randomNumber);
            ClientScript.RegisterHiddenField("m_RealServerAddress", PathProvider.Current.RealServerAddress);
            
            //Устанавливаем обработчик
            btCancel.Attributes["onclick"] = "self.close(); return false;";
            // Returning false stops the postback, so the button only runs the client function.
            btExec.Attributes["onclick"] = "CreateDocument_SvRospis(); return false;";

            //Устанавливаем название формы
            pageTitle.Text = m_document.Schema.Properties.Name;
        }

        /// <summary>
        /// Read-write session access is requested because WBCache is read inside this static
        /// method.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static DataRow CreateDocument_SvRospis(string[] controlsName, string[] texts, string[] values, string randomNumber)
        {
            Document document = WBCache.Get("document" + randomNumber) as Document;
            
            string backupInfo = "unknown";
            try 
            {
                // A missing entry means Page_Load did not run for this rn or the entry is gone;
                // ErrorAJAX wraps the exception.
                if (document == null)
                {
                    throw new Exception("Не извлечен из кеша document" + randomNumber);
                }

                // backupInfo stays "unknown" until the schema code is read, so error messages name
                // the document when they can.
                backupInfo = document.Schema.Properties.Code;
                
                Logger.Info(String.Format("Начало сохранения данных создаваемого документа {0}", backupInfo));

                Logger.Info(String.Format("Конец сохранения данных создаваемого документа {0}", backupInfo));
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex, String.Format("Ошибка при сохранении значений создаваемого документа [{0}]",
                    backupInfo));
            }

            string info = "unknown";

            try
            {
                string execSqlObjects = document.Schema.ValueInSchemaProperties("EXECUTE_SQL_OBJECTS").Trim();

                // The first word is checked. "exec p 1" stays as it is, while "p 1" becomes
                // "execute p 1". An empty property gives "execute ".
                info = Utils.IsStringsEqual(execSqlObjects.Split(' ')[0], "exec") || 
                    Utils.IsStringsEqual(execSqlObjects.Split(' ')[0], "execute") 
                        ? execSqlObjects
                        : String.Format("execute {0}", execSqlObjects);

                Logger.Info(String.Format("Процедура создания документа {0} :: {1}", backupInfo, info));

                Logger.Info(string.Format("Начало вызова {0}", info));

                DataSet ds = SqlCommon.ExecuteDataSet(info);

                Logger.Info(string.Format("Конец вызова {0}", info));

                // No table or no rows counts as a failure, so the indexing below is always given a
                // row.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    throw new Exception("Сервер не вернул данные");

                Logger.Info(String.Format("Конец создания документа {0}", backupInfo));

                return ds.Tables[0].Rows[0];
            }
            catch (Exception ex)
            {
                // info holds the command text, or "unknown" if the failure came before it was
                // built.
                throw ErrorManager.ErrorAJAX(ex, String.Format("Ошибка создания документа [{0}]\r\n[{1}]", backupInfo, info));
            }
        }
    }
}
