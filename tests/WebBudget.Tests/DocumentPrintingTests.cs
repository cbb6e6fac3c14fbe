/*
 * Checks the DocumentPrinting print pages, the PelvaVo map and work-period pages, and the
 * SaveLoadDocs send and load pages. It drives the site through the shared SiteFixture and inspects
 * three things: the HTML answered, the files the pages left under the run folder, and the SQL
 * lines written to database.log. Print follows a print request to the file the page ends on and
 * normalises it so that whole runs of tags can be matched. Site turns a site-relative path into a
 * path on disk under RunDir/site. Every test but the last signs in first; the last starts a new
 * session instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>Printing pages of DocumentPrinting, the period settings of PelvaVo and the sending and loading of documents of SaveLoadDocs.</summary>
    [Collection("site")]
    public class DocumentPrintingTests
    {
        /// <summary>
        /// xUnit hands this in through the constructor, and every request below goes through it, so
        /// SignIn and NewSession shape what the later calls of a test see.
        /// </summary>
        private readonly SiteFixture site;

        public DocumentPrintingTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Joins RunDir, "site" and the parts with the platform's separator, e.g. Site("TEMP",
        /// "Budget-KS", "UNLOADS", "x.txt") gives RunDir/site/TEMP/Budget-KS/UNLOADS/x.txt.
        /// </summary>
        private string Site(params string[] parts) => Path.Combine(new[] { site.RunDir, "site" }.Concat(parts).ToArray());

        // A print of the site's templates: the file the page wrote and sent, with the blanks between tags dropped.
        private string Print(string path, out string file)
        {
            var answer = site.Get(path);
            // The answer's RequestMessage is the last request sent, so after a redirect its
            // AbsolutePath is the printed file's address, still URL-encoded; the limits test
            // decodes it for that reason.
            file = answer.RequestMessage.RequestUri.AbsolutePath;
            // Decodes the body as UTF-16 little-endian and removes any whitespace between two
            // tags, e.g. "</tr>\r\n  <tr>" becomes "</tr><tr>"; whitespace inside an element's
            // text is kept.
            return Regex.Replace(Encoding.Unicode.GetString(answer.Content.ReadAsByteArrayAsync().Result), ">\\s+<", "><");
        }

        [Fact]
        public void ContractChangePrintsTheObligationAndTheFooterFromTheSettings()
        {
            site.SignIn();
            var html = site.GetText("izm_dog.aspx?stDoc=DOCUMENTS_IZM_DOG&print=501");
            Assert.Contains("075, 0702, 4219900, 001, 310", html);
            Assert.Contains("БО-12", html);
            Assert.Contains("Исполнитель бухгалтер Петрова А.С., тел. 22-33-44", html);
            Assert.Contains("Заместитель главного бухгалтера Орлова Н.П.", html);
        }

        [Fact]
        public void PrintSkipsLinksThatAreNotNumbers()
        {
            site.SignIn();
            // "x" is not a number and is dropped, so only link 502's document is printed and 501's
            // does not appear.
            var html = site.GetText("izm_dog.aspx?stDoc=DOCUMENTS_IZM_DOG&print=x,502");
            Assert.Contains("БО-13", html);
            Assert.DoesNotContain("БО-12", html);
            // The order of the selection counts the skipped entry too.
            Assert.Contains("(link,REC_ORDER) VALUES(502,2)", site.Log("database.log"));
        }

        [Fact]
        public void LimitsPrintWritesTheDocumentsOnTheSitesTemplateAndSendsIt()
        {
            site.SignIn();
            // An empty templ asks for the site's own template; both links are printed into one
            // file under the budget user's HTMLREPS/lim_bo folder.
            var html = Print("lim_bo.aspx?stDoc=DOCUMENTS_LIM_BO&print=601,602&templ=", out var path);
            Assert.Contains("/TEMP/Budget-KS/USERS/budget/PRINT/HTMLREPS/lim_bo/", path);
            // Decodes the address and drops its leading "/" so that Split gives no empty first
            // part, then checks that the file is on disk, e.g. "/TEMP/Budget-KS/..." becomes
            // Site("TEMP", "Budget-KS", ...).
            Assert.True(File.Exists(Site(WebUtility.UrlDecode(path).TrimStart('/').Split('/'))));
            // In the rows below, each sum is shown as stored, with a dot and four places, while
            // the Итого row is formatted with a comma: 250000.0000 + 0 gives 250000,0000.
            Assert.Contains("<p>Организация: Школа № 5(03101)</p>", html);
            // The empty sum of 602 counts as 0 in the total.
            Assert.Contains("<tr><td>3</td><td>2026-02-01</td><td>Школа № 5</td><td>07507024219900001</td><td>250000.0000</td></tr>"
                + "<tr><td>4</td><td>2026-02-01</td><td>Школа № 5</td><td>07507024219900001</td><td>0</td></tr><tr><td colspan=\"4\">Итого</td><td>250000,0000</td></tr>", html);
            Assert.Contains("<p>Руководитель Кузнецов И.И.</p>", html);
        }

        [Fact]
        public void LimitsChangePrintWithAUserTemplateThatIsNotThereTakesTheSitesTemplate()
        {
            site.SignIn();
            // The named user template does not exist, so the page falls back to the site's
            // template, which still renders the title and the month line.
            var html = Print("izm_lim_bo.aspx?stDoc=DOCUMENTS_IZM_LIM_BO&print=601&templ=nothere.xslt", out _);
            Assert.Contains("<title>Изменение лимитов бюджетных обязательств</title>", html);
            Assert.Contains("<p>на март 2026 г.</p>", html);
        }

        [Fact]
        public void PaymentOrderPrintsTheSumOfTheChosenOrdersInWordsAndSplitsTheNoteAtVat()
        {
            site.SignIn();
            // Two payment orders; SUMMA1 spells their combined sum, and the registry test lists
            // the same two links with 820.00 for one and 2320.50 in total.
            var html = Print("Platezhka.aspx?stDoc=DOCUMENTS_0401002&print=801,20041", out var path);
            Assert.Contains("/PRINT/HTMLREPS/plat/", path);
            Assert.Contains("<tr><td>NUMBER</td><td>245</td></tr>", html);
            Assert.Contains("<tr><td>SUMMA1</td><td>Две тысячи триста двадцать рублей пятьдесят копеек</td></tr>", html);
            // The note is cut before its VAT phrase: primech keeps the text up to it, trailing
            // space included, and primech1 gets the rest.
            Assert.Contains("<tr><td>primech</td><td>Оплата учебников по договору Д-45 </td></tr><tr><td>primech1</td><td>НДС не облагается</td></tr>", html);
        }

        [Fact]
        public void BudgetListChangePrintsBothDocumentsWithTheQuarterTotals()
        {
            site.SignIn();
            var html = Print("izm_br.aspx?stDoc=DOCUMENTS_IZM_BR&print=20001,20002", out _);
            // The blanks after the date remain because Print only drops whitespace between tags,
            // not inside a paragraph.
            Assert.Contains("<p>СПРАВКА - УВЕДОМЛЕНИЕ № 21</p><p>16.03.2026             </p><p>Школа № 5 : 03101</p><p>01 Местный бюджет</p>", html);
            Assert.Contains("<tr><td>07507024219900002</td><td>12000.0000</td><td>3000.0000</td>", html);
            Assert.Contains("<tr><td>Итого</td><td>52000,0000</td><td>3000,0000</td><td>43000,0000</td><td>3000,0000</td><td>3000,0000</td></tr>", html);
            Assert.Contains("<p>Главный бухгалтер Сидорова Е.В.</p>", html);
        }

        [Fact]
        public void NoticePrintNamesThePaymentOfTheFirstDocumentAndListsBoth()
        {
            site.SignIn();
            // The header names the payment document of the first link, 20011, while the table
            // lists the rows of both documents.
            var html = Print("Rep1np18.aspx?stDoc=DOCUMENTS_1NP18&print=20011,20012&templ=", out _);
            Assert.Contains("<p>ООО Книга, ИНН 7709876543</p><p>Подлежат уточнению реквизиты платежного документа № 245 от 15 апреля 2026 г. г.</p>", html);
            Assert.Contains("<tr><td>250</td><td>2026-04-16</td><td>Смирнов П.А.</td><td>770112345678</td><td>320.0000</td></tr>", html);
        }

        [Fact]
        public void ReportPrintWritesTheReportItsPartsAndTheirTabs()
        {
            site.SignIn();
            // The main report file is named after the document code, and its numbered parts sit
            // beside it.
            var html = Print("SVod28n.aspx?stDoc=DOCUMENTS_FNREP&print=20031", out var path);
            Assert.EndsWith("/DOCUMENTS_FNREP.htm", path);
            Assert.Contains("<p>Администрация района</p><p>на 2026-04-01</p>", html);
            Assert.Contains("<td>Расходы</td><td>480000.0000</td></tr><tr><td>3</td><td>450</td>", html);
            Assert.Contains("<p>Руководитель Кузнецов И.И.</p><p>Главный бухгалтер Сидорова Е.В.</p>", html);
            // Fetches part _2 at the same address with the file name swapped, and reads it as
            // UTF-16 without the tag cleanup, since only plain words are checked.
            var part = Encoding.Unicode.GetString(site.Get(path.Replace("DOCUMENTS_FNREP.htm", "DOCUMENTS_FNREP_2.htm").TrimStart('/')).Content.ReadAsByteArrayAsync().Result);
            Assert.Contains("Расходы", part);
            Assert.DoesNotContain("Доходы", part);
            // A second report, link 20032, prints a different administration, so the header
            // follows the document printed.
            Assert.Contains("Администрация поселения", Print("SVod28n.aspx?stDoc=DOCUMENTS_FNREP&print=20032", out _));
        }

        [Fact]
        public void RegistryListsThePaymentOrdersWithTheirTotal()
        {
            site.SignIn();
            var answer = site.Get("PrintReestr.aspx?stLink=801,20041");
            // Unlike the print files, the registry is decoded as code page 1251; it goes through
            // the same whitespace cleanup.
            var html = Regex.Replace(Encoding.GetEncoding(1251).GetString(answer.Content.ReadAsByteArrayAsync().Result), ">\\s+<", "><");
            Assert.Contains("<tr><td>246</td><td>16.04.2026</td><td>Отдел образования</td><td>ООО Кровля</td><td>Оплата ремонта кровли по смете</td><td>820.00</td></tr>", html);
            Assert.Contains("Итого документов: 2</td><td>2320.50</td>", html);
            // The links reach the stored procedure through a temp table named in @cTableLink, not
            // as a list argument.
            Assert.Contains("exec [dbo].[web_eod_save_sample_2_repxml] @cTableLink='#tmpLinks'", site.Log("database.log"));
        }

        [Fact]
        public void PaymentRequestIsPrintedOnThePage()
        {
            site.SignIn();
            // This print comes back in the page itself, so its text is read directly and no file
            // address is checked.
            var html = site.GetText("documentpr14.aspx?stDoc=DOCUMENTS_PR14&print=901");
            Assert.Contains("ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № 14", html);
            Assert.Contains("Две тысячи семьсот пятьдесят рублей двадцать пять копеек", html);
        }

        [Fact]
        public void PaymentRequestWithoutADateIsPrintedOnThePage()
        {
            site.SignIn();
            // Link 29101 has no date and still prints with the same amount in words.
            var html = site.GetText("documentpr14.aspx?stDoc=DOCUMENTS_PR14&print=29101");
            Assert.Contains("ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № 15", html);
            Assert.Contains("Две тысячи семьсот пятьдесят рублей двадцать пять копеек", html);
        }

        [Fact]
        public void MapNamesTheDistrictUnderTheMouseByItsColour()
        {
            // The site's images/map_raion.bmp: a red district, a green one and white.
            site.SignIn();
            Assert.Contains("<span id=\"lbDocumentName\">Карта районов</span>", site.GetText("Maps.aspx"));
            // Each call posts JSON coordinates; a pixel in a district's colour answers the
            // district's name and count followed by "|", and (2,0), which lies in no district,
            // answers null.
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
            // The form posts the year and period and presses btnSave as a postback.
            site.PostBack("SETTINGSWORKPERIOD.aspx", new Dictionary<string, string> { { "wneYear", "2027" }, { "ddlPrd", "5" }, { "btnSave", "" } });
            // The save calls the procedure with the posted year and period and @bAllPeriod=0.
            Assert.Contains("RN_SET_VIEW_PERIOD @iYear=2027,@iPeriod=5,@bAllPeriod=0", site.Log("database.log"));
            // Reloading shows the saved values, so the period is kept for the user beyond the
            // posted form.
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
            // The file is read back as code page 1251; its name is the document code with an EOD_
            // prefix.
            var text = File.ReadAllText(Site("TEMP", "Budget-KS", "UNLOADS", "EOD_DOCUMENTS_BO.txt"), Encoding.GetEncoding(1251));
            // One line per link, each field ended by "|", lines joined by CRLF with no break after
            // the last.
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
            // A new session posts btnSave with no file attached, and the page answers its error
            // text.
            site.NewSession();
            var answer = site.PostBack("doc_eod_load.aspx?documentCode=DOCUMENTS_BO", new Dictionary<string, string> { { "btnSave", "" } });
            Assert.Contains("Не удалось обработать файл", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
