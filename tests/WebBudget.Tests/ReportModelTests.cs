/*
 * Checks the report settings model, document printing and query reports. Each test signs in the
 * default user. It then either reads the model a page writes into its script, or stores choices
 * through saveReportParam and has ReportCreate.aspx build the report. The generated file is
 * fetched from the link in the page. Choices builds the saveReportParam body, so a test sets only
 * the fields its report reads. Failures are checked as a move to a message page, and database
 * calls as lines in database.log.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Shares the site collection's fixture, so these tests never run alongside the other page
    /// tests.
    /// </summary>
    [Collection("site")]
    public class ReportModelTests
    {
        private readonly SiteFixture site;

        public ReportModelTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void FormReportHandsTheClientTheModelOfTheReportSettings()
        {
            // dt gives the report code and rl its link; _reportModel holds the link, a tree with
            // the date settings, a checked filter and grouping GROUP1106, the title and the
            // toolbar.
            site.SignIn();
            var html = site.GetText("FormReport.aspx?dt=SQUERY_PAYMENTS&rl=1101");
            Assert.Contains("var _reportModel =  new Array({\"Link\":\"1101\"", html);
            Assert.Contains("'children':[{'text':'Дата начала','tag_':'ddate1','id':'ddate1','leaf':1,'expanded':true,'iconCls':'nav_ic_settings'},{'text':'Дата окончания'", html);
            Assert.Contains("{'text':'Счета','tag_':'Allabex.ReportProject.ReportOtbor','id':'account','key':'account','checked':true,'leaf':1,'expanded':true,'iconCls':'nav_ic_filter_on'}", html);
            Assert.Contains("'x_code':'GROUP1106'", html);
            Assert.Contains("\"Title\":\"Остатки на счетах\"", html);
            Assert.Contains("\"tooltip\":\"Сформировать\"", html);
        }

        [Fact]
        public void FormReportInFilterModeTakesTheReportOfTheCodeNotTheLink()
        {
            site.SignIn();
            // With m=filter the report is taken from the code in dt, so the title belongs to
            // SQUERY_PAYMENTS and the tree is empty, even though rl still names 1101.
            var html = site.GetText("FormReport.aspx?dt=SQUERY_PAYMENTS&rl=1101&m=filter");
            Assert.Contains("\"Title\":\"Платежи за период\"", html);
            Assert.Contains("\"TreeJSON\":\"[]\"", html);
        }

        [Fact]
        public void FormReportOfAReportThatIsNotThereSaysSo()
        {
            site.SignIn();
            // No report has link 9999, so the answer comes from FormShowMessage.aspx with its text
            // in txt; the unescaped query names the code with a space on each side.
            var answer = site.Get("FormReport.aspx?dt=SQUERY_PAYMENTS&rl=9999");
            Assert.EndsWith("/FormShowMessage.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("txt=", answer.RequestMessage.RequestUri.Query);
            Assert.Contains(" SQUERY_PAYMENTS ", System.Uri.UnescapeDataString(answer.RequestMessage.RequestUri.Query));
        }

        [Fact]
        public void ReportCreatePrintsTheDocumentsOnTheTemplateIntoAWorkbook()
        {
            site.SignIn();
            // print lists documents 601 and 602, and repType=1 asks for a workbook; the page
            // reports success in green and links the file under REPGEN/EXCEL with a number in its
            // name.
            var html = site.GetText("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=601,602&repType=1");
            Assert.Contains("<span id=\"LbNameRep\">Лимиты бюджетных обязательств</span>", html);
            Assert.Contains("style=\"color:Green;\">Файлы сформированы", html);
            // The workbook is XML spreadsheet markup, so each cell is matched as a Data element
            // with its type.
            var file = System.Text.RegularExpressions.Regex.Match(html, "<a href=(TEMP/[^ ]+/REPGEN/EXCEL/lim_bo_rep_\\d+\\.xls) id='repVP'").Groups[1].Value;
            var book = site.GetText(file);
            Assert.Contains("<Data ss:Type=\"String\">Лимиты бюджетных обязательств на 2026 год</Data>", book);
            Assert.Contains("<Data ss:Type=\"Number\">250000.0000</Data>", book);
        }

        [Fact]
        public void PrintVariantChosenInTheDialogGoesThroughRedirectToTheReportOnItsTemplate()
        {
            site.SignIn();
            // report.aspx with stDoc leads to the print-variant dialog, whose buttons are named
            // btn|template|index.
            var choice = site.Get("report.aspx?stDoc=DOCUMENTS_IZM_LIM_BO&print=601,602");
            var page = choice.RequestMessage.RequestUri.PathAndQuery.TrimStart('/');
            Assert.StartsWith("ChoicePrintVariant.aspx?RepNum=DOCUMENTS_IZM_LIM_BO&print=601,602&repGen=0", page);
            var html = choice.Content.ReadAsStringAsync().Result;
            Assert.Contains("name=\"btn|lim_bo_rep|0\" value=\"По получателям\"", html);
            Assert.Contains("name=\"btn|lim_bo_kbk|1\" value=\"По кодам классификации\"", html);
            // Posting the second button picks the lim_bo_kbk template, and the answer is
            // redirect.html with addr and the remaining parameters in its query.
            var forward = site.PostBack(page, new System.Collections.Generic.Dictionary<string, string> { { "btn|lim_bo_kbk|1", "По кодам классификации" } });
            var query = forward.RequestMessage.RequestUri.Query;
            Assert.Equal("/redirect.html", forward.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("location.replace(addr + '?' + rest.join('&'))", forward.Content.ReadAsStringAsync().Result);
            // What redirect.html's script opens: addr with the other parameters.
            Assert.StartsWith("?addr=reportCreate.aspx&", query);
            // The addr prefix is cut off by its length, leaving only the parameters meant for
            // reportCreate.aspx; the resulting workbook is made on the kbk template and holds the
            // classification code.
            var report = site.GetText("reportCreate.aspx?" + query.Substring("?addr=reportCreate.aspx&".Length));
            var file = System.Text.RegularExpressions.Regex.Match(report, "<a href=(TEMP/[^ ]+/lim_bo_kbk_\\d+\\.xls) ").Groups[1].Value;
            var book = site.GetText(file);
            Assert.Contains("<Data ss:Type=\"String\">Изменение лимитов бюджетных обязательств на 2026 год</Data>", book);
            Assert.Contains("<Data ss:Type=\"String\">07507024219900001</Data>", book);
        }

        [Fact]
        public void ReportCreateInPdfTellsTheGeneratorsError()
        {
            site.SignIn();
            // repType=5 asks for PDF, which the generator refuses; the page shows the general
            // error in red followed by the generator's own message.
            var html = site.GetText("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=601&repType=5");
            Assert.Contains("style=\"color:Red;\">Ошибка при вызове генератора отчетов.</span>", html);
            Assert.Contains("Формат PDF не поддерживается генератором отчетов.", html);
        }

        [Fact]
        public void ReportCreateOfDocumentsWithoutRowsSaysTheDocumentIsEmpty()
        {
            site.SignIn();
            // Document 999 has no rows, so the answer comes from Message.aspx with an alert
            // instead of a report.
            var answer = site.Get("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=999&repType=1");
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("alert('Документ пуст.')", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ReportCreateRunsTheQueryReportOnTheUsersDateIntoAWorkbook()
        {
            site.SignIn();
            // getReportControls answers the controls of report 1040; saveReportParam then stores
            // the date in texts as name*value$.
            Assert.Contains("\"m_link\":1040,", site.Ajax("ReportUtils", "getReportControls", "{\"link\":\"1040\",\"variant\":\"\"}"));
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*13.01.2026$", "", "", ""));
            // mode=1 runs the query report of link 1040 for the stored date; the workbook holds
            // 4120 for that day and not 870.
            var html = site.GetText("ReportCreate.aspx?repNum=1040&mode=1&repType=1");
            Assert.Contains("<span id=\"LbNameRep\">Реестр поступлений за день</span>", html);
            var file = System.Text.RegularExpressions.Regex.Match(html, "<a href=(TEMP/[^ ]+/REPGEN/EXCEL/pay_register_\\d+\\.xls) id='repVP'").Groups[1].Value;
            var book = site.GetText(file);
            Assert.Contains("<Data ss:Type=\"String\">Реестр поступлений за 13.01.2026</Data>", book);
            Assert.Contains("<Data ss:Type=\"Number\">4120.0000</Data>", book);
            Assert.DoesNotContain("870.0000", book);
        }

        [Fact]
        public void ReportCreateWithAFilterOfNoVariantSaysTheVariantDoesNotFitTheReport()
        {
            site.SignIn();
            // otAdd names DICT with variant 0, which does not fit report 1040, so ReportCreate
            // answers Message.aspx with the mismatch alert.
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*13.01.2026$", "x=1$", "1$", "DICT|0$"));
            var answer = site.Get("ReportCreate.aspx?repNum=1040&mode=1&repType=1");
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("alert('Вариант не соответствует отчету.')", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ReportCreateMakesTheDocumentOfTheKindsOfTheFilterUnderTheNodeOfTheTree()
        {
            site.SignIn();
            var form = site.GetText("A_FormReport.aspx?code=SQUERY_INCOME_KINDS&link=20560");
            Assert.Contains("\"m_tree_list_names\":[\"Группы доходов\",\"Налоги на доходы\",\"Налоги на имущество\"]", form);
            Assert.Contains("\"m_otbor_value\":\"Отобрано элементов:2\"", form);
            // SelectedUserSquery is the link of the user's filter variant, and it goes into otAdd
            // as DICTIONARY_INCOME_KIND|link.
            var userOtbor = System.Text.RegularExpressions.Regex.Match(form, "\"SelectedUserSquery\":(\\d+)").Groups[1].Value;
            // The tree argument 20572, picks one node; mode=2 answers the document itself in
            // windows-1251, so it is read as bytes and decoded with that code page.
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*13.01.2026$", "kind2=x$", "20580,20581$", "DICTIONARY_INCOME_KIND|" + userOtbor + "$", "20572,"));
            var answer = site.Get("ReportCreate.aspx?repNum=20560&mode=2");
            var document = answer.Content.ReadAsByteArrayAsync().Result;
            var html = System.Text.Encoding.GetEncoding(1251).GetString(document);
            Assert.Contains("<meta charset='windows-1251'>", html);
            Assert.Contains("<tr><td>Земельный налог</td><td>4120,0000</td></tr></table>", html);
            Assert.DoesNotContain("Налог на доходы", html);
            // m_exec_squery receives one quoted argument holding the date as yyyymmdd, the filter
            // variant link and the tree node, with its inner quotes doubled.
            Assert.Contains("exec m_exec_squery 20560,'''20260113''," + userOtbor + ",20572'", site.Log("database.log"));
        }

        [Fact]
        public void ReportCreateWritesTheXmlOfTheReportIntoAFile()
        {
            site.SignIn();
            site.Ajax("ReportUtils", "getReportControls", "{\"link\":\"20520\",\"variant\":\"\"}");
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*14.01.2026$", "", "", ""));
            // mode=3 writes the report's XML to a file under XmlTemp named after report 20520; the
            // BOM and line ends are trimmed before the text is compared.
            var html = site.GetText("ReportCreate.aspx?repNum=20520&mode=3");
            var file = System.Text.RegularExpressions.Regex.Match(html, "<a href=(TEMP/[^ ]+/XmlTemp/20520_[^ ]+\\.xml) id='repVP'").Groups[1].Value;
            Assert.Equal("<incomes date=\"20260114\"><income name=\"Земельный налог\" summa=\"870\"/></incomes>", site.GetText(file).Trim('\uFEFF', '\r', '\n'));
        }

        [Fact]
        public void ReportDialogPutsTheValuesOfTheChosenVariantIntoItsSettings()
        {
            site.SignIn();
            // A date setting gets its caption and its box.
            Assert.Contains("&nbsp&nbspДата</span><input type=\"text\" value=\"13.01.2026\" name=\"dDate\" id=\"dDate\" style=\"width:100px;\" />",
                site.GetText("report.aspx?repNum=1040"));
            // Report 20530 opens with variant 20535 selected. Posting SqueryVariant as the event
            // target with 20534 replaces cName with that variant's value, though the post sent the
            // old one.
            var html = site.GetText("report.aspx?repNum=20530");
            Assert.Contains("<option selected=\"selected\" value=\"20535\">Вариант земля</option>", html);
            Assert.Contains("<input type=\"text\" value=\"Земельный\" name=\"cName\"", html);
            html = site.PostBack("report.aspx?repNum=20530&objCode=&gateLink=", new Dictionary<string, string>
            {
                { "__EVENTTARGET", "SqueryVariant" }, { "SqueryVariant", "20534" }, { "cName", "Земельный" },
            }).Content.ReadAsStringAsync().Result;
            Assert.Contains("<option selected=\"selected\" value=\"20534\">Вариант налоги</option>", html);
            Assert.Contains("<input type=\"text\" value=\"Налог\" name=\"cName\"", html);
            // The log shows the variants procedure called with the report, null and the chosen
            // variant.
            Assert.Contains("ISV_GET_SQUERY_VARIANTS 20530,null,20534", site.Log("database.log"));
        }

        /// <summary>
        /// Builds the saveReportParam JSON. Only texts, otVals, otLinks, otAdd and tree are filled,
        /// and they go in unescaped, so they must hold no quotes or backslashes. For example,
        /// Choices("dDate*13.01.2026$", "", "", "") sets only texts.
        /// </summary>
        private static string Choices(string texts, string otVals, string otLinks, string otAdd, string tree = "") =>
            "{\"checks\":\"\",\"texts\":\"" + texts + "\",\"options\":\"\",\"otVals\":\"" + otVals + "\",\"oldOpts\":\"\",\"tree\":\"" + tree + "\",\"treeNames\":\"\",\"combo\":\"\",\"group\":\"\",\"otLinks\":\"" + otLinks + "\",\"otAdd\":\"" + otAdd + "\",\"otbors\":\"\",\"repGenFormat\":0}";
    }
}
