using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    // The pages at the root of 004_WebBudget/src and ReportMaker's report.aspx.
    [Collection("site")]
    public class RootPagesTests
    {
        private readonly SiteFixture site;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts in a fresh signed-in
        /// session.
        /// </summary>
        public RootPagesTests(SiteFixture site) { this.site = site; site.SignIn(); }

        [Fact]
        public void AccStateListLinksEachDocumentOfTheClass()
        {
            var html = site.GetText("pda.AccStateList.aspx");
            Assert.Contains("href='pda.AccState.aspx?varn=101'", html);
            Assert.Contains("Остатки на счетах", html);
        }

        [Fact]
        public void AccStateShowsTheRowsUpToTheCalculationDateWithoutTheCheckedField()
        {
            // v is the dictionary's value in three comma-separated parts. The middle part "x" is
            // still a part, so the value is accepted.
            var html = site.GetText("pda.AccState.aspx?varn=101&v=11,x,31");
            Assert.Contains("Управление образования", html);
            // Sums are formatted with a non-breaking space as the thousands separator and a comma
            // as the decimal point: 1500.50 shows as "1 500,50".
            Assert.Contains("<td style=\"text-align:right\">1\u00a0500,50</td>", html);
            Assert.Contains("<td style=\"text-align:right\">250,25</td>", html);
            // Document 9 lies past the calculation date and is left out. The checked-field column
            // ("Отметка") is not shown.
            Assert.DoesNotContain("Платёжное поручение 9", html);
            Assert.DoesNotContain("Отметка", html);
            Assert.Contains("<script>var varn=101;</script>", html);
        }

        [Fact]
        public void AccStateRefusesAValueOfTheDictionaryWithoutThreeParts()
        {
            // "11,31" has only two parts, so the page shows the parameter error instead of rows.
            var html = site.GetText("pda.AccState.aspx?varn=101&v=11,31");
            Assert.Contains("Некорректные входные параметры.", html);
            Assert.Contains("Словарь вернул некорректное значение", html);
        }

        [Fact]
        public void DictionaryOfAccountsLinksTheKeysAndShowsAnEmptyInn()
        {
            var html = site.GetText("Dictionary.aspx?type=acc&filt=40204");
            // retrow returns the row's key as three comma-separated parts. An empty part stays
            // empty, as in "12,,32", and an empty INN cell is rendered as &nbsp;.
            Assert.Contains("retrow('11,21,31')\">40204810000000000001</a>", html);
            Assert.Contains("retrow('12,,32')", html);
            Assert.Contains("<td>&nbsp;</td>", html);
        }

        [Fact]
        public void SumItemizationTotalsTheExecutedDocumentsAndMarksADifferentSum()
        {
            // cmp is the sum to compare with. 1500,5 equals the total of the executed documents,
            // so the total is shown plain.
            var html = site.GetText("pda.SumItemization.aspx?date=01.12.2026&baccount=0&bcorr=0&part=1&row=1&cmp=1500,5");
            Assert.Contains("Сумма доходов за день (субсидии и субвенции).", html);
            Assert.Contains(">1\u00a0500,50<", html);
            // The 999,00 document is not totalled, and the itemization has no "Номер" column.
            Assert.DoesNotContain("999,00", html);
            Assert.DoesNotContain("Номер", html);
            // With cmp=1 the total 1 500,50 differs from the given sum, so it is shown in red.
            html = site.GetText("pda.SumItemization.aspx?date=01.12.2026&baccount=0&bcorr=0&part=1&row=1&cmp=1");
            Assert.Contains("<font color='red'>1\u00a0500,50</font>", html);
        }

        [Fact]
        public void ReportBuildsTheTitleAndButtonAndMakesTheUserFilterOnce()
        {
            var html = site.GetText("report.aspx?repNum=1001");
            Assert.Contains("Платежи за период", html);
            // The quotes in the script call are HTML-encoded as &#39;.
            Assert.Contains("createReport(1,1001,&#39;&#39;,0);", html);
            // The page is requested a second time. Single then proves the user filter row was
            // inserted only once across both requests.
            site.GetText("report.aspx?repNum=1001");
            Assert.Single(Regex.Matches(site.Log("database.log"), "insert into object_var \\(object,name,orders,users,link_self\\)values\\(2,'Пользовательский фильтр',1,5,1001\\)"));
        }

        [Fact]
        public void ExecuteQueryAsksForTheCheckNumberThenShowsTheTable()
        {
            // A wrong check number ("1") is answered with the required-field message, not with
            // query results.
            var fields = new Dictionary<string, string> { { "tbQuery", "select name from list_documents" }, { "tbQuestion", "1" }, { "btExecute", "OK" } };
            var html = site.PostBack("FormExecuteQuery.aspx", fields).Content.ReadAsStringAsync().Result;
            Assert.Contains("Не заполнено обязательное поле.", html);
            var now = DateTime.Now;
            // The check number is hour × day × days in the month. At 10 o'clock on the 15th of a
            // 30-day month it is 10 × 15 × 30 = 4500.
            fields["tbQuestion"] = (now.Hour * now.Day * DateTime.DaysInMonth(now.Year, now.Month)).ToString();
            html = site.PostBack("FormExecuteQuery.aspx", fields).Content.ReadAsStringAsync().Result;
            Assert.Contains("<td>Остатки на счетах</td>", html);
            // A DELETE is answered with the statement lowercased and prefixed with "no".
            fields["tbQuery"] = "DELETE FROM list_documents";
            html = site.PostBack("FormExecuteQuery.aspx", fields).Content.ReadAsStringAsync().Result;
            Assert.Contains("nodelete from list_documents", html);
        }

        [Fact]
        public void AnaliticsNamesTheMissingParameter()
        {
            // Without dc the page names the missing document. With dc but no links it names the
            // missing documents to mark.
            Assert.Contains("value=\"Не задан документ\"", site.GetText("FormAnalitics.aspx"));
            Assert.Contains("value=\"Не выбраны документы для простановки признаков\"", site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_0512884"));
        }

        [Fact]
        public void RedirectGoesToThePathOrTellsItIsMissing()
        {
            // The client follows redirects, so RequestUri is the final address the redirect led
            // to.
            var answer = site.Get("Redirect.aspx?path=temptest.aspx");
            Assert.EndsWith("/temptest.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Не определен путь", site.GetText("Redirect.aspx"));
        }

        [Fact]
        public void DateSelectReturnsTheChosenDayToTheOpener()
        {
            // 5 December 2026 is day 9835 after 1 January 2000: 26 years with 7 leap days make
            // 9497, plus 338 days into 2026. The initial day is rendered as the selected cell.
            var html = site.GetText("pda_DateSelect.aspx?initial=2026-12-05&opener=temptest.aspx");
            // A day of the calendar is posted as the days since 1 January 2000.
            Assert.Contains("style=\"background-color:Silver;color:White;width:14%;\"><a href=\"javascript:__doPostBack('Calendar1','9835')\"", html);
            // 7 December 2026 is day 9837. Posting it as the calendar's event argument selects
            // that day.
            var day = (new DateTime(2026, 12, 7) - new DateTime(2000, 1, 1)).Days.ToString();
            var answer = site.PostBack("pda_DateSelect.aspx?initial=2026-12-05&opener=temptest.aspx",
                new Dictionary<string, string> { { "__EVENTTARGET", "Calendar1" }, { "__EVENTARGUMENT", day } });
            // The chosen day goes back to the opener as ?date= in dd.MM.yyyy form.
            Assert.Equal("?date=07.12.2026", answer.RequestMessage.RequestUri.Query);
        }

        [Fact]
        public void DiagramOfAnUnknownTypeStopsBeforeTheChart()
        {
            var html = site.GetText("pda.Diagram.aspx?date=2026-12-01&per=7D&type=xx");
            Assert.Contains("href=\"pda.ControlPanel.aspx\"", html);
            // An unknown type still links back to the control panel but renders none of the period
            // links.
            Assert.DoesNotContain("per_link", html);
        }

        [Fact]
        public void SummaryReportTellsItIsNotSupportedWithoutSums()
        {
            var html = site.GetText("FormSelectedReports.aspx?corr=31&mode=1&beginP=20261101&endP=20261130&name=x&object=20");
            Assert.Contains("Сводный отчёт о поступлениях", html);
            Assert.Contains("Этот отчет не поддерживается в текущей версии", html);
        }

        [Fact]
        public void SummaryReportShowsTheSumsOfTheCorrespondentAndItsExcelBookIsDownloaded()
        {
            site.SignIn();
            var page = "FormSelectedReports.aspx?corr=31&mode=0&beginP=20261101&endP=20261130&name=x&object=20050";
            var html = site.GetText(page);
            Assert.Contains("x. Сводный отчёт о доходах  (01.11.2026-30.11.2026)", html);
            Assert.Contains("Налог на доходы физических лиц", html);
            Assert.Contains("2000,5", html);
            Assert.Contains("@corr_In = '31',@dDateBegin='20261101',@dDateEnd='20261130',@codeDoc='DOCUMENTS_INCOMES'", site.Log("database.log"));
            // Posting the downloadURL field leads, through redirects, to the Excel book under
            // /REPORT/. Its body is checked as SpreadsheetML text.
            var book = site.PostBack(page, new Dictionary<string, string> { { "downloadURL", "" } });
            Assert.Contains("/REPORT/SvodReport_budget_", book.RequestMessage.RequestUri.AbsolutePath);
            var text = book.Content.ReadAsStringAsync().Result;
            Assert.Contains("<Worksheet ss:Name=\"Страница1\">", text);
            Assert.Contains("<Data ss:Type=\"String\">Арендная плата</Data>", text);
            // The consolidated budget adds up every correspondent.
            Assert.Contains("7000,5", site.GetText(page.Replace("mode=0", "mode=1")));
        }

        [Fact]
        public void SettingsExportSendsTheFileOfTheLastExport()
        {
            site.SignIn();
            // The export page answers 500 until an export has been made in this session.
            Assert.Equal(500, (int)site.Get("UserSettingsExport.aspx").StatusCode);
            // OPER_EDIT is opened before the Ajax export is called, in the same session.
            site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401060&pc=OPERATION_AUTOMAT");
            site.Ajax("WebBudget.UserSettingsOperEdit", "ExportOperations", "{\"operLinks\":[\"21551\"],\"allExport\":false}");
            var answer = site.Get("UserSettingsExport.aspx");
            // The header gives the file name in quotes, so they are trimmed before comparing.
            Assert.Equal("operExport.sql", answer.Content.Headers.ContentDisposition.FileName.Trim('"'));
            Assert.Contains(" SELECT 21551, 'AUTOMAT_OPER', NULL, 1, NULL, NULL", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
