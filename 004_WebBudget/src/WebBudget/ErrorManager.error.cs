/*
 * Turns an exception into one combined error text. The text holds a heading, an optional extra
 * message, and sections with the messages, help links and stack traces that ErrorAjaxInnerEx
 * gathers from the whole inner-exception chain. When the current request is marked as AJAX, the
 * response content is replaced with status 555 and either the bare exception message or the full
 * text, and the response is ended. When the method runs to its end, the text is logged and
 * returned wrapped in a new Exception for the caller to throw.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Web;

using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;


using Allabex.Core.Logging;
using Allabex.Core.DomainObjects.Settings;
using System.ServiceModel;
using Allabex.WCF.UploadService.Client;
using System.ServiceModel.Channels;
using Allabex.Webservice;
using Allabex.WCF.Common;

namespace WebBudget {
    /// <summary>
    /// Класс отвечает за обработку ошибочных/неординарных ситуаций
    /// </summary>
    public class ErrorManager {
        public static Exception ErrorAJAX(Exception ex) {
            // Same as the two-argument overload with an empty extra message.
            return ErrorAJAX(ex, string.Empty);
        }
        public static Exception ErrorAJAX(Exception ex, string additionalMessage) {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("Ошибка AJAX-вызова!");
            
            try {
                if (!Utils.IsStringEmpty(additionalMessage)) {
                    messageBuilder.AppendLine(additionalMessage);
                }
                // Each entry pairs a property to collect with the heading printed above it. A
                // heading is written only when at least one exception in the chain has a non-empty
                // value for that property.
                Dictionary<ExLogProperty, string> innerPropValues = new Dictionary<ExLogProperty, string>();
                innerPropValues.Add(ExLogProperty.Message, "СООБЩЕНИЕ:");
                innerPropValues.Add(ExLogProperty.HelpLink, "ОПИСАНИЕ:");
                innerPropValues.Add(ExLogProperty.StackTrace, "СТЕК:");

                foreach (KeyValuePair<ExLogProperty, string> kvp in innerPropValues) {
                    StringBuilder builder = new StringBuilder();
                    ErrorAjaxInnerEx(builder, ex, kvp.Key);
                    if (!Utils.IsStringEmpty(builder.ToString())) {
                        messageBuilder.AppendLine(kvp.Value);
                        messageBuilder.Append(builder.ToString());
                    }
                }
                // A request counts as AJAX when the extAjax header is "true" or the isAjax request
                // value is "1"; otherwise nothing is written to the response. An exception thrown
                // here, for example with no current HttpContext, is caught below and its message
                // added to the text.
                if (HttpContext.Current.Request.Headers["extAjax"] == "true" || HttpContext.Current.Request["isAjax"] == "1") {
                    string exMess = ex.Message.ToLower().Trim();
                    // Messages starting with #err# or #msg# (checked after lowercasing and
                    // trimming) are sent as they are, so the client receives only that message
                    // without the heading or stack details.
                    bool IsErrCode = (exMess.IndexOf("#err#") == 0 || exMess.IndexOf("#msg#") == 0);
                    HttpContext.Current.Response.ClearContent();
                    HttpContext.Current.Response.StatusCode = 555;
                    HttpContext.Current.Response.StatusDescription = "Internal Error";
                    HttpContext.Current.Response.Write((IsErrCode) ? ex.Message : messageBuilder.ToString());
                    HttpContext.Current.Response.End();
                }
            } catch (Exception e2) {
                //если во время обработки Exception вылетело еще исключение
                messageBuilder.AppendLine(e2.Message);
            }
            Logger.Error(messageBuilder.ToString());
            return new Exception(messageBuilder.ToString());
        }
        
        protected enum ExLogProperty { Message, HelpLink, StackTrace }
        

        /// <summary>
        /// Recurses into InnerException before appending, so the innermost value comes first and
        /// the outermost last; for A wrapping B, Message yields B's message and then A's. Empty
        /// values are skipped.
        /// </summary>
        protected static void ErrorAjaxInnerEx(StringBuilder message, Exception ex, ExLogProperty prop) {
            if (ex.InnerException != null) {
                ErrorAjaxInnerEx(message, ex.InnerException, prop);
            }
            string strProp = null;
            switch (prop) {
                case ExLogProperty.Message: strProp = ex.Message; break;
                case ExLogProperty.HelpLink: strProp = ex.HelpLink; break;
                case ExLogProperty.StackTrace: strProp = ex.StackTrace; break;
                default: return;
            }
            if (!Utils.IsStringEmpty(strProp)) {
                message.AppendLine(strProp);
            }
        }
    }
}
