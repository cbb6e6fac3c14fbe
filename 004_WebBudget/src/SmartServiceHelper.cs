using System;
using Allabex.Core.ServiceHelper.localhost;
using System.Net;
using System.Web.Services.Protocols;

// Beside its only caller, Allabex.Reports.WebReports: in the global namespace this CommandArguments
// would hide Allabex.Core.Data.CommandArguments from every file that imports it.
namespace Allabex.Reports {

/// <summary>
/// Аргументы вызова метода сервера
/// </summary>
public class CommandArguments
{
    /// <summary>
    /// код процесса 
    /// </summary>
    private string m_code = "";

    /// <summary>
    /// Код процесса
    /// </summary>
    public string Code
    {
        set { m_code = value; }
        get { return m_code; }
    }

    /// <summary>
    /// Аргументы метода
    /// </summary>
    private object[] m_arguments;

    /// <summary>
    /// Таймаут выполнения метода
    /// </summary>
    private int m_commandTimeout;

    /// <summary>
    /// Строка подключения
    /// </summary>
    private string m_connectionString;

    /// <summary>
    /// Параметр необходимости кэширования
    /// </summary>
    private bool m_isCaching;

    /// <summary>
    /// Параметр необходимости кэширования
    /// </summary>
    public bool IsCaching
    {
        get { return m_isCaching; }
        set { m_isCaching = value; }
    }
    
    /// <summary>
    /// Строка подключения
    /// </summary>
    public string ConnectionString
    {
        get { return m_connectionString; }
        set { m_connectionString = value; }
    }

    /// <summary>
    /// Таймаут выполнения метода
    /// </summary>
    public int CommandTimeout
    {
        get { return m_commandTimeout; }
        set { m_commandTimeout = value; }
    }

    /// <summary>
    /// Аргументы метода
    /// </summary>
    public object[] Arguments
    {
        get { return m_arguments; }
        set { m_arguments = value; }
    } 

    /// <summary>
    /// Class accessor
    /// </summary>
    /// <param name="pos">Index</param>
    /// <returns></returns>
    public object this[int pos]
    {
        // Throws if Arguments is null or pos is outside its range.
        set { m_arguments[pos] = value; }
        get { return m_arguments[pos]; }
    }

    /// <summary>
    /// Версия запущенного приложения
    /// </summary>
    private string m_clickOnceVersion;

    /// <summary>
    /// /// Версия запущенного приложения
    /// </summary>
    public string ClickOnceVersion
    {
        get { return m_clickOnceVersion; }
        set { m_clickOnceVersion = value; }
    }

    /// <summary>
    /// Место расположения последней версии приложения
    /// </summary>
    private string m_clickOnceUpdateLocation;

    /// <summary>
    /// Место расположения последней версии приложения
    /// </summary>
    public string ClickOnceUpdateLocation
    {
        get { return m_clickOnceUpdateLocation; }
        set { m_clickOnceUpdateLocation = value; }
    }

    /// <summary>
    /// ToString awer :)
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // ConnectionString is left out of this text.
        string txt = string.Format(
                        "Code=[{0}] TimeOut=[{1}] IsCaching=[{2}] ClickOnceVersion=[{3}]"
                        , Code, CommandTimeout, IsCaching, ClickOnceVersion);
        int i = 0;
        if (m_arguments != null)
            foreach (object o in m_arguments)
                txt += string.Format(" arg{0}=[{1}]", i++, o);
        return txt;
    }
}

/// <summary>
/// Конструктор для работы с веб-сервисом
/// </summary>
public class SmartServiceHelper
{
    /// <summary>
    /// Получение экземпляра веб-сервиса
    /// </summary>
    /// <returns>Экземпляр веб-сервиса</returns> 
    public static Service GetInstance()
    {
        // Builds a new proxy on each call; any failure is rethrown with the original as
        // InnerException.
        try
        {
                       
            Service serviceWork = new Service();

            // Url полностью берется из конфигурационного файла
            serviceWork.Url = WebBudget.Utils.GetConfigSettingValue("Smart_WS");
            
            // The proxy timeout is in milliseconds, so 60000 is 60 seconds per call.
            serviceWork.Timeout = 60000;
            // Sends the credentials of the identity the process runs under.
            serviceWork.UseDefaultCredentials = true;
            return serviceWork;
        }
        catch (Exception ex)
        {
            throw new Exception("Ошибка соединения с веб-сервисом.", ex);
        }
    }

    /// <summary>
    /// Метод для выполнения команд на сервере
    /// </summary>
    /// <param name="assemblyName">Имя сборки</param>
    /// <param name="fullTypeName">Полное имя типа</param>
    /// <param name="methodName">Имя метода</param>
    /// <param name="implementComression">Применять ли сжатие</param>
    /// <param name="arguments">Аргументы для вызова метода</param>
    /// <returns></returns> 
    public static byte[] ExecuteServiceCommand(string assemblyName, string fullTypeName, string methodName, bool implementComression, CommandArguments arguments)
    {
        // The proxy is built before arguments is touched, so a null arguments throws
        // NullReferenceException on the next line.
        Service serviceWork = GetInstance();
        // Defaults are written back into the caller's object, so after the call it holds 60 and
        // the configured connection string.
        if (arguments.CommandTimeout == 0)
            arguments.CommandTimeout = 60;
        // The connection string from config key SSAS_ConnStr is used only when the caller gave
        // none or an empty one.
        if (string.IsNullOrEmpty(arguments.ConnectionString))
            //Подстановка пользвоательских данных из веб конфига
            arguments.ConnectionString = WebBudget.Utils.GetConfigSettingValue("SSAS_ConnStr");//подаєтся с Web.config
        
       

        byte[] response = null;
        try
        {
            // Only ConnectionString, CommandTimeout, Code and Arguments are sent; the returned
            // bytes are passed back as they are.
            response = serviceWork.Execute(assemblyName, fullTypeName, methodName, 
                arguments.ConnectionString, arguments.CommandTimeout, arguments.Code, implementComression, arguments.Arguments);

            
        } catch (WebException canceledException) {
            // Web, SOAP and other exceptions all get the same message, with the original kept as
            // InnerException.
            throw new Exception("Ошибка вызова веб-метода.", canceledException);
        }   catch  (SoapException canceledException)   {
            throw new Exception("Ошибка вызова веб-метода.", canceledException);
        }   catch (Exception ex) {
            throw new Exception("Ошибка вызова веб-метода.", ex);
        }
        

        return response;
    }
}
}
