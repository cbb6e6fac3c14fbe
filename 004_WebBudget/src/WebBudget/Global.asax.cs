/*
 * Sets up the budget web application when it starts and turns unhandled request errors into either
 * a redirect to an error page or a short inline message. Startup installs the web application
 * context, loads system settings from the domain objects assembly, creates a debug-level logger,
 * registers transform elements from three model assemblies and registers a thread-pool background
 * handler. The error handler passes the exception to the error page through session state, keyed
 * by a number carried in the query string.
 */
using System;
using System.Web;
using Allabex.Core;
using Allabex.Core.Logging;
using Allabex.Core.Configuration;
using Allabex.Core.EOD.Models;
using Allabex.Core.Multithreading;
using System.Reflection;
using Allabex.Core.EOD.Models.DocumentTransformer.TransformTemplate;
using System.Web.Hosting;

namespace WebBudget
{
    public class Global : Allabex.Core.WebApplication
    {
        public Global()
        {
            InitializeComponent();
        }

        public override void OnApplicationStart()
        {
            // The context and the current application are assigned before the settings, logging
            // and registration calls that follow.
            ApplicationContext.Current = new WebApplicationContext();
            WebApplication.Current = this;
            SystemSettings.Initialize("Allabex.Budget.DomainObjects.dll", true);
            Loggers.CreateDefaultLogger(LogLevel.Debug);
            TransformElementRegistrator.Register(Assembly.Load("Allabex.Core.EOD.Models"));
            TransformElementRegistrator.Register(Assembly.Load("Allabex.Meta.EOD.Models"));
            TransformElementRegistrator.Register(Assembly.Load("Allabex.Budget.EOD.Models"));
            MTManager.RegisterBGHandler<BackgroundHandler>(BGHandlerTypes.ThreadPool);
        }

        public override Assembly WebAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public override void Application_Error(object sender, EventArgs e)
        {
            // When debugState is "system" (compared case-insensitively), the method returns and
            // leaves the error to ASP.NET's default handling.
            string debugState = System.Configuration.ConfigurationManager.AppSettings["debugState"];
            if (string.Compare(debugState, "system", true) == 0)
                return;
            if (HttpContext.Current == null)
                return;
            Exception ex = null;
            try
            {
                // Only the inner exception of the last error is kept. ClearError then stops
                // ASP.NET from rendering its own error page.
                ex = Server.GetLastError().InnerException;
                Server.ClearError();
                Random rand = new Random(DateTime.Today.Second);
                int number = rand.Next();
                if (Session != null)
                {
                    // FormError.aspx can look up the exception under "ex" plus the number passed
                    // in its query string.
                    Session["ex" + number] = ex;
                    Response.Redirect("FormError.aspx?number=" + number);
                }
                else
                {
                    // With no session, rethrowing sends control to the catch block, which writes
                    // the fallback page instead.
                    throw ex;
                }
            }
            catch (Exception anyException)
            {
                if (ex != null)
                {
                    string message = ex.Message;
                }
                Response.Write("К сожалению произошла критическая ошибка.<br>");
                Response.Write("Нажмите кнопку 'Назад' в браузере и попробуйте ещё раз.<br>");
                Response.Write("<hr><br>");
                // The message and help link are HTML-encoded before they are written into the
                // response.
                Response.Write(HttpUtility.HtmlEncode(anyException.Message) + "<br>");
                Response.Write(HttpUtility.HtmlEncode(anyException.HelpLink));
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Type t = typeof(HttpRuntime);
            // Reads the static _theRuntime field through reflection, then reads that instance's
            // private shutdown message and stack.
            HttpRuntime httpRuntime = (HttpRuntime)t.InvokeMember("_theRuntime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetField, null, null, null);
            if (httpRuntime != null)
            {
                string shutDownMessage = (string)t.InvokeMember("_shutDownMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, httpRuntime, null);
                string shutDownStack = (string)t.InvokeMember("_shutDownStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, httpRuntime, null);
            }
        }

        private void InitializeComponent()
        {
        }
    }
}
