/*
 * Extends the server saver for signatures of uploaded files. For each item it writes the signature
 * to a .sig file in a per-user, per-session gate folder, uploads that file, and replaces Signature
 * with the upload result. It then deletes the temporary file. After all items, base Save stores
 * the data, so the stored signature is whatever the upload service returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using WebBudget;

namespace App_Code.WebSigner
{
    [Serializable]
    public class SignatureSaverUploadService : SignatureSaverServer
    {
        public SignatureSaverUploadService(string objCode, string links) : base(objCode, links)
        {
        }

        public override string Save(List<DataForSign> data)
        {
            foreach (DataForSign f in data)
            {
                // The folder depends on the current user name and session ID, so this needs a live
                // HTTP session.
                string pathpGate = PathProvider.Current.MapPhisical(String.Format(@"UPLOADS_GATE\TO_SERVICE\{0}\{1}", UserID.Current.Name, HttpContext.Current.Session.SessionID));

                FileInfo fi = new FileInfo(f.File);
                // The name is the signed file's name plus ".sig", so "report.pdf" becomes
                // "report.pdf.sig".
                string fileNameSign = String.Format("{0}.sig", fi.Name);
                string fileFullName = String.Format(@"{0}\{1}", pathpGate, fileNameSign);
                try
                {
                    File.WriteAllText(fileFullName, f.Signature);
                }
                catch (Exception)
                {
                    string msg = String.Format("Ошибка при сохранении файла [{0}] с ЭЦП на веб сервере", fileNameSign);
                    WebBudget.Logger.Error(msg);
                    // Any write or upload failure is logged and stops the loop. Items processed
                    // earlier have already been uploaded, but nothing is saved through base Save.
                    throw new Exception(msg);
                }
                try
                {
                    f.Signature = UploadServiceWrapper.UploadFile(fileFullName);
                }
                catch (Exception ex)
                {
                    string msg = String.Format("Ошибка при сохранении файла [{0}] с ЭЦП на СП с использованием сервиса UploadService [{1}]", fileNameSign, ex.Message);
                    WebBudget.Logger.Error(msg);
                    throw new Exception(msg);
                }

                try
                {
                    // Delete errors are swallowed, so a leftover temporary file does not fail the
                    // save.
                    File.Delete(fileFullName);
                }
                catch (Exception)
                {
                }
            }

            return base.Save(data);
        }
    }
}
