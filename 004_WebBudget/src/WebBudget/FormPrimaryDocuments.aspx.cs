/*
 * Opens one or more stored files named in the "paths" query value: the value is decoded, split
 * into paths and fetched through UploadServiceWrapper. A single result redirects straight to its
 * URL. Several results are listed in the page's table, each as a clickable thumbnail row followed
 * by a name-and-size row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;

namespace WebBudget
{
    public partial class FormPrimaryDocuments : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Decoding runs DecodeAlgASCII first and URI unescaping second, and the decoded text
            // separates paths with "_sep_".
            var paths = System.Uri.UnescapeDataString(Utils.DecodeAlgASCII(Request.QueryString["paths"]));

            var splaths = paths.Split(new[] { "_sep_" }, StringSplitOptions.None);

            var result = UploadServiceWrapper.DownLoadingFiles(splaths);

            if (result.Count == 1)
            {
                // The return after the redirect keeps the listing code from running for a single
                // file.
                Response.Redirect(result[0].Url);
                return;
            }


            // Looks up the HtmlTable by its id "table"; both rows for each file are appended
            // there.
            var table = Page.FindControl("table") as HtmlTable;
            foreach (var ufi in result)
            {
                var name = ufi.FileInfo.FileName;
                var imgUrl = IcoPath(ufi);
                var size = ufi.FileInfo.Size.ToString();
                var img = new Image
                              {
                                  ImageUrl = imgUrl,
                                  Width = Unit.Pixel(120),
                                  Height = Unit.Pixel(80),
                                  BorderStyle = BorderStyle.Solid,
                                  BorderColor = System.Drawing.Color.Black,
                                  BorderWidth = Unit.Pixel(1)
                              };
                img.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
                // Backslashes become forward slashes for the window.open address; the label below
                // opens the same address.
                img.Attributes["onclick"] = string.Format("window.open('{0}');return false;", ufi.Url.Replace(@"\", "/"));

                var tr = new HtmlTableRow();
                var td = new HtmlTableCell {Align = "center"};
                td.Controls.Add(img);
                tr.Cells.Add(td);
                table.Rows.Add(tr);

                var label = new Label {Text = string.Format("{0} ({1} байт)", name, size)};
                label.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
                label.Attributes["onclick"] = string.Format("window.open('{0}');return false;", ufi.Url.Replace(@"\", "/"));

                tr = new HtmlTableRow();
                td = new HtmlTableCell {Align = "center", VAlign = "top", Height = "30px"};
                td.Controls.Add(label);
                tr.Cells.Add(td);
                table.Rows.Add(tr);
            }
        }

        /// <summary>
        /// Picks a thumbnail by the extension after the last dot, lowercased. "Scan.JPG" gives
        /// "jpg" and uses the image's own URL without RealServerAddress, "plan.v1.xlsx" gives the
        /// spreadsheet icon, and a name without a dot gets the unknown icon.
        /// </summary>
        private static string IcoPath(UploadFileInfo ufi) 
        {
            var ix = ufi.FileInfo.FileName;
            
            if(ix.IndexOf('.') == -1)
                return @"~/images/unknownico.png";

            
            var namesplt = ix.Split(new [] { '.' });
            var ext = namesplt[ix.Split(new[] { '.' }).Length - 1].ToLower();
            switch (ext)
            {
                case "png":
                case "gif":
                case "bmp":
                case "jpg":
                    var pathes = ufi.Url.Replace(PathProvider.Current.RealServerAddress, "");
                    return pathes;
                case "docx":
                case "doc":
                    return @"~/images/docico.png";
                case "xlsx":
                case "xls":
                    return @"~/images/xlsico.png";
                default:
                    return @"~/images/unknownico.png";
            }
        }
    }
}
