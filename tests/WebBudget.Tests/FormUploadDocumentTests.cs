using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormUploadDocumentTests
    {
        private readonly SiteFixture site;

        public FormUploadDocumentTests(SiteFixture site) { this.site = site; }

        // Posts the page's form as a browser does with a file chosen: multipart, with its hidden fields.
        private HttpResponseMessage Upload(string path, string fileName)
        {
            var form = new MultipartFormDataContent();
            foreach (Match m in Regex.Matches(site.GetText(path), "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
            form.Add(new StringContent(""), "btUpload");
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "fileUpload", fileName);
            var client = (HttpClient)typeof(SiteFixture).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(site);
            return client.PostAsync(site.BaseUrl + path, form).Result;
        }

        [Fact]
        public void UploadTellsAMissingFileAndAFileOtherThanVbForm0531775()
        {
            site.SignIn();
            var none = site.PostBack("FormUploadDocument.aspx?documentCode=DOCUMENTS_X", new System.Collections.Generic.Dictionary<string, string> { { "btUpload", "" } });
            Assert.Contains("<span id=\"lbInfo\">Ошибка приема документа.</span>", none.Content.ReadAsStringAsync().Result);
            var notVb = Upload("FormUploadDocument.aspx?documentCode=DOCUMENTS_0531775", "report.BD").Content.ReadAsStringAsync().Result;
            Assert.Contains("<span id=\"lbInfo\">Не выбран файл VB.</span>", notVb);
            Assert.Contains("<span id=\"fUL\">VB</span>", notVb);
        }
    }
}
