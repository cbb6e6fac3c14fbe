/*
 * Checks the pda control panels. It covers the calculation-date figures in millions, colored
 * against the day before, and a posted or query date that becomes the calculation date for later
 * requests. It also covers the chart and itemization links, the reports list, and the panel a
 * type-one login is sent to. The chosen date outlives the request, as a plain GET shows, so tests
 * that change it restore the last day with figures in a finally block. Links are taken from the
 * page by regular expression and then followed.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class PdaControlPanelTests
    {
        private readonly SiteFixture site;

        public PdaControlPanelTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void PanelShowsTheFiguresOfTheCalculationDateInMillionsAgainstTheDayBefore()
        {
            site.SignIn();
            var html = site.GetText("pda.ControlPanel.aspx");
            Assert.Contains("<a href='javascript:ReportsList(101)'>Исполнение бюджета</a>", html);
            Assert.DoesNotContain("ReportsList(103)", html);
            Assert.Contains("<span id=\"LabelToDate\">13.01.2026</span>", html);
            // Incomes of 1 100,00 against 1 000,00 the day before show green. On the earlier day,
            // with no day before it, the same kind of figure is black.
            Assert.Contains("<span id=\"lbl_s_f_in1\" style=\"color:Green;\">1\u00a0100,00</span>", html);
            Assert.Contains("<span id=\"lbl_s_f_out1\" style=\"color:Red;\">1\u00a0050,00</span>", html);
            Assert.Contains("<span id=\"lbl_s_incoth1\" style=\"color:Black;\">50,00</span>", html);
            // cmp carries the row's full figure in units with four decimals. The itemization list
            // behind the link is checked against it.
            Assert.Contains("href=\"pda.SumItemization.aspx?date=13.01.2026&amp;baccount=7&amp;bcorr=0&amp;part=3&amp;row=3&amp;cmp=250000000,0000\"", html);
        }

        [Fact]
        public void PostedDateBecomesTheCalculationDateAndADayWithoutFiguresShowsNone()
        {
            site.SignIn();
            // The finally restores the calculation date by query, because the posted date stays
            // and would move the figures of later tests.
            try
            {
                var html = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "12.01.2026" } })
                    .Content.ReadAsStringAsync().Result;
                Assert.Contains("<span id=\"LabelToDate\">12.01.2026</span>", html);
                Assert.Contains("<span id=\"lbl_s_f_in1\" style=\"color:Black;\">1\u00a0000,00</span>", html);
                Assert.Contains("type=s_f_in1\"", html);
                // A plain GET still shows the posted date in the date box.
                Assert.Contains("value=\"12.01.2026\"", site.GetText("pda.ControlPanel.aspx"));
                html = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "11.01.2026" } }).Content.ReadAsStringAsync().Result;
                // A day with no figures leaves the date label and the figures empty instead of
                // falling back to another day.
                Assert.Contains("<span id=\"LabelToDate\"></span>", html);
                Assert.Contains("<span id=\"lbl_s_f_in1\"></span>", html);
                html = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "13.01.2026" } }).Content.ReadAsStringAsync().Result;
                Assert.Contains("<span id=\"LabelToDate\">13.01.2026</span>", html);
            }
            finally
            {
                site.GetText("pda.ControlPanel.aspx?date=13.01.2026");
            }
        }

        [Fact]
        public void BudgetPanelShowsTheLastListedDateAgainstTheDayBefore()
        {
            site.SignIn();
            var html = site.GetText("pda.ControlPanel1.aspx");
            Assert.Contains("<span id=\"LabelToDate\">13.01.2026</span>", html);
            Assert.Contains("<span id=\"lbl_G_F_IN1\" style=\"color:Green;\">2\u00a0100,00</span>", html);
            Assert.Contains("<span id=\"lbl_G_O_LIM1\" style=\"color:Red;\">90,00</span>", html);
            Assert.Contains("<span id=\"lbl_G_S_LIM1\" style=\"color:Black;\">400,00</span>", html);
        }

        [Fact]
        public void DateBeforeTheFirstDayWithFiguresShowsNoDay()
        {
            site.SignIn();
            try
            {
                var html = site.GetText("pda.ControlPanel.aspx?date=11.01.2026");
                Assert.Contains("<span id=\"LabelToDate\"></span>", html);
                // The chart link keeps the asked date even with no day shown, and that date
                // reaches the SQL as the end date.
                Assert.Contains("pda.Diagram.aspx?date=11.01.2026&amp;per=7D&amp;type=s_exp", html);
                Assert.Contains("set @dDateEnd = convert(datetime,'20260111')", site.Log("database.log"));
            }
            finally
            {
                site.GetText("pda.ControlPanel.aspx?date=13.01.2026");
            }
        }

        [Fact]
        public void EveryChartLinkOfThePanelDrawsItsFigureOverThePeriod()
        {
            site.SignIn();
            // Every chart link is drawn over the seven-day period, with the two days that have
            // figures as columns.
            var links = System.Text.RegularExpressions.Regex.Matches(site.GetText("pda.ControlPanel.aspx"), "href=\"(pda.Diagram.aspx[^\"]*)\"");
            Assert.Equal(11, links.Count);
            foreach (System.Text.RegularExpressions.Match link in links)
                Assert.Contains("<th>12.01.2026</th><th>13.01.2026</th><th>Label</th>", site.GetText(System.Net.WebUtility.HtmlDecode(link.Groups[1].Value)));
            Assert.Contains("<td>150000000</td><td>250000000</td><td>Сумма выплат</td>", site.GetText("pda.Diagram.aspx?date=13.01.2026&per=7D&type=s_exp"));
        }

        [Fact]
        public void PanelLinksListTheDocumentsBehindAFigureAndTheReportsOfAGroup()
        {
            site.SignIn();
            // Row 3's list shows documents in units and ends with an undated total of 250 000
            // 000,00, which equals that link's cmp.
            var link = System.Text.RegularExpressions.Regex.Match(site.GetText("pda.ControlPanel.aspx"), "href=\"(pda.SumItemization.aspx[^\"]*row=3[^\"]*)\"").Groups[1].Value;
            var html = site.GetText(System.Net.WebUtility.HtmlDecode(link));
            Assert.Contains("<td>13.01.2026</td><td align=\"right\">200\u00a0000\u00a0000,00</td><td>Финансовое управление</td>", html);
            Assert.DoesNotContain("7\u00a0000\u00a0000,00", html);
            Assert.Contains("<td></td><td align=\"right\">250\u00a0000\u00a0000,00</td>", html);
            Assert.Contains("link=1120' style='display:block;text-align:center;width:100px;height:120px'><img src='images/pda/file_web.png'><br />Остатки на счетах бюджета</a>",
                site.GetText("pda.ReportsList.aspx?link=102&date=13.01.2026"));
        }

        [Fact]
        public void EveryItemizationLinkOfBothPanelsListsDocumentsAddingUpToItsFigure()
        {
            // Each entry is login:page:expected link count, split on ':'. The login is also the
            // password.
            foreach (var panel in new[] { "budget:pda.ControlPanel.aspx:7", "director:pda.ControlPanel1.aspx:6" })
            {
                var p = panel.Split(':');
                site.SignIn(p[0], p[0]);
                foreach (var day in new[] { "12.01.2026", "13.01.2026" })
                {
                    var links = System.Text.RegularExpressions.Regex.Matches(site.GetText(p[1] + "?date=" + day), "href=\"(pda.SumItemization.aspx[^\"]*)\"");
                    Assert.Equal(int.Parse(p[2]), links.Count);
                    foreach (System.Text.RegularExpressions.Match link in links)
                        Assert.DoesNotContain("<font color='red'>", site.GetText(System.Net.WebUtility.HtmlDecode(link.Groups[1].Value)));
                }
            }
        }

        [Fact]
        public void TypeOneLoginGoesToTheBudgetPanelWhoseLinksReadTheBudgetsDocuments()
        {
            site.NewSession();
            var answer = site.PostBack("pda.LogIn.aspx", new Dictionary<string, string>
            {
                { "tbUser", "director" }, { "tbPassword", "director" }, { "btOk", "OK" }, { "ScrWidth", "1280" }, { "ScrHeight", "1024" },
            });
            // The director login lands on ControlPanel1, not on the default panel.
            Assert.EndsWith("/pda.ControlPanel1.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("<td>200000000</td><td>350000000</td><td>Выплаты, всего</td>", site.GetText("pda.Diagram.aspx?date=13.01.2026&per=7D&type=G_EXP1"));
            var docs = site.GetText("pda.SumItemization.aspx?date=13.01.2026&baccount=7&bcorr=0&part=1&row=1&cmp=250000000,0000");
            Assert.Contains("Поступления, всего.", docs);
            Assert.Contains("<td>13.01.2026</td><td align=\"right\">50\u00a0000\u00a0000,00</td><td>Министерство финансов области</td>", docs);
            // The itemization reads the documents through the form's select procedure with the day
            // and budget account 7.
            Assert.Contains("EXECUTE D0531775_SELECT_DOCS @dDate='20260113', @nBaccount=7", site.Log("database.log"));
        }

        [Fact]
        public void WrongDateGoesToTheMessagePage()
        {
            site.SignIn();
            // A date with a one-digit day and month sends the browser to the message page.
            var answer = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "1.1.2026" } });
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
        }
    }
}
