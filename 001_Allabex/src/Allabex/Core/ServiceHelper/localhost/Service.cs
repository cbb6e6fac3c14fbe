/*
 * Client for a remote SOAP command-execution method. Execute packs the assembly, type and method
 * names, connection string, timeout, code, compression flag and argument array into one Invoke
 * call, and returns the first result cast to a byte array for the caller to decode.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Allabex.Core.ServiceHelper.localhost
{
    /// <summary>
    /// Клиент веб-сервиса выполнения команд сервера приложений: вызывает метод типа из сборки
    /// сервера с аргументами команды и возвращает сериализованный результат.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/Execute", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[] Execute(string assemblyName, string fullTypeName, string methodName, string connectionString, int commandTimeout,
            string code, bool implementComression, object[] arguments)
        {
            // The array order must match this method's parameter list, because Invoke maps the
            // values onto the request message by the calling method's parameters.
            object[] results = Invoke("Execute", new object[] { assemblyName, fullTypeName, methodName, connectionString, commandTimeout, code, implementComression, arguments });
            // The response has a single return value, and a null body casts to null rather than
            // throwing.
            return (byte[])results[0];
        }
    }
}
