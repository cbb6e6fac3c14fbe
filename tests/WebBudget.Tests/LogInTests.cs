using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class LogInTests
    {
        private readonly SiteFixture site;

        public LogInTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void LogInPageTitleCarriesTheComplexName()
        {
            var html = site.GetText("LogIn.aspx");
            Assert.Contains("<title>::: Бюджет-WEB. Версия 13.1.1.6515-13.02.00 :::", html);
        }
    }
}
