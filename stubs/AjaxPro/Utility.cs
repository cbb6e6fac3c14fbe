// Stand-in for AjaxPro's Utility.RegisterTypeForAjax: puts on the current page a script
// reference to ajaxpro/<Type full name>,<Assembly name>.ashx, the client proxy that
// AjaxHandlerFactory writes for the type's [AjaxMethod]s.
using System;
using System.Web;
using System.Web.UI;

namespace AjaxPro
{
    public static class Utility
    {
        public static void RegisterTypeForAjax(Type type)
        {
            Page page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null)
                throw new InvalidOperationException("RegisterTypeForAjax is called while a page is being handled.");
            page.ClientScript.RegisterClientScriptInclude(typeof(Utility), "ajaxpro:" + type.AssemblyQualifiedName, GetUrl(type));
        }

        /// <summary>~/ajaxpro/Namespace.Type,Assembly.ashx made absolute for the application.</summary>
        public static string GetUrl(Type type)
        {
            return VirtualPathUtility.ToAbsolute("~/ajaxpro/" + type.FullName + "," + type.Assembly.GetName().Name + ".ashx");
        }
    }
}
