using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class ReportModelTests
    {
        private readonly SiteFixture site;

        public ReportModelTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void FormReportHandsTheClientTheModelOfTheReportSettings()
        {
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
            var html = site.GetText("FormReport.aspx?dt=SQUERY_PAYMENTS&rl=1101&m=filter");
            Assert.Contains("\"Title\":\"Платежи за период\"", html);
            Assert.Contains("\"TreeJSON\":\"[]\"", html);
        }

        [Fact]
        public void FormReportOfAReportThatIsNotThereSaysSo()
        {
            site.SignIn();
            var answer = site.Get("FormReport.aspx?dt=SQUERY_PAYMENTS&rl=9999");
            Assert.EndsWith("/FormShowMessage.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("txt=", answer.RequestMessage.RequestUri.Query);
            Assert.Contains(" SQUERY_PAYMENTS ", System.Uri.UnescapeDataString(answer.RequestMessage.RequestUri.Query));
        }

        [Fact]
        public void ReportCreatePrintsTheDocumentsOnTheTemplateIntoAWorkbook()
        {
            site.SignIn();
            var html = site.GetText("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=601,602&repType=1");
            Assert.Contains("<span id=\"LbNameRep\">Лимиты бюджетных обязательств</span>", html);
            Assert.Contains("style=\"color:Green;\">Файлы сформированы", html);
            var file = System.Text.RegularExpressions.Regex.Match(html, "<a href=(TEMP/[^ ]+/REPGEN/EXCEL/lim_bo_rep_\\d+\\.xls) id='repVP'").Groups[1].Value;
            var book = site.GetText(file);
            Assert.Contains("<Data ss:Type=\"String\">Лимиты бюджетных обязательств на 2026 год</Data>", book);
            Assert.Contains("<Data ss:Type=\"Number\">250000.0000</Data>", book);
        }

        [Fact]
        public void PrintVariantChosenInTheDialogGoesThroughRedirectToTheReportOnItsTemplate()
        {
            site.SignIn();
            var choice = site.Get("report.aspx?stDoc=DOCUMENTS_IZM_LIM_BO&print=601,602");
            var page = choice.RequestMessage.RequestUri.PathAndQuery.TrimStart('/');
            Assert.StartsWith("ChoicePrintVariant.aspx?RepNum=DOCUMENTS_IZM_LIM_BO&print=601,602&repGen=0", page);
            var html = choice.Content.ReadAsStringAsync().Result;
            Assert.Contains("name=\"btn|lim_bo_rep|0\" value=\"По получателям\"", html);
            Assert.Contains("name=\"btn|lim_bo_kbk|1\" value=\"По кодам классификации\"", html);
            var forward = site.PostBack(page, new System.Collections.Generic.Dictionary<string, string> { { "btn|lim_bo_kbk|1", "По кодам классификации" } });
            var query = forward.RequestMessage.RequestUri.Query;
            Assert.Equal("/redirect.html", forward.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("location.replace(addr + '?' + rest.join('&'))", forward.Content.ReadAsStringAsync().Result);
            // What redirect.html's script opens: addr with the other parameters.
            Assert.StartsWith("?addr=reportCreate.aspx&", query);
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
            var html = site.GetText("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=601&repType=5");
            Assert.Contains("style=\"color:Red;\">Ошибка при вызове генератора отчетов.</span>", html);
            Assert.Contains("Формат PDF не поддерживается генератором отчетов.", html);
        }

        [Fact]
        public void ReportCreateOfDocumentsWithoutRowsSaysTheDocumentIsEmpty()
        {
            site.SignIn();
            var answer = site.Get("ReportCreate.aspx?repNum=DOCUMENTS_LIM_BO&print=999&repType=1");
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("alert('Документ пуст.')", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ReportCreateRunsTheQueryReportOnTheUsersDateIntoAWorkbook()
        {
            site.SignIn();
            Assert.Contains("\"m_link\":1040,", site.Ajax("ReportUtils", "getReportControls", "{\"link\":\"1040\",\"variant\":\"\"}"));
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*13.01.2026$", "", "", ""));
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
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", Choices("dDate*13.01.2026$", "x=1$", "1$", "DICT|0$"));
            var answer = site.Get("ReportCreate.aspx?repNum=1040&mode=1&repType=1");
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("alert('Вариант не соответствует отчету.')", answer.Content.ReadAsStringAsync().Result);
        }

        private static string Choices(string texts, string otVals, string otLinks, string otAdd) =>
            "{\"checks\":\"\",\"texts\":\"" + texts + "\",\"options\":\"\",\"otVals\":\"" + otVals + "\",\"oldOpts\":\"\",\"tree\":\"\",\"treeNames\":\"\",\"combo\":\"\",\"group\":\"\",\"otLinks\":\"" + otLinks + "\",\"otAdd\":\"" + otAdd + "\",\"otbors\":\"\",\"repGenFormat\":0}";
    }
}
