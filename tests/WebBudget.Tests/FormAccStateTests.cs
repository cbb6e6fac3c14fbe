/*
 * Checks FormAccState.aspx for a signed-in user. With an account link, the page data carries that
 * account's number, name and link, plus the document row. With an empty account list, the data
 * reports zero accounts chosen.
 */
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormAccStateTests
    {
        private readonly SiteFixture site;

        public FormAccStateTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void AccountStateOfOneAccountShowsItsNumberAndRows()
        {
            site.SignIn();
            var html = site.GetText("FormAccState.aspx?dt=DOCUMENTS_ACCSTATE&dl=11&rn=7&dm=ac");
            Assert.Matches("<title>\\s*Состояние лицевых счетов\\s*</title>", html);
            Assert.Contains("\"caccount\":\"40204810000000000001\",\"scaccount\":\"Управление образования\",\"link\":\"11\"", html);
            Assert.Contains("Платёжное поручение 7", html);
        }

        [Fact]
        public void AccountStateWithoutAccountsCountsNoneChosen()
        {
            site.SignIn();
            // An empty dl leaves date1 and scaccount empty, and the caccount field becomes the
            // count of chosen accounts, which is zero.
            var html = site.GetText("FormAccState.aspx?dt=DOCUMENTS_ACCSTATE&dl=&rn=8&dm=bo");
            Assert.Contains("\"date1\":\"\",\"caccount\":\"Отобрано: 0\",\"scaccount\":\"\"", html);
        }
    }
}
