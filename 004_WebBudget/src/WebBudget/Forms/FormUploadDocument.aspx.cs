/*
 * Receives uploaded files, saves them under a per-session, per-package folder and hands their
 * paths to the smart-import page. Page_Load reads the document code and the cached title; for
 * DOCUMENTS_0531775 it shows two extra upload inputs and wires the button's client script to all
 * three. btUpload_Click chooses among three save paths by file count and that code. Both FileSave
 * overloads add to the same _files list, which is put into WBCache under a new package GUID before
 * the redirect, so FormSmartImport.aspx can find the files by packageID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebBudget.Forms
{
    public partial class FormUploadDocument : System.Web.UI.Page
    {
        private string m_documentCode;
        private string m_documentTitle;
        /// <summary>
        /// Full paths saved during this request, in save order; filled by FileSave and cached under
        /// the package ID in btUpload_Click.
        /// </summary>
        private List<string> _files = new List<string>();
        protected FileUpload fileUpload, fileUpload1, fileUpload2;
        protected Label fUL, fUL1, fUL2, lbInfo;
        protected Button btUpload;

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            m_documentCode = Request["documentCode"];
            m_documentTitle = WBCache.Get("documentTitle") as string;
            Header.Title = string.Format("Прием документов - [{0}]", m_documentTitle);

            Logger.Info(Header.Title);
            // DOCUMENTS_0531775 switches the form to three inputs labelled VB, BD and SP; any
            // other code keeps only the first input visible.
            if (Utils.IsStringsEqual(m_documentCode, "DOCUMENTS_0531775"))
            {
                fUL.Text = "VB";
                fUL1.Text = "BD";
                fUL2.Text = "SP";
                fileUpload1.Visible = true;
                fileUpload2.Visible = true;
                RegisterClientScriptBlock("ss", "<script>window.resizeTo(800,600);</script>");
                // The inputs are disabled after a 10 ms delay so the click's postback starts
                // first, since disabled inputs are left out of a form submission; += keeps any
                // onclick script already set.
                btUpload.Attributes["onclick"] += string.Format("var self = this;window.setTimeout( function (){{self.disabled = true;{0}.disabled = true;{1}.disabled = true;{2}.disabled = true;Legend.innerText='Идет загрузка...';}}, 10 );", fileUpload.ClientID, fileUpload1.ClientID, fileUpload2.ClientID);
            }
            else
            {
                btUpload.Attributes["onclick"] += string.Format("var self = this;window.setTimeout( function (){{self.disabled = true;{0}.disabled = true;Legend.innerText='Идет загрузка...';}}, 10 );", fileUpload.ClientID);
            }

        }

        protected void btUpload_Click(object sender, EventArgs e)
        {
            // In every mode the first input must hold a posted file; otherwise an error is shown
            // and nothing is saved.
            if (fileUpload == null || Utils.IsStringEmpty(fileUpload.FileName) || fileUpload.PostedFile == null)
            {
                lbInfo.Text = "Ошибка приема документа.";
                return;
            }

            // The GUID names the package: it becomes the WBCache key and the packageID on the
            // redirect.
            Guid gpack = Guid.NewGuid();
            string packID = gpack.ToString();
            // Empty until the first save fills it from that file's name; passed by ref so later
            // files in the package go to the same folder.
            string dirName = "";

            // Several posted files outside the three-file mode are all saved, skipping empty
            // parts, into one folder named after the first saved file.
            if (Request.Files.Count > 1 && !Utils.IsStringsEqual(m_documentCode, "DOCUMENTS_0531775"))
            {
                HttpFileCollection file = Request.Files;
                for (int i = 0; i < file.Count; i++)
                {
                    if (file[i].ContentLength > 0)
                    {
                        FileSave(file[i], packID, ref dirName);
                    }
                }
            }
            else
            {
                if (Utils.IsStringsEqual(m_documentCode, "DOCUMENTS_0531775"))
                {
                    // The first file's name must contain ".VB"; the BD and SP files are optional,
                    // but if present their names must contain ".BD" and ".SP".
                    if (!fileUpload.FileName.Contains(".VB"))
                    {
                        lbInfo.Text = "Не выбран файл VB.";
                        return;
                    }
                    if (fileUpload1.HasFile && !fileUpload1.FileName.Contains(".BD"))
                    {
                        lbInfo.Text = "Выбран файл отличный от BD.";
                        return;
                    }
                    if (fileUpload2.HasFile && !fileUpload2.FileName.Contains(".SP"))
                    {
                        lbInfo.Text = "Выбран файл отличный от SP.";
                        return;
                    }
                    FileSave(fileUpload.PostedFile, packID, ref dirName);
                    if (fileUpload1.HasFile)
                    {
                        FileSave(fileUpload1.PostedFile, packID, ref dirName);
                    }
                    if (fileUpload2.HasFile)
                    {
                        FileSave(fileUpload2.PostedFile, packID, ref dirName);
                    }
                }
                else
                {
                    // A single file goes through the overload that starts with an empty folder
                    // name, so its folder is named after the file.
                    FileSave(fileUpload.PostedFile, packID);
                }
            }
            // The list is cached under the package ID before redirecting; the import page gets
            // only the code and the package ID in its query string.
            WBCache.Set(_files, packID);
            Response.Redirect(string.Format("FormSmartImport.aspx?documentCode={0}&packageID={1}", m_documentCode, packID));
        }

        /// <summary>
        /// Saves one file into a folder derived from its own name by passing a fresh empty
        /// directory name.
        /// </summary>
        protected void FileSave(HttpPostedFile f, string packageID)
        {
            string dir = "";
            FileSave(f, packageID, ref dir);
        }

        protected void FileSave(HttpPostedFile f, string packageID, ref string dirName)
        {
            Logger.Info(string.Format("Электронный прием документов [{0}]", f.FileName));
            var mf = new System.Text.RegularExpressions.Regex(@"\\|/");
            // Splitting on either slash keeps only the last segment, so a client that sends a full
            // path such as "C:\docs\a.xml" yields "a.xml".
            string[] splitted = mf.Split(f.FileName);
            string fileName = splitted[splitted.GetUpperBound(0)];

            // An empty dirName is set to the name before its first dot, e.g. "report.2023.xml"
            // gives "report"; a name with no dot is used whole.
            dirName = string.IsNullOrEmpty(dirName) ? (fileName.IndexOf(".") > -1 ? fileName.Substring(0, fileName.IndexOf(".")) : fileName) : dirName;
            // Files are grouped as UPLOAD\session ID\folder, so uploads from different sessions
            // land in different folders.
            string f_dir = PathProvider.Current.MapUserPhisical(string.Format("{0}\\{1}\\{2}", "UPLOAD", Session.SessionID, dirName));
            string f_ = string.Format("{0}\\{1}", f_dir, fileName);
            // A later file with the same name in the same folder uses the same path and replaces
            // the earlier one.
            f.SaveAs(f_);
            _files.Add(f_);
            Logger.Info(string.Format("Загрузили файл: [{0}]. Уходим на показ распарсеных файлов", f_));
        }
    }
}
