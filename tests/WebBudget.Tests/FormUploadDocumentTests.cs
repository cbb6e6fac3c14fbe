/*
 * Checks two error messages of the upload page by posting its form back through the shared site
 * fixture. One post carries no file and the other carries a file whose kind does not fit the VB
 * form.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormUploadDocumentTests
    {
        private readonly SiteFixture site;

        public FormUploadDocumentTests(SiteFixture site) { this.site = site; }

        // Posts the page's form as a browser does with a file chosen: multipart, with its hidden fields.
        private HttpResponseMessage Upload(string path, string fileName) =>
            site.PostBack(path, new Dictionary<string, string> { { "btUpload", "" } }, "fileUpload", fileName, new byte[] { 1, 2, 3 });

        [Fact]
        public void UploadTellsAMissingFileAndAFileOtherThanVbForm0531775()
        {
            site.SignIn();
            // Only the upload button is posted, with no file part, and that gives the general
            // reception error rather than the VB message.
            var none = site.PostBack("FormUploadDocument.aspx?documentCode=DOCUMENTS_X", new System.Collections.Generic.Dictionary<string, string> { { "btUpload", "" } });
            Assert.Contains("<span id=\"lbInfo\">Ошибка приема документа.</span>", none.Content.ReadAsStringAsync().Result);
            // A file named .BD is refused for this document code. The page names VB, in fUL, as
            // the kind of file it expected.
            var notVb = Upload("FormUploadDocument.aspx?documentCode=DOCUMENTS_0531775", "report.BD").Content.ReadAsStringAsync().Result;
            Assert.Contains("<span id=\"lbInfo\">Не выбран файл VB.</span>", notVb);
            Assert.Contains("<span id=\"fUL\">VB</span>", notVb);
        }
    }
}
