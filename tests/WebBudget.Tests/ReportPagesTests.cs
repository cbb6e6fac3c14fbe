/*
 * Checks the report pages of the running site by signing in as the seed's user, fetching a page
 * and matching fragments of its HTML. The two save tests depend on call order. SaveSigns carries
 * only "state;sign" pairs and no document links, so each test first opens FormAnalitics for the
 * documents in the same session. It then reopens the page to read back the icons the save left.
 */
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share one SiteFixture instance and do not run in parallel with
    /// each other, so they all talk to the one started site in turn.
    /// </summary>
    [Collection("site")]
    public class ReportPagesTests
    {
        private readonly SiteFixture site;

        public ReportPagesTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void ReportsListShowsTheGroupsQueryVariantsWithTheirIcons()
        {
            site.SignIn();
            // link=110 selects the group. Each of its query variants is listed as its own link
            // (1111, 1112) with the same date carried on.
            var html = site.GetText("pda.ReportsList.aspx?date=13.01.2026&link=110");
            Assert.Contains("<a href='pda.CustomReport.aspx?date=13.01.2026&link=1111' style='display:block;text-align:center;width:100px;height:120px'><img src='images/pda/money.png'><br />Доходы бюджета за день</a>", html);
            // Only the end of the second entry is matched. Its long caption is cut and ends in
            // "..." before the closing tags.
            Assert.Contains("link=1112' style='display:block;text-align:center;width:100px;height:120px'><img src='images/pda/chart.png'><br />Диаграмма остатков на счетах бюджета по дням и мес...</a></span></div>", html);
        }

        [Fact]
        public void AnaliticsShowsEachSignCheckedOnAllSomeOrNoneOfTheDocuments()
        {
            site.SignIn();
            var plain = site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_0531775&links=901,902,");
            // checked.gif marks a sign set on both documents 901 and 902, and middle.gif marks one
            // set on only some of them. The row gives the sign's code, number and name.
            Assert.Contains("src='images/FormAnalitics/checked.gif' onclick=\"CheckClick('Image0', 0)\"></td><td>1</td><td>1</td><td>Срочный</td>", plain);
            Assert.Contains("src='images/FormAnalitics/middle.gif' onclick=\"CheckClick('Image1', 1)\"></td><td>2</td><td>2</td><td>На контроле</td>", plain);
        }

        [Fact]
        public void AnaliticsOfCreditDocumentsAreShownAndSavedInObjectCredit()
        {
            site.SignIn();
            var credit = site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_CREDIT_DOG&links=22501,22502");
            Assert.Contains("checked.gif' onclick=\"CheckClick('Image0', 0)\"></td><td>1</td><td>1</td><td>Срочный</td>", credit);
            Assert.Contains("middle.gif' onclick=\"CheckClick('Image1', 1)\"></td><td>2</td><td>2</td><td>На контроле</td>", credit);
            // Each item is "state;sign": "0;1" takes sign 1 off and "1;2" sets sign 2 on the
            // documents opened just before.
            Assert.Equal("{\"value\":true}", site.Ajax("FormAnalitics", "SaveSigns", "{\"data\":[\"0;1\",\"1;2\"]}"));
            // Reopening for 22502 alone shows what the save left on that one document: sign 1
            // unchecked, sign 2 checked.
            credit = site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_CREDIT_DOG&links=22502");
            Assert.Contains("unchecked.gif' onclick=\"CheckClick('Image0', 0)\">", credit);
            Assert.Contains("checked.gif' onclick=\"CheckClick('Image1', 1)\"></td><td>1</td>", credit);
        }

        [Fact]
        public void AnaliticsSaveSetsTheCheckedSignsOnTheDocumentsAndTakesOffTheUnchecked()
        {
            site.SignIn();
            site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_0531775&links=903,904");
            // Here the pairs run the other way ("1;1" on, "0;2" off), so Image0 (sign 1) turns
            // checked and Image1 (sign 2) unchecked.
            Assert.Equal("{\"value\":true}", site.Ajax("FormAnalitics", "SaveSigns", "{\"data\":[\"1;1\",\"0;2\"]}"));
            var html = site.GetText("FormAnalitics.aspx?dc=DOCUMENTS_0531775&links=903,904");
            Assert.Contains("checked.gif' onclick=\"CheckClick('Image0', 0)\">", html);
            Assert.Contains("unchecked.gif' onclick=\"CheckClick('Image1', 1)\">", html);
        }

        [Fact]
        public void DiagramChartsTheChosenFigureOfEachDayOfThePeriod()
        {
            site.SignIn();
            var html = site.GetText("pda.Diagram.aspx?date=13.01.2026&per=7D&type=s_f_in1&ct=0");
            // A regex is used because the whitespace between the table tags varies. It expects one
            // column per day and the chosen figure's caption as the label.
            Assert.Matches(@"<th>12\.01\.2026</th><th>13\.01\.2026</th><th>Label</th>\s*</tr><tr>\s*<td>1000000000</td><td>1100000000</td><td>Остаток на начало дня</td>", html);
            Assert.Contains("<span class='per_curr'>7D</span>", html);
        }
    }
}
