/*
 * Calls a remote SOAP file service to upload a file, fetch one, or run a test call, gated by the
 * UseUploadService setting. Each public method first gets the address through GetServiceUrl, which
 * checks the gate and the UploadServiceUrl setting. It then creates a new client proxy for that
 * one call. The service reports failure through a byte out value, and any value above zero is
 * turned into an exception carrying the service's message.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace WebBudget
{
    public static class PrimaryRemoteService
    { 
        public static bool UseRemoteService
        {
            get
            {
                // The setting is read on every access, so a change applies to the next call. A
                // missing or empty value is logged and treated as off.
                string value = Utils.GetConfigSettingValue("UseUploadService");
                if (Utils.IsStringEmpty(value))
                {
                    Logger.Error("Не задано значение настройки UseUploadService. Возвращаем false.");
                    return false;
                }

                // Case is ignored, so "TRUE" turns the service on, while any other text such as
                // "1" or "yes" leaves it off.
                return value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            }            
        }

        private static string GetServiceUrl()
        {
            if (!UseRemoteService)
            {
                throw new Exception("Значение настройки UseUploadService запрещает использование удаленного сервиса.");
            }

            string url = Utils.GetConfigSettingValue("UploadServiceUrl");

            if (Utils.IsStringEmpty(url) || !url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Некорректное значение настройки UploadServiceUrl.");
            }

            return url;
        }

        public static string UploadFile(string fName, byte[] data)
        {
            var uService = new UploadService(GetServiceUrl());

            byte err_flag;
            string result = uService.UploadFile(fName, data, out err_flag);
            // On failure the returned string is the error text rather than a result.
            if (err_flag > 0)
            {
                throw new Exception(result);
            }
            return result;
        }

        public static string Test()
        {
            var uService = new UploadService(GetServiceUrl());
            // The test call has no error flag, and its string is returned as is.
            return uService.Test();
        }

        public static byte[] GetFile(string fName)
        {
            var uService = new UploadService(GetServiceUrl());

            byte err_flag;
            byte[] result = uService.GetFile(fName, out err_flag);
            if (err_flag > 0)
            {
                // On failure the error text arrives as UTF-8 bytes in the same array that normally
                // holds the file content.
                string errMsg = System.Text.Encoding.UTF8.GetString(result);
                throw new Exception(errMsg);
            }
            return result;
        }

        [WebServiceBinding(Namespace = "http://www.allabex.ru/")]
        private class UploadService : SoapHttpClientProtocol
        {
            public UploadService(string url)
            {
                Url = url;
            }

            [SoapDocumentMethod("http://www.allabex.ru/Test", RequestNamespace = "http://www.allabex.ru/", ResponseNamespace = "http://www.allabex.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            public string Test()
            {
                // A wrapped SOAP call returns the method result at index 0, followed by out
                // parameters in signature order. So in the other two calls err_flag sits at index
                // 1.
                object[] results = Invoke("Test", new object[0]);
                return ((string)(results[0]));
            }

            [SoapDocumentMethod("http://www.allabex.ru/UploadFile", RequestNamespace = "http://www.allabex.ru/", ResponseNamespace = "http://www.allabex.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            public string UploadFile(string fName, byte[] data, out byte err_flag)
            {
                object[] results = Invoke("UploadFile", new object[] {
                        fName,
                        data});
                err_flag = ((byte)(results[1]));
                return ((string)(results[0]));
            }

            [SoapDocumentMethod("http://www.allabex.ru/GetFile", RequestNamespace = "http://www.allabex.ru/", ResponseNamespace = "http://www.allabex.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            public byte[] GetFile(string fName, out byte err_flag)
            {
                object[] results = Invoke("GetFile", new object[] {
                        fName});
                err_flag = ((byte)(results[1]));
                return ((byte[])(results[0]));
            }
        }
    }
}
