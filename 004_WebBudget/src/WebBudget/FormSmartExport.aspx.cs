/*
 * Runs a smart export for the documentCode, protocolCode and stLink request values. Each produced
 * file is written to the common unloads folder in windows-1251 encoding. Its path and name are
 * then cached under a fresh GUID, and a table row with a GetFile.aspx?id=GUID download link is
 * added. When the export returns an HTML log, the log is wrapped in the report header and footer
 * and appended to the table. A missing document or protocol code is logged and throws.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Allabex.Core.EOD.DomainObjects;
using Allabex.Core.EOD.Models;
using Allabex.Core.DomainObjects.DataHelpers;
using Allabex.Core.DomainObjects;
using System.Text;

using System.IO;

using System.IO.Compression;

namespace WebBudget
{
    public partial class FormSmartExport : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Table Table1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        private SmartExport exporter;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string documentCode = Request["documentCode"];

            if (Utils.IsStringEmpty(documentCode))
            {
                Logger.Error("Не задан код документа.");
                throw new Exception("Не задан код документа.");
            }

            string protocolCode = Request["protocolCode"];

            if (Utils.IsStringEmpty(protocolCode))
            {
                Logger.Error("Не задан код протокола.");
                throw new Exception("Не задан код протокола.");
            }

            // stLink is required, because the split runs unconditionally. For example, "1,2,3"
            // becomes the list ["1","2","3"].
            var paramStLink = Request["stLink"].Split(',').ToList();

            exporter = new SmartExport(documentCode, protocolCode, paramStLink);

            // The export result carries both the output files and an optional HTML log; either
            // part may be absent.
            ExportResult er = exporter.Export();

            TableCell cell = new TableCell();
            TableRow row = new TableRow();
            if (er.ExportFiles != null)
            {
                foreach (ExportFileDescriptor files in er.ExportFiles)
                {
                    //записываем файлы выходных форматов для просмотра на клиенте
                    //здесь кодировка 65001 не требуется

                    string str1 = string.Format("{0}/{1}",
                                               PathProvider.Current.CommonPhisicalUnloads,
                                               files.FileName);

                    // The file is overwritten on each export because append is false, and it is
                    // written in windows-1251 rather than UTF-8.
                    System.IO.StreamWriter file = new System.IO.StreamWriter(str1, false, Encoding.GetEncoding("windows-1251"));
                    file.Write(files.Text);
                    file.Close();

                    Guid str = Guid.NewGuid();
                    string hash = str.ToString();

                    // The GUID in the link is the only handle to both cache entries, whose keys
                    // are the GUID followed by "filepath" or "filename".
                    WBCache.Set(str1, hash + "filepath");
                    WBCache.Set(files.FileName, hash + "filename");

                    HyperLink downloadLink = new HyperLink();
                    downloadLink.Text = string.Format("Скачать ({0})", files.FileName);
                    downloadLink.NavigateUrl = string.Format("GetFile.aspx?id={0}", hash);

                    cell = new TableCell();
                    cell.Controls.Add(downloadLink);
                    row = new TableRow();
                    row.Cells.Add(cell);

                    Table1.Rows.Add(row);
                }
            }

            //log information to client
            if (!string.IsNullOrEmpty(er.HtmlLog))
            {
                StringBuilder header = new StringBuilder();
                HtmlReportHelper.GetHtmlCoverStart(header);

                StringBuilder footer = new StringBuilder();
                HtmlReportHelper.GetHtmlCoverEnd(footer);

                // The log is wrapped with the cover start and cover end HTML produced by
                // HtmlReportHelper.
                HtmlResult htmlResult = new HtmlResult(er.HtmlLog, 3)
                {
                    HtmlHeader = header.ToString(),
                    HtmlFooter = footer.ToString()
                };

                Label lbInfo = new Label();
                // The label text is not encoded, so the generated HTML log is rendered as markup
                // in the page.
                lbInfo.Text = htmlResult.HtmlCode;

                cell.Controls.Add(lbInfo);
                row.Cells.Add(cell);

                Table1.Rows.Add(row);
            }
        }

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
    }
}
