using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>Printing pages of DocumentPrinting, the period settings of PelvaVo and the sending and loading of documents of SaveLoadDocs.</summary>
    [Collection("site")]
    public class DocumentPrintingTests
    {
        private readonly SiteFixture site;

        public DocumentPrintingTests(SiteFixture site) { this.site = site; }

        private string Site(params string[] parts) => Path.Combine(new[] { site.RunDir, "site" }.Concat(parts).ToArray());

        // A user template in the site's templates folder, chosen by ?templ=.
        private void UserTemplate()
        {
            Directory.CreateDirectory(Site("templates"));
            File.WriteAllText(Site("templates", "test.xslt"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
                + "<xsl:template match=\"/\"><html><body><xsl:for-each select=\"ds/data\"><p><xsl:value-of select=\"corr3_name\"/>; <xsl:value-of select=\"Summa\"/>; "
                + "<xsl:value-of select=\"Period\"/>; <xsl:value-of select=\"Footer\"/></p></xsl:for-each></body></html></xsl:template></xsl:stylesheet>");
        }

        [Fact]
        public void ContractChangePrintsTheObligationAndTheFooterFromTheSettings()
        {
            site.SignIn();
            var html = site.GetText("izm_dog.aspx?stDoc=DOCUMENTS_IZM_DOG&print=501");
            Assert.Contains("075, 0702, 4219900, 001, 310", html);
            Assert.Contains("БО-12", html);
            Assert.Contains("Исполнитель бухгалтер Петрова А.С., тел. 22-33-44", html);
        }

        [Fact]
        public void PrintSkipsLinksThatAreNotNumbers()
        {
            site.SignIn();
            var html = site.GetText("izm_dog.aspx?stDoc=DOCUMENTS_IZM_DOG&print=x,502");
            Assert.Contains("БО-13", html);
            Assert.DoesNotContain("БО-12", html);
            // The order of the selection counts the skipped entry too.
            Assert.Contains("(link,REC_ORDER) VALUES(502,2)", site.Log("database.log"));
        }

        [Fact]
        public void LimitsPrintWritesTheDocumentAndSendsIt()
        {
            site.SignIn();
            UserTemplate();
            var answer = site.Get("lim_bo.aspx?stDoc=DOCUMENTS_LIM_BO&print=601,602&templ=test.xslt");
            var path = answer.RequestMessage.RequestUri.AbsolutePath;
            Assert.Contains("/TEMP/Budget-KS/USERS/budget/PRINT/HTMLREPS/lim_bo/", path);
            var text = Encoding.Unicode.GetString(answer.Content.ReadAsByteArrayAsync().Result);
            // The empty sum of 602 counts as 0 in the total.
            Assert.Contains("Школа № 5; 250000,0000; ; Руководитель Кузнецов И.И.", text);
            Assert.True(File.Exists(Site(WebUtility.UrlDecode(path).TrimStart('/').Split('/'))));
        }

        [Fact]
        public void LimitsChangePrintNamesTheMonthOfTheChange()
        {
            site.SignIn();
            UserTemplate();
            var answer = site.Get("izm_lim_bo.aspx?stDoc=DOCUMENTS_IZM_LIM_BO&print=601&templ=test.xslt");
            Assert.Contains("; на март 2026 г.;", Encoding.Unicode.GetString(answer.Content.ReadAsByteArrayAsync().Result));
        }

        [Fact]
        public void PaymentOrderPrintsTheSumInWordsAndSplitsTheNoteAtVat()
        {
            site.SignIn();
            Directory.CreateDirectory(Site("templates"));
            File.WriteAllText(Site("templates", "pp.xslt"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\">"
                + "<xsl:for-each select=\"NewDataSet/data\"><p><xsl:value-of select=\"NUMBER\"/>; <xsl:value-of select=\"SUMMA1\"/>; <xsl:value-of select=\"primech\"/>|<xsl:value-of select=\"primech1\"/></p></xsl:for-each></xsl:template></xsl:stylesheet>");
            var answer = site.Get("Platezhka.aspx?stDoc=DOCUMENTS_0401002&print=801&templ=pp.xslt");
            Assert.Contains("/PRINT/HTMLREPS/plat/", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("245; Одна тысяча пятьсот рублей пятьдесят копеек; Оплата учебников по договору Д-45 |НДС не облагается",
                Encoding.Unicode.GetString(answer.Content.ReadAsByteArrayAsync().Result));
        }

        [Fact]
        public void PaymentRequestIsPrintedOnThePage()
        {
            site.SignIn();
            var html = site.GetText("documentpr14.aspx?stDoc=DOCUMENTS_PR14&print=901");
            Assert.Contains("ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № 14", html);
            Assert.Contains("Две тысячи семьсот пятьдесят рублей двадцать пять копеек", html);
        }

        [Fact]
        public void MapNamesTheDistrictUnderTheMouseByItsColour()
        {
            // The site's images/map_raion.bmp: a red district, a green one and white.
            site.SignIn();
            Assert.Contains("<span id=\"lbDocumentName\">Карта районов</span>", site.GetText("Maps.aspx"));
            Assert.Equal("{\"value\":\"Южный район: 7 учреждений|\"}", site.Ajax("PelvaVo.Maps", "GetRaionName", "{\"X\":1,\"Y\":0}"));
            Assert.Equal("{\"value\":null}", site.Ajax("PelvaVo.Maps", "GetRaionName", "{\"X\":2,\"Y\":0}"));
            // A click builds the summary report of the district's node and sends to the report page.
            Assert.Equal("{\"value\":\"FormSelectedReports.aspx\"}", site.Ajax("PelvaVo.Maps", "ClickMouseButton", "{\"X\":0,\"Y\":1}"));
            Assert.Contains("svod_map_list @nLink='1'", site.Log("database.log"));
        }

        [Fact]
        public void WorkPeriodShowsAndSavesTheUsersPeriod()
        {
            site.SignIn();
            Assert.Contains("value=\"2026\" id=\"wneYear\"", site.GetText("SETTINGSWORKPERIOD.aspx"));
            site.PostBack("SETTINGSWORKPERIOD.aspx", new Dictionary<string, string> { { "wneYear", "2027" }, { "ddlPrd", "5" }, { "btnSave", "" } });
            Assert.Contains("RN_SET_VIEW_PERIOD @iYear=2027,@iPeriod=5,@bAllPeriod=0", site.Log("database.log"));
            var html = site.GetText("SETTINGSWORKPERIOD.aspx");
            Assert.Contains("value=\"2027\" id=\"wneYear\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"5\">", html);
        }

        [Fact]
        public void SendingWritesTheDocumentsTextFile()
        {
            site.SignIn();
            var html = site.GetText("doc_eod_save.aspx?stDocument=DOCUMENTS_BO&stLink=701,702");
            Assert.Contains("Скачать (EOD_DOCUMENTS_BO.txt)", html);
            var text = File.ReadAllText(Site("TEMP", "Budget-KS", "UNLOADS", "EOD_DOCUMENTS_BO.txt"), Encoding.GetEncoding(1251));
            Assert.Equal("BO|17|10.03.2026|Школа № 5|90000.00|\r\nBO|18|11.03.2026|Школа № 7|50000.00|", text);
        }

        [Fact]
        public void SendingWithoutLinksShowsTheMessage()
        {
            site.SignIn();
            Assert.Contains("не заданы линки документов", site.GetText("doc_eod_save.aspx?stDocument=DOCUMENTS_BO"));
        }

        [Fact]
        public void LoadingKeepsTheUploadedPackageAndHandsItOn()
        {
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }))
            {
                string url = site.BaseUrl + "doc_eod_load.aspx?documentCode=DOCUMENTS_BO";
                string page = client.GetStringAsync(url).Result;
                var form = new MultipartFormDataContent();
                foreach (var name in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
                {
                    var m = System.Text.RegularExpressions.Regex.Match(page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"");
                    if (m.Success) form.Add(new StringContent(m.Groups[1].Value), name);
                }
                form.Add(new StringContent(""), "btnSave");
                form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("HEAD|2006.02|\r\n")), "UploadedFile", "17.BO1");
                var answer = client.PostAsync(url, form).Result;
                Assert.Contains("FormReceive.aspx?packageID=", answer.Headers.Location.OriginalString);
                Assert.EndsWith("&documentCode=DOCUMENTS_BO", answer.Headers.Location.OriginalString);
                Assert.Single(Directory.GetFiles(Site("TEMP", "Budget-KS", "eod"), "17.BO1", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void LoadingWithoutAFileShowsTheMessage()
        {
            site.NewSession();
            var answer = site.PostBack("doc_eod_load.aspx?documentCode=DOCUMENTS_BO", new Dictionary<string, string> { { "btnSave", "" } });
            Assert.Contains("Не удалось обработать файл", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
