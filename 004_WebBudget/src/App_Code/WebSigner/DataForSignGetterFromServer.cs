/*
 * Fetches the texts or files a user is to sign from the server and turns each into Base64 data for
 * signing. Get asks the service module in EDS_GETTEXT mode for the comma-separated links in
 * Settings. It builds one DataForSign per row of the first result table, attaching the matching
 * rows of an optional second table. It then encodes each item: for the IMAGES table the item's
 * data names a file that is downloaded and read, otherwise the text itself is encoded. The
 * downloaded file paths stay on the items so DeleteTempFiles can remove them once signing is done.
 */
namespace App_Code.WebSigner
{
    using Allabex.Core.Data;
    using Allabex.Core.DomainObjects;
    using Allabex.Meta.DomainObjects;
    using Allabex.Meta.DomainObjects.Adapters;
    using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
    using Allabex.Webservice.Lib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using WebBudget;

    [Serializable]
    public class DataForSignGetterFromServer : IDataForSignGetter
    {
        /// <summary>
        /// Supplies the links, object code and table name; it is required, since the constructor
        /// rejects null.
        /// </summary>
        protected SignerSettings Settings;

        public DataForSignGetterFromServer(SignerSettings settings)
        {
            if (settings == null)
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан settings"));
            }
            this.Settings = settings;
        }

        public virtual List<DataForSign> Get()
        {
            List<DataForSign> dataForSign = new List<DataForSign>();
            DataSet data = null;
            try
            {
                DocumentAdapter adapter = new DocumentAdapter();
                ServiceModuleIdentifier outcomeIdentifier = new ServiceModuleIdentifier();
                // Links is split on commas exactly as given, e.g. "12,15" gives "12" and "15".
                outcomeIdentifier.Links = this.Settings.Links.Split(new char[] { ',' }).ToList<string>();
                outcomeIdentifier.Mode = "EDS_GETTEXT";
                outcomeIdentifier.ObjectCode = this.Settings.ObjCode;
                LoadCommandArguments commandArguments = new LoadCommandArguments(null, null, outcomeIdentifier);

                // Any failure of this call is rethrown below as an AJAX error naming the service
                // mode, so data is set when the loop starts.
                data = DomainProxy<HtmlResult>.ExecuteCommand(new DomainCommand<HtmlResult>(adapter.ServiceModule), commandArguments).Data;
            }
            catch (Exception exception)
            {
                throw ErrorManager.ErrorAJAX(exception, "Ошибка выполнения EXECUTE_SERVICE_MODES - EDS_GETTEXT");
            }
            foreach (DataRow row in data.Tables[0].Rows)
            {
                int num;
                // Each row gets a fresh Guid as Id; link and template must parse as integers or
                // Convert throws.
                DataForSign item = new DataForSign
                {
                    Id = Guid.NewGuid(),
                    Link = Convert.ToInt32(row["link"].ToString()),
                    Data = row["text"].ToString(),
                    Template = Convert.ToInt32(row["template"].ToString())
                };
                // Level is optional: an empty or non-numeric value leaves it at its default.
                if (int.TryParse(row["level"].ToString(), out num))
                {
                    item.Level = num;
                }
                if (data.Tables.Count > 1)
                {
                    item.DataValues = new List<DataForSign.SignDataValues>();
                    // Rows of the second table are picked by the item's link, e.g. link 12 selects
                    // the rows matching "link=12".
                    foreach (DataRow row2 in data.Tables[1].Select(string.Format("link={0}", item.Link)))
                    {
                        DataForSign.SignDataValues values = new DataForSign.SignDataValues
                        {
                            Orders = Convert.ToInt32(row2["orders"].ToString()),
                            Code = row2["code"].ToString(),
                            Value = row2["value"].ToString()
                        };
                        item.DataValues.Add(values);
                    }
                }
                dataForSign.Add(item);
            }
            foreach (DataForSign sign2 in dataForSign)
            {
                // SqlTable is one setting for the whole call, so every item is encoded the same
                // way.
                if (Settings.SqlTable == "IMAGES")
                {
                    List<UploadFileInfo> list2;
                    try
                    {
                        list2 = UploadServiceWrapper.DownLoadingFiles(sign2.Data);
                    }
                    catch (Exception exception2)
                    {
                        throw ErrorManager.ErrorAJAX(exception2, "Ошибка при получении файла первички");
                    }
                    // Only the first downloaded file is used, and an empty result is an error.
                    if (list2.Count == 0)
                    {
                        throw new Exception(string.Format("Ошибка загрузки файла [{0}]", sign2.Data));
                    }
                    byte[] bytes = File.ReadAllBytes(list2[0].FilePath);
                    sign2.Data = Convert.ToBase64String(bytes);
                    // The local path is kept so DeleteTempFiles can remove the file after signing.
                    sign2.File = list2[0].FilePath;
                }
                else
                {
                    // The signed bytes are the windows-1251 form of the text, not its UTF-16 or
                    // UTF-8 form.
                    Encoding encoding = Encoding.GetEncoding("windows-1251");
                    sign2.Data = Convert.ToBase64String(encoding.GetBytes(sign2.Data));
                }
            }
            return dataForSign;
        }

        public void DeleteTempFiles(List<DataForSign> data)
        {
            if (data == null)
            {
                throw ErrorManager.ErrorAJAX(new Exception("Не передан data"));
            }
            foreach (DataForSign sign in data)
            {
                // Each delete is tried on its own, and any failure, such as a missing path, is
                // ignored so the remaining files are still tried.
                try
                {
                    File.Delete(sign.File);
                }
                catch
                {
                }
            }
        }

        public string GetReport()
        {
            return "";
        }
    }
}
