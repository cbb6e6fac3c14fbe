using System.Web;
using System.Web.SessionState;

namespace WebBudget
{
    /// <summary>
    /// Обработчик Handlers/HandlersGrid.ashx (адрес ProxyURL модели грида списка): ac=getdata -
    /// страница записей списка из кеша (rn - CacheID параметров списка), начиная с записи start,
    /// не более limit записей; переданный filter ("колонка#значение;...") сначала фильтрует список.
    /// Ошибка пишется в ответ текстом.
    /// </summary>
    public class HandlersGrid : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.ContentType = "text/plain";
            try
            {
                if (!Utils.IsStringsEqual(context.Request["ac"], "getdata"))
                    throw new System.Exception(string.Format("Неизвестное действие [{0}]", context.Request["ac"]));

                List list = List.Get(context.Request["rn"]);
                if (context.Request["filter"] != null)
                    list.SetFilter(context.Request["filter"], false);

                context.Response.Write(ExtJSPattern.ExtGridModel.GetJsonDataPage(list.FilteredSource, context.Request["start"], context.Request["limit"]));
            }
            catch (System.Exception ex)
            {
                // ошибка - текстом ответа с кодом 500 (у обработчика нет страницы ошибки)
                Logger.Error(string.Format("Ошибка получения записей списка [{0}]", ex.Message));
                context.Response.StatusCode = 500;
                context.Response.Write(ex.Message);
            }
        }
    }
}
