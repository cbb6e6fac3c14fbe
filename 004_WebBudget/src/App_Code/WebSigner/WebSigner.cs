/*
 * Holds a signing session: settings plus a source of data to sign and a store for signatures.
 * GetDataForSign pulls the items from the getter. Sign and Delete hand off to the saver, turn the
 * HTML protocol it returns into a page and return that page's URL. Instances are kept in WBCache
 * under a session id and brought back with GetSigner, so a request only needs that id to continue
 * a session.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using WebBudget;

namespace App_Code.WebSigner
{
    /// <summary>
    /// Класс, хранящий настройки подписывателя
    /// </summary>
    [Serializable]
    public class WebSigner
    {
        /// <summary>
        /// Public so callers can read it. Settings.ObjCode names the object under which protocol
        /// pages are written.
        /// </summary>
        public SignerSettings Settings;

        /// <summary>
        /// Объект, получающий данные для подписи
        /// </summary>
        private readonly IDataForSignGetter _dataGetter;
        /// <summary>
        /// Класс, из которого берем подпись и сохраняем ее в БД
        /// </summary>
        private readonly ISignatureSaver _signatureSaver;

        /// <summary>
        /// All three dependencies are required; a missing one raises an ErrorManager.ErrorAJAX
        /// exception, so the fields are never null after construction.
        /// </summary>
        public WebSigner(SignerSettings settings, IDataForSignGetter dataGetter, ISignatureSaver signatureSaver)
        {
            if (settings == null) throw ErrorManager.ErrorAJAX(new Exception("Не переданы настройки settings"));
            if (dataGetter == null) throw ErrorManager.ErrorAJAX(new Exception("Не передан получатель данных dataGetter"));
            if (signatureSaver == null) throw ErrorManager.ErrorAJAX(new Exception("Не передан сохранятель сигнатур signatureSaevr"));

            Settings = settings;
            _dataGetter = dataGetter;
            _signatureSaver = signatureSaver;            
        }                

        public string GetHtmlCodeXCryptObject(string serverPath)
        {
            // An empty serverPath is rejected before any file lookup.
            if (string.IsNullOrEmpty(serverPath)) throw ErrorManager.ErrorAJAX(new Exception("Не передан путь до проекта на вебсервере"));
            var dllName = "npXCrypt.dll";

            // The version is looked up on npXCrypt.dll inside the ocx folder under serverPath.
            string version = WebSignerCommon.GetFileVersion(string.Format("{0}/ocx/{1}", serverPath, dllName));
            string path = string.Format("ocx/{0}{1}", dllName, version);

            // The returned markup is a 1×1 object element with id XCrypt and MIME type
            // application/x-xcrypt.
            return string.Format("<object id='XCrypt' height='1' width='1' type='application/x-xcrypt'></object>", path);
        }
        
        public List<DataForSign> GetDataForSign()
        {
            // The getter alone decides what is signed; the same list is later passed back to Sign.
            return _dataGetter.Get();
        }
        public string Sign(List<DataForSign> d)
        {
            // A null list is refused, but an empty one goes on to the getter and the saver.
            if (d == null) throw ErrorManager.ErrorAJAX(new Exception("Не передан d"));            
            
            // The getter's temporary files for these items are removed before the saver stores the
            // signatures.
            _dataGetter.DeleteTempFiles(d);
            // The saver returns the protocol HTML, kept here under the name uniqueName.
            var uniqueName = _signatureSaver.Save(d);
            // Adds an onload to the first literal <BODY> tag so the protocol window opens at
            // 800×600; a tag written in another case or with attributes is left as is.
            uniqueName = uniqueName.Replace("<BODY>", "<BODY onload = 'window.resizeTo(800, 600);'>");
            // The HTML is written as an htm page named SIGN_PROTOCOL under Settings.ObjCode, and
            // only its URL goes back to the client.
            var partPagePath = WebSignerCommon.WriteDataAndReturnPaths(Settings.ObjCode, "htm", "SIGN_PROTOCOL", uniqueName);            
            return partPagePath.Url;
        }
        public string Delete()
        {
            // Same flow as Sign, but the saver's Delete produces the protocol and the page is
            // named SIGNDELETE_PROTOCOL.
            var uniqueName = _signatureSaver.Delete();
            uniqueName = uniqueName.Replace("<BODY>", "<BODY onload = 'window.resizeTo(800, 600);'>");
            var partPagePath = WebSignerCommon.WriteDataAndReturnPaths(Settings.ObjCode, "htm", "SIGNDELETE_PROTOCOL", uniqueName);
            return partPagePath.Url;
        }
        public string GetReport()
        {
            return _dataGetter.GetReport();
        }

        public static WebSigner GetSigner(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId)) throw ErrorManager.ErrorAJAX(new Exception("Не передан идентификатор кэша sessionId"));            
            // The cache holds the signer object itself, keyed by sessionId.
            var signerXml = WBCache.Get(sessionId);            
            var signer = signerXml as App_Code.WebSigner.WebSigner;
            // A missing entry and an entry of another type both end in the same error.
            if (signer == null) throw ErrorManager.ErrorAJAX(new Exception(string.Format("Ошибка получения WebSigner из кэша ({0})", sessionId)));
            return signer;
        }
    }
}
