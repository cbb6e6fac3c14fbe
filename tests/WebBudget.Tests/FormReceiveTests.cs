/*
 * Follows Minfin packages from upload to an accepted protocol as a signed-in user. The upload ends
 * on a list page whose URL carries the packageID, which AcceptDocuments then needs along with the
 * chosen row numbers. The accept call answers the URL of an HTML protocol, which Protocol fetches
 * and decodes as windows-1251. A last test checks the messages for a missing package, an unknown
 * one and an empty choice.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Minfin packages: payment orders loaded through doc_eod_load.aspx, listed by FormReceive.aspx and
    /// accepted by its AcceptDocuments; financing orders uploaded through FormUploadDocument.aspx,
    /// parsed and listed by FormShowParsedDocument.aspx and accepted by its AcceptDocuments, which
    /// writes the protocol through WebSignerCommon.
    /// </summary>
    [Collection("site")]
    public class FormReceiveTests
    {
        private readonly SiteFixture site;

        public FormReceiveTests(SiteFixture site) { this.site = site; }

        // Signs in and posts the package file as the page's form does; answers the page it goes on to.
        private HttpResponseMessage Upload(string url, string button, string field, string fileName, string text)
        {
            site.SignIn();
            // The file body is encoded in windows-1251, and the named button is posted with an
            // empty value so the page handles its click.
            return site.PostBack(url, new Dictionary<string, string> { { button, "" } }, field, fileName, Encoding.GetEncoding(1251).GetBytes(text));
        }

        /// <summary>
        /// Reads packageID from the URL the client ended on after the upload's redirect, or an
        /// empty string if that URL has none.
        /// </summary>
        private static string PackageID(HttpResponseMessage answer) => Regex.Match(answer.RequestMessage.RequestUri.Query, "packageID=([^&]*)").Groups[1].Value;

        // The protocol whose URL AcceptDocuments answered, as the browser gets it (windows-1251).
        private string Protocol(string answer) =>
            Encoding.GetEncoding(1251).GetString(site.Get(Regex.Match(answer, "\"value\":\"([^\"]*)\"").Groups[1].Value).Content.ReadAsByteArrayAsync().Result);

        [Fact]
        public void PackageOfDocEodLoadIsListedAndTheChosenOrderAccepted()
        {
            // Each PP line has 41 fields. Only the number, date, sum and the name at index 20 are
            // set, and the rest stay empty. The second order reuses the array with another number
            // and sum.
            string[] pp = Enumerable.Repeat("", 41).ToArray();
            pp[0] = "15"; pp[1] = "2026-01-12"; pp[3] = "120000"; pp[20] = "ООО Ромашка";
            string first = string.Join("|", pp);
            pp[0] = "16"; pp[3] = "4500";
            var loaded = Upload("doc_eod_load.aspx?documentCode=DOCUMENTS_PP", "btnSave", "UploadedFile", "17.PP1",
                "HEAD|2005.08|001|1|\r\nPP|" + first + "|\r\nPP|" + string.Join("|", pp) + "|\r\n");
            var page = loaded.Content.ReadAsStringAsync().Result;
            Assert.Contains("\tДокументы пакета", page);
            // The sum 120000 is listed as 1200,00, so it is read in hundredths. Each row gets a
            // checkbox option_N, checked by default.
            Assert.Contains("<TD><input type='checkbox' name ='option_1' id ='option_1' checked/></TD><TD>15</TD><TD>2026-01-12</TD><TD>1200,00</TD><TD>ООО Ромашка</TD>", page);
            // ",1," chooses only the first row, so only order 15 appears in the protocol.
            var answer = site.Ajax("WebBudget.Forms.FormReceive", "AcceptDocuments", "{\"links\":\",1,\",\"packageID\":\"" + PackageID(loaded) + "\",\"documentCode\":\"DOCUMENTS_PP\"}");
            Assert.Matches("^\\{\"value\":\"TEMP/Budget-KS/\\d+\\.html\"\\}$", answer);
            Assert.Contains("<tr><td>1</td><td>15</td><td>1200,00</td><td>Принят</td></tr></table>", Protocol(answer));
            Assert.Contains("rpc SIMPLEEOD: @ObjCode='DOCUMENTS_PP', @TableEodLinks='#links'", site.Log("database.log"));
        }

        [Fact]
        public void UploadedPackageIsParsedShownAndItsProtocolWrittenThroughWebSignerCommon()
        {
            var uploaded = Upload("FormUploadDocument.aspx?documentCode=DOCUMENTS_RF", "btUpload", "fileUpload", "15.RF1",
                "FK|2007.07|001|\r\nFROM|002|Управление образования|0100|УФК|\r\nRF|7|2026-02-01|1|1|001|Финуправление|40201|Бюджет|2500\u000100.00|||||||||002|Управление образования|0100|03100|\r\n");
            var page = site.GetText("FormShowParsedDocument.aspx?documentCode=DOCUMENTS_RF&packageID=" + PackageID(uploaded));
            Assert.Contains("Принимаемый файл: <b>15.RF1</b>", page);
            Assert.Contains("value = '1' checked /></TD><TD>7</TD><TD>2026-02-01</TD><TD>250000,00</TD><TD>Управление образования</TD>", page);
            // The page's hidden m_links field holds the rows it checked, and that value is passed
            // back unchanged.
            string links = Regex.Match(page, "name=\"m_links\" id=\"m_links\" value=\"([^\"]*)\"").Groups[1].Value;
            var answer = site.Ajax("WebBudget.Forms.FormShowParsedDocument", "AcceptDocuments", "{\"links\":\"" + links + "\",\"packageID\":\"" + PackageID(uploaded) + "\",\"documentCode\":\"DOCUMENTS_RF\",\"format\":\"True\"}");
            // This protocol is written under the user's EOD_PROTOCOL folder and named by date,
            // time and document code.
            Assert.Matches("^\\{\"value\":\"TEMP/Budget-KS/USERS/budget/EOD_PROTOCOL/\\d{8}_\\d{6}_DOCUMENTS_RF\\.htm\"\\}$", answer);
            Assert.Contains("<tr><td>1</td><td>7</td><td>250000,00</td><td>Принят</td></tr>", Protocol(answer));
        }

        [Fact]
        public void AcceptanceTellsAMissingPackageOrChoice()
        {
            site.SignIn();
            Assert.Contains("Не удалось принять документы [packageID] не задан.", site.GetText("FormReceive.aspx?documentCode=DOCUMENTS_PP"));
            // An unknown packageID gets past the link check but finds no scripts. A links value of
            // only a comma counts as no documents chosen.
            Assert.Contains("Ошибка при получении SQL скриптов.", site.Ajax("WebBudget.Forms.FormReceive", "AcceptDocuments", "{\"links\":\"1\",\"packageID\":\"lost\",\"documentCode\":\"DOCUMENTS_PP\"}"));
            Assert.Contains("Не выбраны документы к приему.", site.Ajax("WebBudget.Forms.FormShowParsedDocument", "AcceptDocuments", "{\"links\":\",\",\"packageID\":\"lost\",\"documentCode\":\"DOCUMENTS_PP\",\"format\":\"True\"}"));
        }
    }
}
