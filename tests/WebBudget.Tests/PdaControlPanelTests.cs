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
            Assert.Contains("<span id=\"lbl_s_f_in1\" style=\"color:Green;\">1\u00a0100,00</span>", html);
            Assert.Contains("<span id=\"lbl_s_f_out1\" style=\"color:Red;\">1\u00a0050,00</span>", html);
            Assert.Contains("<span id=\"lbl_s_incoth1\" style=\"color:Black;\">50,00</span>", html);
            Assert.Contains("href=\"pda.SumItemization.aspx?date=13.01.2026&amp;baccount=7&amp;bcorr=0&amp;part=3&amp;row=3&amp;cmp=250000000,0000\"", html);
        }

        [Fact]
        public void PostedDateBecomesTheCalculationDateAndTheFirstDayComparesWithItself()
        {
            site.SignIn();
            try
            {
                var html = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "12.01.2026" } })
                    .Content.ReadAsStringAsync().Result;
                Assert.Contains("<span id=\"LabelToDate\">12.01.2026</span>", html);
                Assert.Contains("<span id=\"lbl_s_f_in1\" style=\"color:Black;\">1\u00a0000,00</span>", html);
                Assert.Contains("type=s_f_in1\"", html);
                Assert.Contains("value=\"12.01.2026\"", site.GetText("pda.ControlPanel.aspx"));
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
        public void WrongDateGoesToTheMessagePage()
        {
            site.SignIn();
            var answer = site.PostBack("pda.ControlPanel.aspx", new Dictionary<string, string> { { "tbDate1", "1.1.2026" } });
            Assert.EndsWith("/Message.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
        }
    }
}
