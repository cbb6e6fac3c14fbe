using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
            // A 24-bit bitmap of two pixels: a red district and a green one.
            var bmp = new byte[] { 0x42, 0x4D, 62, 0, 0, 0, 0, 0, 0, 0, 54, 0, 0, 0, 40, 0, 0, 0, 2, 0, 0, 0, 1, 0, 0, 0, 1, 0, 24, 0, 0, 0, 0, 0, 8, 0, 0, 0,
                0x13, 0x0B, 0, 0, 0x13, 0x0B, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 255, 0, 128, 0, 0, 0 };
            Directory.CreateDirectory(Site("images"));
            File.WriteAllBytes(Site("images", "map_raion.bmp"), bmp);
            site.SignIn();
            Assert.Contains("<span id=\"lbDocumentName\">Карта районов</span>", site.GetText("Maps.aspx"));
            Assert.Equal("{\"value\":\"Южный район: 7 учреждений|\"}", site.Ajax("PelvaVo.Maps", "GetRaionName", "{\"X\":1,\"Y\":0}"));
            Assert.Equal("{\"value\":null}", site.Ajax("PelvaVo.Maps", "GetRaionName", "{\"X\":2,\"Y\":0}"));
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
        public void LoadingWithoutAFileShowsTheMessage()
        {
            site.NewSession();
            var answer = site.PostBack("doc_eod_load.aspx?documentCode=DOCUMENTS_BO", new Dictionary<string, string> { { "btnSave", "" } });
            Assert.Contains("Не удалось обработать файл", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
