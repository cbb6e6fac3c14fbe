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
    }
}
