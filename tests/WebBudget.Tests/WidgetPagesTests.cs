using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class WidgetPagesTests
    {
        private readonly SiteFixture site;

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
            Assert.Contains("[[[\"System.String\",\"name\"],[\"System.Decimal\",\"value\"]],[[\"Январь\",1250.5000],[\"Февраль\",980.0000]]]", html);
            Assert.StartsWith("Отсутствуют данные.", site.GetText("widget_chart3.aspx?c=NONE"));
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
