/*
 * Checks the report pages. pda.CustomReport.aspx fills a template with a day's rows and redirects
 * to the written HTML file, and report1.aspx writes the summary form chosen through values saved
 * in the session. It also checks that getReportControls refuses a link that is not a number. The
 * custom report tests use their own HttpClient so they can set or drop the Browser cookie, which
 * means they sign in by hand with the page's view state.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class RepmakerTests
    {
        private readonly SiteFixture site;

        public RepmakerTests(SiteFixture site) { this.site = site; }

        /// <summary>A session signed in at pda.LogIn.aspx by a browser whose name the pda pages read from a cookie.</summary>
        private HttpClient SignInWithBrowserCookie()
        {
            var cookies = new CookieContainer();
            // The cookie is added before the first request, so the sign-in already carries it.
            cookies.Add(new System.Uri(site.BaseUrl), new Cookie("Browser", "Mozilla/5.0"));
            var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
            var login = client.GetStringAsync(site.BaseUrl + "pda.LogIn.aspx").Result;
            var fields = new Dictionary<string, string> { { "tbUser", "budget" }, { "tbPassword", "budget" }, { "btOk", "OK" } };
            // The page's own __VIEWSTATE is cut from the form and HTML-decoded, so the post is
            // taken as a postback of that page.
            fields["__VIEWSTATE"] = WebUtility.HtmlDecode(Regex.Match(login, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value);
            // The answer is not read. The cookie container keeps the session for the calls that
            // follow.
            client.PostAsync(site.BaseUrl + "pda.LogIn.aspx", new FormUrlEncodedContent(fields)).Wait();
            return client;
        }

        [Fact]
        public void CustomReportFillsTheTemplateWithTheRowsOfTheDay()
        {
            using (var client = SignInWithBrowserCookie())
            {
                var answer = client.GetAsync(site.BaseUrl + "pda.CustomReport.aspx?date=13.01.2026&link=1111").Result;
                // The page redirects to a generated HTML file under the user's report folder,
                // named with a number.
                Assert.Matches("/TEMP/Budget-KS/USERS/budget/REPGEN/pda_pay_\\d+\\.html$", answer.RequestMessage.RequestUri.AbsolutePath);
                var html = answer.Content.ReadAsStringAsync().Result;
                Assert.Contains("<title>Доходы бюджета за день</title>", html);
                // The template's header rows come first, then one row per income with its sum in
                // four decimals.
                Assert.Contains("<tr><td>Поступления доходов в бюджет</td><td></td></tr><tr><td>Доход</td><td>Сумма</td></tr>"
                    + "<tr><td>Налог на доходы физических лиц</td><td align=\"right\">152340,5000</td></tr>"
                    + "<tr><td>Земельный налог</td><td align=\"right\">4120,0000</td></tr></table>", html);
            }
        }

        [Fact]
        public void CustomReportSaysSoOnADayWithoutRows()
        {
            // A day with no rows gives the title followed by a no-data line.
            using (var client = SignInWithBrowserCookie())
                Assert.Contains("<span id=\"lblTitle\">Доходы бюджета за день</span>\nНет данных",
                    client.GetStringAsync(site.BaseUrl + "pda.CustomReport.aspx?date=01.02.2026&link=1111").Result);
        }

        [Fact]
        public void CustomReportWithoutTheBrowserCookieRunsTheReportOfTheLink()
        {
            var cookies = new CookieContainer();
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies }))
            {
                var login = client.GetStringAsync(site.BaseUrl + "pda.LogIn.aspx").Result;
                var fields = new Dictionary<string, string> { { "tbUser", "budget" }, { "tbPassword", "budget" }, { "btOk", "OK" } };
                fields["__VIEWSTATE"] = WebUtility.HtmlDecode(Regex.Match(login, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value);
                client.PostAsync(site.BaseUrl + "pda.LogIn.aspx", new FormUrlEncodedContent(fields)).Wait();
                // A browser that keeps no "Browser" cookie from the sign-in.
                foreach (Cookie cookie in cookies.GetCookies(new System.Uri(site.BaseUrl)))
                    if (cookie.Name == "Browser")
                        cookie.Expired = true;
                // Without the cookie, the page still answers with the same no-data result.
                Assert.Contains("<span id=\"lblTitle\">Доходы бюджета за день</span>\nНет данных",
                    client.GetStringAsync(site.BaseUrl + "pda.CustomReport.aspx?date=01.02.2026&link=1111").Result);
            }
        }

        [Fact]
        public void Report1WritesTheSummaryFormWithoutZeroRowsInTheGeneratorsFormat()
        {
            site.SignIn();
            // Each string closes varName and opens varVal in the JSON, so the three calls store
            // link, code and delEmptyRow, and each answers 0.
            foreach (var v in new[] { "link\",\"varVal\":\"3002", "code\",\"varVal\":\"SVOD_FORM1", "delEmptyRow\",\"varVal\":\"1" })
                Assert.Equal("{\"value\":0}", site.Ajax("PelvaVo.Maps", "SaveToSession", "{\"varName\":\"" + v + "\"}"));
            // report1.aspx reads those values and redirects to the written workbook, an .xls in
            // SpreadsheetML with ss:Type cells.
            var answer = site.Get("report1.aspx");
            Assert.Matches("/temp/report/excel/svod_form1_\\d+\\.xls$", answer.RequestMessage.RequestUri.AbsolutePath);
            var book = answer.Content.ReadAsStringAsync().Result;
            Assert.Contains("<Data ss:Type=\"String\">Период: февраль 2026</Data>", book);
            Assert.Contains("<Data ss:Type=\"Number\">870.0000</Data>", book);
            // With delEmptyRow=1, the expenses row is left out.
            Assert.DoesNotContain("Расходы", book);
        }

        [Fact]
        public void Report1WritesTheRowsOfAFlatOpenDocumentForm()
        {
            site.SignIn();
            // Link 3003 with delEmptyRow=0 gives a flat OpenDocument spreadsheet that keeps the
            // expenses row.
            foreach (var v in new[] { "link\",\"varVal\":\"3003", "code\",\"varVal\":\"SVOD_FORM1", "delEmptyRow\",\"varVal\":\"0" })
                site.Ajax("PelvaVo.Maps", "SaveToSession", "{\"varName\":\"" + v + "\"}");
            var answer = site.Get("report1.aspx");
            Assert.EndsWith(".fods", answer.RequestMessage.RequestUri.AbsolutePath);
            var book = answer.Content.ReadAsStringAsync().Result;
            Assert.Contains("<text:p>Период: март 2026</text:p>", book);
            Assert.Contains("<text:p>Расходы</text:p>", book);
            Assert.Contains("<text:p>76500.2500</text:p>", book);
        }

        [Fact]
        public void GetReportControlsRefusesALinkThatIsNotANumber()
        {
            site.SignIn();
            // A link with a trailing ';' is answered with a null value.
            Assert.Equal("{\"value\":null}", site.Ajax("ReportUtils", "getReportControls", "{\"link\":\"1001;\",\"variant\":\"\"}"));
        }
    }
}
