using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// A Minfin package of payment orders loaded through doc_eod_load.aspx, listed by FormReceive.aspx
    /// and accepted through the AcceptDocuments of FormReceive and of FormShowParsedDocument (which
    /// writes its protocol through WebSignerCommon).
    /// </summary>
    [Collection("site")]
    public class FormReceiveTests
    {
        private readonly SiteFixture site;

        public FormReceiveTests(SiteFixture site) { this.site = site; }

        // Signs in, posts the package to doc_eod_load.aspx and answers the FormReceive page it goes on to.
        private string Load(out string packageID)
        {
            site.SignIn();
            string url = "doc_eod_load.aspx?documentCode=DOCUMENTS_PP";
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(WebUtility.HtmlDecode(Regex.Match(site.GetText(url), "name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value)), "__VIEWSTATE");
            form.Add(new StringContent(""), "btnSave");
            string[] pp = Enumerable.Repeat("", 41).ToArray();
            pp[0] = "15"; pp[1] = "2026-01-12"; pp[3] = "120000"; pp[20] = "ООО Ромашка";
            string first = string.Join("|", pp);
            pp[0] = "16"; pp[3] = "4500"; pp[20] = "ИП Петров";
            form.Add(new ByteArrayContent(Encoding.GetEncoding(1251).GetBytes("HEAD|2005.08|001|1|\r\nPP|" + first + "|\r\nPP|" + string.Join("|", pp) + "|\r\n")), "UploadedFile", "17.PP1");
            var client = (HttpClient)typeof(SiteFixture).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(site);
            var answer = client.PostAsync(site.BaseUrl + url, form).Result;
            packageID = Regex.Match(answer.RequestMessage.RequestUri.Query, "packageID=([^&]*)").Groups[1].Value;
            return answer.Content.ReadAsStringAsync().Result;
        }

        private string Protocol(string answer) =>
            File.ReadAllText(Path.Combine(site.RunDir, "site", Regex.Match(answer, "\"value\":\"([^\"]*)\"").Groups[1].Value), Encoding.GetEncoding(1251));

        [Fact]
        public void PackageIsListedAndTheChosenOrderAccepted()
        {
            var page = Load(out string id);
            Assert.Contains("Платежные поручения пакета", page);
            Assert.Contains("<TD><input type='checkbox' name ='option_1' id ='option_1' checked/></TD><TD>15</TD><TD>2026-01-12</TD><TD>1200.00</TD><TD>ООО Ромашка</TD>", page);
            var answer = site.Ajax("WebBudget.Forms.FormReceive", "AcceptDocuments", "{\"links\":\",1,\",\"packageID\":\"" + id + "\",\"documentCode\":\"DOCUMENTS_PP\"}");
            Assert.Matches("^\\{\"value\":\"TEMP/Budget-KS/\\d+\\.html\"\\}$", answer);
            Assert.Contains("<tr><td>1</td><td>15</td><td>1200.00</td><td>Принят</td></tr></table>", Protocol(answer));
            Assert.Contains("rpc SIMPLEEOD: @ObjCode='DOCUMENTS_PP', @TableEodLinks='#links'", site.Log("database.log"));
        }

        [Fact]
        public void ParsedDocumentsProtocolGoesToTheUsersFolderThroughWebSignerCommon()
        {
            Load(out string id);
            var answer = site.Ajax("WebBudget.Forms.FormShowParsedDocument", "AcceptDocuments", "{\"links\":\"2\",\"packageID\":\"" + id + "\",\"documentCode\":\"DOCUMENTS_PP\",\"format\":\"True\"}");
            Assert.Matches("^\\{\"value\":\"TEMP/Budget-KS/USERS/budget/EOD_PROTOCOL/\\d{8}_\\d{6}_DOCUMENTS_PP\\.htm\"\\}$", answer);
            var protocol = Protocol(answer);
            Assert.Contains("<tr><td>2</td><td>16</td><td>45.00</td><td>Принят</td></tr>", protocol);
            Assert.DoesNotContain("<td>15</td>", protocol);
        }

        [Fact]
        public void AcceptanceTellsAMissingPackageOrChoice()
        {
            site.SignIn();
            Assert.Contains("Не удалось принять документы [packageID] не задан.", site.GetText("FormReceive.aspx?documentCode=DOCUMENTS_PP"));
            Assert.Contains("Ошибка при получении SQL скриптов.", site.Ajax("WebBudget.Forms.FormReceive", "AcceptDocuments", "{\"links\":\"1\",\"packageID\":\"lost\",\"documentCode\":\"DOCUMENTS_PP\"}"));
            Assert.Contains("Не выбраны документы к приему.", site.Ajax("WebBudget.Forms.FormShowParsedDocument", "AcceptDocuments", "{\"links\":\",\",\"packageID\":\"lost\",\"documentCode\":\"DOCUMENTS_PP\",\"format\":\"True\"}"));
        }
    }
}
