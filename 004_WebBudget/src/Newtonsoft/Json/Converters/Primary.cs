/*
 * Turns primary-document rows into client data: a JSON converter writes a DataRow as an array,
 * PrimaryList renders its tree rows as JavaScript object literals, and static helpers build
 * viewable pages for downloaded files. Rows whose LINK_SELF is empty are documents, and rows whose
 * LINK_SELF equals a document's LINK are its files; GetJSONDataRoots and PrimaryInfo both group
 * rows this way. DownLoadFiles gets a document list either from PrimaryInfo or from a delimited
 * string. It downloads each file and swaps the file's path for a viewable URL, wrapping images
 * first with CreateIMGFile. It then returns either JSON or the URL of an HTML index page built by
 * CreateDocInfoFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// Serializes a DataRow as a JSON array of its values in the table's column order, without
    /// column names.
    /// </summary>
    public class DataRowXConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            DataRow dr = (DataRow)value;
            writer.WriteStartArray();

            foreach (DataColumn dc in dr.Table.Columns)
            {
                
                // The switch keys on the column type's short name, so only columns whose type name
                // is DateTime take the Date branch and all others go through WriteValue.
                string tn = dc.DataType.Name;

                switch (tn)
                {
                    case "DateTime":
                        if (dr[dc] == DBNull.Value)
                        {
                            // A null date emits empty raw text for that element; this break leaves
                            // the switch, not the foreach, so the remaining columns are still
                            // written.
                            writer.WriteRawValue("");
                            break;
                        }

                        DateTime dt = (DateTime)dr[dc];
                        // Written as raw JavaScript rather than a JSON string, so the consumer
                        // must evaluate it as script; the month is lowered by one because
                        // JavaScript Date months are zero-based, so month 3 is written as 2.
                        writer.WriteRawValue(string.Format("new Date({0},{1},{2},{3},{4},{5},{6})", dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));
                        break;

                    default:
                        writer.WriteValue(dr[dc]);
                        break;
                }
            }
            writer.WriteEndArray();

        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only writing is supported; reading a row through this converter always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compares by type equality, so it matches DataRow itself and not classes derived from it.
        /// </summary>
        public override bool CanConvert(Type valueType)
        {   return valueType == typeof(DataRow); }
    }
}

namespace WebBudget
{
    /// <summary>
    /// Класс информации о главном документе
    /// </summary>
    public class PrimaryInfo
    {
        private string docName;
        private string docLink;
        
        private string[] f;
    }



    public class PrimaryList : DocumentList
    {
        /// <summary>
        /// Passes prepared list parameters straight to the DocumentList base.
        /// </summary>
        public PrimaryList(ListParameters lp): base(lp) { }

        /// <summary>
        /// Список первичных документов по ссылкам link (через _szp_) для документа callerCode.
        /// </summary>
        public PrimaryList(string link, string cacheID, string callerCode, string mode)
            : base(new ListParameters
            {
                ObjectCode = "DOCUMENT_MODE_PRIMARY_IMAGE",
                Links = link.Replace("_szp_", ","),
                CacheID = cacheID,
                ModeList = ListParameters.MODELIST.PRIMARY,
                CallerCode = callerCode,
                ParamNames = "@ModeCode",
                ParamValues = mode == "primrellist" ? "getRelDocTree" : "getListDocTree",
                RemoveUnusedColumns = false,
                IsTree = true
            }) { }


        /// <summary>
        /// Returns "[]" when SourceDT has no rows; otherwise it wraps the root objects in brackets
        /// and keeps the result on one line: CR becomes a space, and LF and NUL are removed.
        /// </summary>
        public override string GetJSONTreeData()
        {
            if (SourceDT.Rows.Count <= 0) return "[]";

            return string.Format("[{0}]", GetJSONDataRoots(SourceDT)).Replace("\r", " ").Replace("\n", "").Replace("\0","");
        }

        /// <summary>
        /// Builds a comma-separated run of single-quoted JavaScript object literals, one per
        /// document row, each with its file rows as children; the caller adds the outer brackets.
        /// Example: a document with LINK 5 and two rows with LINK_SELF 5 gives id 'ot5', leaf 0 and
        /// two children whose x_link_doc is 5.
        /// </summary>
        public string GetJSONDataRoots( DataTable dtNodes)
        {
            StringBuilder sbJson = new StringBuilder();
            //`LINK`,`NAME`,`IMAGE`,`LINK_SELF`,`OBJ_CODE`
            for (int i = 0; i < dtNodes.Rows.Count; i++)
            {
                DataRow drNode = dtNodes.Rows[i];
                // Only rows without LINK_SELF start a node; file rows are emitted solely inside
                // their document's children list.
                if (Utils.IsStringEmpty(drNode["LINK_SELF"]))
                {
                    StringBuilder sbSubFiles = new StringBuilder();
                    // Finds this document's files by matching their LINK_SELF to the document's
                    // LINK.
                    DataRow[] drFiles = dtNodes.Select(string.Format("[LINK_SELF]={0}", drNode["LINK"]));
                    for (int f = 0; f < drFiles.Length; f++)
                    {
                        DataRow drFile = drFiles[f];
                        // Text fields go through JavaScriptStringEncode because the literal is
                        // single-quoted, while LINK, BFLAGS, OBJ_CODE and LINK_SELF are inserted
                        // as they are; backslashes in FILENAME and PATH become slashes. The last
                        // file gets no trailing comma, so the children list stays well-formed.
                        sbSubFiles.AppendFormat("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'{2}','expanded':true,'checked':false,'x_filename':'{3}','x_path':'{4}','x_link':'{0}','x_isDoc':false,'x_bflags':'{5}','x_objcode':'{6}','x_note':'{7}','x_link_doc':'{8}'}}{9}",
                            drFile["LINK"],
                            HttpUtility.JavaScriptStringEncode(Convert.ToString(drFile["NAME"])),
                            string.Format("nav_ic_{0}", drFile["IMAGE"]).ToLower(),
                            HttpUtility.JavaScriptStringEncode(drFile["FILENAME"].ToString().Replace("\\", "/")),
                            HttpUtility.JavaScriptStringEncode(drFile["PATH"].ToString().Replace("\\", "/")),
                            drFile["BFLAGS"],
                            drFile["OBJ_CODE"],
                            HttpUtility.JavaScriptStringEncode(Convert.ToString(drFile["NOTE"])),
                            drFile["LINK_SELF"],
                            f == drFiles.Length - 1 ? "" : "," );
                    }

                    // A document with no files gets leaf 1 and an empty children list, otherwise
                    // leaf 0; every document is followed by a comma, which the TrimEnd below
                    // removes from the last one.
                    sbJson.AppendFormat("{{'id':'ot{0}','text':'{1}','leaf':{3},'iconCls':'{2}','expanded':true,'x_link':'{0}','x_isDoc':true,'x_bflags':'{5}','children':[{4}],'x_objcode':'{6}'}},",
                        drNode["LINK"],
                        HttpUtility.JavaScriptStringEncode(Convert.ToString(drNode["NAME"])),
                        string.Format("nav_ic_{0}", drNode["IMAGE"]).ToLower(),
                        drFiles.Length > 0 ? 0 : 1,
                        Utils.IsStringEmpty(sbSubFiles.ToString())?"":sbSubFiles.ToString(),
                        drNode["BFLAGS"],
                        drNode["OBJ_CODE"]);
                }
            }
            // Drops the comma after the final document; with no document rows the result is an
            // empty string.
            return sbJson.ToString().TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Является ли док файлом картинки
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsImage(string path)
        {
            // The lower-cased extension is wrapped in commas, so only whole entries of the list
            // match: scan.JPG gives ",.jpg," and is found, while a name without an extension gives
            // ",," and is not.
            FileInfo fileInfo = new FileInfo(path);
            return ",.jpg,.bmp,.gif,.jpeg,.png,".IndexOf("," + fileInfo.Extension.ToLower() + ",")!=-1;
        }

        /// <summary>
        /// Writes an HTML viewer page for an image and returns its URL. The page script turns the
        /// picture through a rotation filter, cycling the angle 1, 2, 3, 0. zoom and antizoom scale
        /// the remembered size by 1.25 and 0.8, so one undoes the other, and init records the
        /// starting size when the page loads.
        /// </summary>
        public static string CreateIMGFile(UploadFileInfo ufi)
        {
            string html = "<HTML><HEAD><SCRIPT>var angle=1;" +
                          "var width1=0;var height1=0;function rotate()"+
                          "{oImg.style.filter='progid:DXImageTransform.Microsoft.BasicImage(rotation='+angle+')';" +
                          "angle++;if(angle==4) angle=0;return false;}"+

                          "function zoom(){"+
                          "height1=height1*1.25;width1=width1*1.25;"+
                          "img.height=height1;img.width=width1;return false;}"+

                          "function antizoom(){" +
                          "height1=height1*0.8;width1=width1*0.8;" +
                          "img.height=height1;img.width=width1;return false;}" +
                          
                          "function init(){"+"height1=img.height;width1=img.width;}"+
                          "</SCRIPT></HEAD>" +
                          "<BODY onload='init();'>" +
                          "<table border='0' cellpadding='0' cellspacing='0'><tr height='16px'>" +
                          "<td STYLE='font-size:12'><a href='#' javascript: onclick='rotate()'>" +
                          "<img img border=0 src='" + UserID.Current.RealServerAddress +
                          "images/icons/modes.png'/></a>" +
                          "&nbsp;&nbsp;&nbsp;&nbsp;" +
                          "<a href='#' javascript: onclick='antizoom()'>" +
                          "<img img border=0 src='" + UserID.Current.RealServerAddress + "images/icons/zoomout.png'/></a>" +
                          "&nbsp;<a href='#' javascript: onclick='zoom()'><img border=0 src='" + UserID.Current.RealServerAddress +
                          "images/icons/zoomin.png'></a>&nbsp;" +
                          "</td></tr>" +
                          "<tr><td><img name='img' id='oImg' src='" + HttpUtility.HtmlAttributeEncode(ufi.Url) + "'></img></td></tr></table>" +
                          "</body></html>";
            FileInfo fileInfo = new FileInfo(ufi.FilePath);
            // The page is named after the image, with the extension replaced by .htm and an x_
            // prefix, in the image's own folder: up/scan.png becomes up/x_scan.htm, and the
            // returned URL is made by the same substitution on ufi.Url.
            string docName = fileInfo.Name.Replace(fileInfo.Extension, ".htm");
            string docPath = fileInfo.DirectoryName +"/x_"+ docName;
            string docUrl = ufi.Url.Replace(fileInfo.Name, "x_" + docName);

            // The page is written to disk before its URL is returned.
            Utils.SaveTextToFile(docPath, html);
            return docUrl;
        }

        /// <summary>
        /// Builds an HTML index of documents and their files and returns the saved page's URL, or
        /// the literal "empty" for a null or empty list. Each entry is an object[] of link, name,
        /// file array and object code, and each file is a string[] whose index 1 is the display
        /// name, 2 the URL and 4 the note.
        /// </summary>
        public static string CreateDocInfoFile(ArrayList dInfo, bool withPrint, UploadFileInfo ufi)
        {
            if (dInfo == null) return "empty";
            if (dInfo.Count == 0) return "empty";

            // On load the page clicks the element with id _t00, the first file of the first
            // document, so that file opens in the view frame at once.
            string html = 
                 "<HTML><HEAD>" +
                 "<BODY onload='document.getElementById(\"_t00\").click();'>" +
                 "<table width='100%'>\r\n                 <style type='text/css'>\r\n" +
                 "                    .fileline a\r\n                    {\r\n" +
                 "                        color:#444444;\r\n" +
                 "                        text-decoration:none;\r\n" +
                 "                        padding-left:22px;\r\n                        line-height:16px;\r\n                        background:url(" + UserID.Current.RealServerAddress + "images/open_doc_icon.png) no-repeat left center;\r\n" +
                 "                    }\r\n                    .fileline a:hover\r\n                    {\r\n" +
                 "                        color:#098eff;\r\n                        background:url(" + UserID.Current.RealServerAddress + "images/hover_open_doc_icon.png) no-repeat left center;\r\n                    }\r\n                    </style>";
            for (int i = 0; i < dInfo.Count; i++)
            {
                string docTitle = HttpUtility.HtmlEncode((dInfo[i] as object[])[1] as string);
                // With withPrint the title links to reportCreate.aspx in the print target, passing
                // the entry's object code as repNum and its link as print; otherwise the title is
                // plain encoded text.
                string tmpAct3 = "<a title='Открыть' target='print' href='" + HttpUtility.HtmlAttributeEncode(UserID.Current.RealServerAddress +
                                 "reportCreate.aspx?primary=1&repType=3&repNum=" + HttpUtility.UrlEncode((dInfo[i] as object[])[3] as string) +
                                 "&print=" + HttpUtility.UrlEncode(Convert.ToString((dInfo[i] as object[])[0]))) + "'>" + docTitle + "</a>";

                html += "<tr><td style='font-family:Tahoma;font-size:12px;color:#444444';line-height:16px'>" + (!withPrint ? docTitle : tmpAct3) + "</td></tr>";
                html += "<tr><td><table width='100%' cellpadding=0 cellspacing=0 style='border: 1px solid #FFFFFF;margin:12px 0 12px 0'>";
                html += "<tr style='padding: 0 0 0 4px;font-family:Tahoma;font-size:11px;color:#FFFFFF;height:24px;background-color:#5491E3;'>";

                //Разбиение документа на файлы
                html += "<td>Файл</td>";
                html += "<td style='border-left: 1px solid white;'>Комментарий</td></tr>";

                object[] objThree = (dInfo[i] as object[])[2] as object[];
                for (int j = 0; j < objThree.Length; j++)
                {
                    string[] strArr = (objThree[j] as string[]);
                    html += "<tr style='padding: 5px 0 5px 4px;font-family:Tahoma;font-size:11px;'>";
                    // The anchor id joins the document index and the file index, so the first file
                    // of the first document gets _t00, the id the onload handler clicks.
                    html += "<td style='border-bottom:solid 1px #5491E3;' class='fileline'><a title='Открыть' target='view' href='"+ HttpUtility.HtmlAttributeEncode(strArr[2]) +"' id='_t" + i + j + "'><span>"+ HttpUtility.HtmlEncode(strArr[1]) +"</span></a></td>";
                    html += "<td style='border-bottom:solid 1px #5491E3;'><span>"+HttpUtility.HtmlEncode(strArr[4])+"&nbsp;</span></td></tr>";
                }
                html += "</table></td></tr>";
            }
            html += "</table>";

            FileInfo fileInfo = new FileInfo(ufi.FilePath);
            // Unlike CreateIMGFile, this keeps the whole file name and appends .htm with an r_
            // prefix: scan.png becomes r_scan.png.htm, beside the file that ufi describes.
            string docName = fileInfo.Name + ".htm";
            string docPath = fileInfo.DirectoryName + "/r_" + docName;
            string docUrl = ufi.Url.Replace(fileInfo.Name, "r_" + docName);
            Utils.SaveTextToFile(docPath, html);

            return docUrl ;
        }

        /// <summary>
        /// Collects document and file entries and downloads every file. It then returns either the
        /// entries as JSON, when getFile is set, or the URL of the index page from
        /// CreateDocInfoFile. Any exception is rethrown as the result of ErrorManager.ErrorAJAX.
        /// </summary>
        public static string DownLoadFiles(string links, string sInfo, string parentId, bool withPrint, bool getFile)
        {
            try
            {
                ArrayList arrDownInfo;
                
                // Non-empty links load entries from the database through PrimaryInfo, using the
                // list parameters registered under parentId; otherwise entries are parsed from
                // sInfo.
                if (Utils.IsStringEmpty(links) == false)//Массив загрузки открытых документов
                    arrDownInfo = PrimaryInfo(links, parentId);
                else//Массив файлов контейнеров дремляющих документов
                {
                    arrDownInfo = new ArrayList();
                    // sInfo layout: containers are split by #sp4#, a container's fields (link,
                    // name, files, object code) by #sp3#, files by #sp2#, and a file's five fields
                    // by #sp1#. A container with fewer than four fields or a file with fewer than
                    // five makes the indexing throw, failing the call.
                    string[] containers = sInfo.Split(new string[] { "#sp4#" }, StringSplitOptions.None);
                    for (int i = 0; i < containers.Length; i++)
                    {
                        string[] container = containers[i].Split(new string[] { "#sp3#" }, StringSplitOptions.None);
                        string[] files = container[2].Split(new string[] { "#sp2#" }, StringSplitOptions.None);

                        object[] arrFiles = new object[files.Length];
                        for (int j = 0; j < files.Length; j++)
                        {
                            string[] arrFile = files[j].Split(new string[] { "#sp1#" }, StringSplitOptions.None);
                            // A sixth, empty slot gives the same shape as PrimaryInfo's entries;
                            // it later receives the download key.
                            arrFiles[j] = new string[] { arrFile[0], arrFile[1], arrFile[2], arrFile[3], arrFile[4], "" };
                        }
                        arrDownInfo.Add( new object[]{
                              container[0],//link
                              container[1],//имя
                              arrFiles, //файлы
                              container[3] //objcode
                        });
                    }
                    
                }
                
                // Ends up holding the last downloaded file, which CreateDocInfoFile uses only to
                // choose where the index page is saved and to build its URL.
                UploadFileInfo ufi = new UploadFileInfo();
                for (int i = 0; i < arrDownInfo.Count; i++)
                {
                    // Each file is a string[] held by arrDownInfo itself, so the assignments below
                    // change the entries that are returned.
                    foreach(object obj in ((object[])((arrDownInfo[i]) as object[])[2]))
                    {
                        string [] arrObj = obj as string[];

                        // Index 2 holds the file path; only the first file returned by the
                        // download is used.
                        List<UploadFileInfo> lst = UploadServiceWrapper.DownLoadingFiles(arrObj[2]);

                        // A new GUID keys the cached local path (guid + "filepath") and original
                        // file name (guid + "filename") and is also written into slot 5 of the
                        // file entry.
                        string guid = Guid.NewGuid().ToString();
                        WBCache.Set(lst[0].FilePath, guid + "filepath");
                        WBCache.Set(lst[0].FileInfo.FileName, guid + "filename");

                        // Doubled backslashes collapse to one, and every remaining backslash then
                        // becomes a forward slash.
                        lst[0].Url = lst[0].Url.Replace("\\\\", "\\").Replace("\\","/");
                        // Images get the viewer page from CreateIMGFile in place of their direct
                        // URL.
                        arrObj[2] = IsImage(lst[0].FilePath) ? CreateIMGFile(lst[0]) : lst[0].Url;
                        arrObj[5] = guid;
                        ufi = lst[0];
                    }
                }

                // With getFile, the updated entries are returned as JSON and no index page is
                // written.
                if (getFile)
                return UtilsConvert.ConvertJsonNS(arrDownInfo);
                return CreateDocInfoFile(arrDownInfo, withPrint, ufi);
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex);
            }
        }

        /// <summary>
        /// Loads document and file rows for the links in DL mode, taking the caller code and mode
        /// parameter from the list registered under parentId; the mode falls back to getListDocTree
        /// when that list has none. Throws when no list is registered under parentId. Each file
        /// becomes name, filename, path, object code, note and an empty slot, as DownLoadFiles
        /// expects.
        /// </summary>
        public static ArrayList PrimaryInfo(string links, string parentId)
        {
            ListParameters lpParent = ListParameters.Get(parentId);
            if (lpParent == null) throw new Exception(string.Format("Ошибка получения параметров списка [{0}]",parentId));

            ListParameters lp = new ListParameters();
            lp.ObjectCode = "DOCUMENT_MODE_PRIMARY_IMAGE";
            lp.Links = links;
            lp.ModeList = ListParameters.MODELIST.DL;
            lp.CallerCode = lpParent.ObjectCode;
            lp.ParamNames = "@ModeCode";
            lp.ParamValues = lpParent.ParamValues != null ? lpParent.ParamValues : "getListDocTree";
            DataSet ds = (new List()).LoadList(lp);
            ArrayList al = new ArrayList();

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow drNode = ds.Tables[0].Rows[i];

                if (Utils.IsStringEmpty(drNode["LINK_SELF"]))
                {
                    // Uses the same LINK_SELF-to-LINK grouping as GetJSONDataRoots; backslashes in
                    // FILENAME and PATH become slashes.
                    DataRow[] drFiles = ds.Tables[0].Select(string.Format("[LINK_SELF]={0}", drNode["LINK"]));
                    object[] objArr = new object[drFiles.Length];
                    for (int f = 0; f < drFiles.Length; f++)
                    {
                        DataRow drFile = drFiles[f];
                        objArr[f] = new string[]{
                            drFile["NAME"].ToString(),
                            drFile["FILENAME"].ToString().Replace("\\", "/"),
                            drFile["PATH"].ToString().Replace("\\", "/"),
                            drFile["OBJ_CODE"].ToString(),
                            drFile["NOTE"].ToString(),
                            ""};
                    }

                    // Documents with no files are left out here, while the tree shows them as
                    // leaves.
                    if (objArr.Length != 0)
                    {
                        al.Add(new object[]{
                            drNode["LINK"],
                            drNode["NAME"],
                            objArr,
                            drNode["OBJ_CODE"]});
                    }
                }
            }

            return al;
        }

    }
}
