/*
 * Tests that sign in through a shared SiteFixture, fetch widget, portal and navigator pages, and
 * check fragments of the returned markup. Each test calls SignIn before its first request. Error
 * cases are checked by the path of the request behind the final response, which must end in
 * /FormError.aspx, and by the message in its body.
 */
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Classes in the "site" collection share the fixture from that collection's definition and
    /// don't run in parallel with each other.
    /// </summary>
    [Collection("site")]
    public class WidgetPagesTests
    {
        private readonly SiteFixture site;

        /// <summary>
        /// xUnit makes a new instance for every test, so anything kept between tests has to live in
        /// the fixture.
        /// </summary>
        public WidgetPagesTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void AuctionWidgetShowsTheTitleAndARowForEachState()
        {
            site.SignIn();
            var html = site.GetText("Widgeteauction.aspx");
            Assert.Contains("<div id=\"wi_title\">Электронные аукционы</div>", html);
            Assert.Contains("<td><span style=\"cursor:pointer;\">Завершено</span></td><td><span style=\"cursor:pointer;\">9</span></td>", html);
        }

        [Fact]
        public void ChartWidgetHandsItsSeriesToTheScriptWithLowerCaseColumns()
        {
            site.SignIn();
            var html = site.GetText("widget_chart3.aspx?c=WI_EXEC");
            // The script gets an array whose first element lists each column as [type, name] with
            // lower-case names, and whose second holds the rows. A code with no data gives a
            // message instead.
            Assert.Contains("[[[\"System.String\",\"name\"],[\"System.Decimal\",\"value\"]],[[\"Январь\",1250.5000],[\"Февраль\",980.0000]]]", html);
            Assert.StartsWith("Отсутствуют данные.", site.GetText("widget_chart3.aspx?c=NONE"));
        }

        [Fact]
        public void TableWidgetShowsItsRowsWithTheDaysChangeBesideEachSum()
        {
            site.SignIn();
            var html = site.GetText("widget.aspx?c=WI_ACCSTATE");
            Assert.Contains("AccStateShowAccount('DOCUMENTS_ACCSTATE', 21020, 7, 21021, 0); return false;\">Состояние лицевого счёта</a>", html);
            Assert.Contains("<td><span>Вид средств</span></td><td><span>Остаток</span></td><td><span>Расход</span></td>", html);
            // Sums use spaces between digit groups and a comma before the decimals, so 1500000.50
            // shows as "  1 500 000,50". The title names the date of the balance.
            Assert.Contains(">  1 500 000,50<br></span><span title=\"Остаток на счёте за 13.01.2026\" class=\"inc\"", html);
            // A negative change is wrapped in parentheses with class dec, and the quotes around
            // the handler's arguments are encoded as &#39;.
            Assert.Contains("class=\"dec\" onclick=\"AccStateMoveCtrl(21020, 0, 0, &#39;20261201&#39;, &#39;ost&#39;, &#39;[account],dep&#39;, &#39;21021,2&#39;, &#39;20260113&#39;);return false;\" style=\"cursor:pointer;\">(-  2 500,25)</span>", html);
            Assert.Contains("<td><span>Вид средств</span></td><td><span>Изменение остатка</span></td>", site.GetText("widget.aspx?c=WI_FINANCE_DAY"));
            // An unknown code yields fewer than three tables, and the page answers with this
            // message instead of a table.
            Assert.StartsWith("Сервер не вернул данные (число таблиц < 3)", site.GetText("widget.aspx?c=WI_NONE"));
        }

        [Fact]
        public void InfoPortalListsTheNewsNewestFirstAndTheBalancesOfTheAccount()
        {
            site.SignIn();
            var html = site.GetText("FormInfoPortal.aspx?cc=5");
            // The pattern needs the 01.12.2026 item before the 25.11.2026 one, so the newest comes
            // first. (.|\n)* lets the match run across lines.
            Assert.Matches("01\\.12\\.2026</td><td[^>]*>Новый порядок учёта\\.\\.\\.<a href='' onclick='click_ContinueNews\\(21001\\);return false'>далее</a>(.|\\n)*25\\.11\\.2026(.|\\n)*click_ContinueNews\\(1\\)", html);
            Assert.Contains("<span id=\"lbBlockAccsName\">Остатки на счетах</span>", html);
            // [БР_ТЕК]-[КР] of the account's rows of the correspondent the page asks for.
            Assert.Contains(">40204810000000000001</td><td style=\"font-family:Verdana;font-size:8pt;\">1300000,5</td>", html);
            Assert.Contains(">40204810000000000002</td>", html);
            Assert.DoesNotContain("40204810000000000003", html);
        }

        [Theory]
        [InlineData("ProxyNavigator.aspx", "Пустое значение gateLink")]
        [InlineData("ProxyNavigator.aspx?link=x1", "Некорректное значение gateLink")]
        public void ProxyNavigatorTellsAMissingOrWrongGateLink(string path, string message)
        {
            site.SignIn();
            var answer = site.Get(path);
            // A missing link and a wrong link both end on the error page and differ only in the
            // message.
            Assert.EndsWith("/FormError.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(message, answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SummatorWithoutItsCachedParametersShowsTheMessage()
        {
            site.SignIn();
            var answer = site.Get("formSummator.aspx");
            Assert.EndsWith("/FormError.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Не извлечены из кеша начальные параметры сумматора", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
