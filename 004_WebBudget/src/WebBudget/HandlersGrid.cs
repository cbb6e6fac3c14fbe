using System.Web;
using System.Web.SessionState;

namespace WebBudget
{
    /// <summary>
    /// Обработчик Handlers/HandlersGrid.ashx (адрес ProxyURL модели грида списка): ac=getdata -
    /// страница записей списка из кеша (rn - CacheID параметров списка), начиная с записи start,
    /// не более limit записей; переданный filter ("колонка#значение;...") сначала фильтрует список.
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
            if (!Utils.IsStringsEqual(context.Request["ac"], "getdata"))
                throw new System.Exception(string.Format("Неизвестное действие [{0}]", context.Request["ac"]));

            List list = List.Get(context.Request["rn"]);
            if (context.Request["filter"] != null)
                list.SetFilter(context.Request["filter"], false);

            context.Response.ContentType = "text/plain";
            context.Response.Write(ExtJSPattern.ExtGridModel.GetJsonDataPage(list.FilteredSource, context.Request["start"], context.Request["limit"]));
        }
    }
}
