/*
 * Checks the report list, chart, user card and report form pages. The default user is signed in
 * before every test, because xUnit builds a new instance of the class for each one. Tests read
 * rendered HTML, call AJAX methods by type and method name, and look in database.log for the
 * queries the server issued. Some tests switch to the administrator partway through and back,
 * because giving a login, changing a supplier's status or deleting another user's variant depends
 * on who is signed in.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    // ReportsList, NewDiagram, UserManagerViewForm and A_FormReport with their AjaxMethods.
    [Collection("site")]
    public class ReportListPagesTests
    {
        private readonly SiteFixture site;

        /// <summary>
        /// The sign-in here runs once per test; tests that need the administrator sign in again
        /// themselves.
        /// </summary>
        public ReportListPagesTests(SiteFixture site) { this.site = site; site.SignIn(); }

        [Fact]
        public void ReportsListLinksTheVariantsUnderTheManagersNodeAndTheMapReports()
        {
            // The date is carried into each variant's link; variant 1120 is listed as a link,
            // while the map report appears as an anchor with no href.
            var html = site.GetText("ReportsList.aspx?date=13.01.2026");
            Assert.Contains("<li><a href=\"pda.CustomReport.aspx?date=13.01.2026&amp;link=1120\">Остатки на счетах бюджета</a></li>", html);
            Assert.Contains("<li><a target=\"blank\">Поступления по районам</a></li></ul>", html);
        }

        [Fact]
        public void GetPathLooksUpTheMapReportsFileUnderTheUsersColorAndAnswersNothingWhereItIsMissing()
        {
            // No file is found for INPAY_MAP with corr -1, so the answer is an empty string. The
            // log shows mapmenu searched by the call text, with [corr] kept as written and the
            // inner quotes doubled for SQL.
            Assert.Equal("{\"value\":\"\"}", site.Ajax("WebBudget.ReportsList", "GetPath", "{\"reportCode\":\"INPAY_MAP\",\"corr\":-1}"));
            Assert.Contains("select path from mapmenu where JSFunc='OpenReportFromOtherServer(''INPAY_MAP'',[corr])'", site.Log("database.log"));
        }

        [Fact]
        public void NewDiagramChartsTheFiguresOfEachDayOfTheYearAndOfTheMonthChosen()
        {
            // By default the chart reaches back one year: for 13.01.2026 the query starts at
            // 13.01.2025, and the table has one column per day with figures, plus Label.
            var html = site.GetText("NewDiagram.aspx?date=13.01.2026");
            Assert.Matches(@"<th>20\.11\.2025</th><th>12\.01\.2026</th><th>13\.01\.2026</th><th>Label</th>\s*</tr><tr>\s*<td>900000000</td><td>1000000000</td><td>1100000000</td><td>Остаток на начало дня</td>", html);
            Assert.Contains("set @dDateBegin = convert(datetime,'13.01.2025')", site.Log("database.log"));
            // Posting Month through Button1 moves the start back one month only, to 13.12.2025, so
            // 20.11.2025 drops out and the table opens with 12.01.2026.
            html = site.PostBack("NewDiagram.aspx?date=13.01.2026", new Dictionary<string, string> { { "DropDownList1", "Месяц" }, { "Button1", "" } }).Content.ReadAsStringAsync().Result;
            Assert.Contains("set @dDateBegin = convert(datetime,'13.12.2025')", site.Log("database.log"));
            Assert.Matches(@"<tr>\s*<th>12\.01\.2026</th><th>13\.01\.2026</th><th>Label</th>", html);
        }

        [Fact]
        public void UserCardShowsTheRegistrationDataOfALegalEntity()
        {
            // With type=2 the card shows a legal entity: its name in red with the quotes
            // HTML-encoded, the state and KPP rows, and no passport row.
            var html = site.GetText("UserManagerViewForm.aspx?nlink=310&type=2&status=2");
            Assert.Contains("<b style='color:RED'>ООО &quot;Стройснаб&quot;</b>", html);
            Assert.Matches("<tr id=\"sost\">\\s*<td></td><td>Учетная запись заведена</td>", html);
            Assert.Matches("<tr id=\"kpp\">\\s*<td></td><td>770201001</td>", html);
            Assert.DoesNotContain("id=\"pasport\"", html);
        }

        [Fact]
        public void ChangingThePasswordRegistersItHiddenFromItsOwnerAndShowsWhen()
        {
            // Posting btnChangePwd logs GZW_USER_REGISTER for link 310 in mode 1 and answers
            // script that resubmits the opener's user form; the reloaded card then carries the
            // pwdChangeInfo span.
            var answer = site.PostBack("UserManagerViewForm.aspx?nlink=310&type=2&status=2", new Dictionary<string, string> { { "btnChangePwd", "" } });
            Assert.Contains("window.opener.document.formUserManager.submit();", answer.Content.ReadAsStringAsync().Result);
            Assert.Contains("GZW_USER_REGISTER: @nLink='310', @nMode='1'", site.Log("database.log"));
            Assert.Contains("<span id=\"pwdChangeInfo\">", site.GetText("UserManagerViewForm.aspx?nlink=310&type=2&status=2"));
        }

        [Fact]
        public void ChangeUserRegInfoAnswersTheRegistersResult()
        {
            // The card of user 311 is loaded in this session before the AJAX call to its page.
            site.GetText("UserManagerViewForm.aspx?nlink=311&type=0&status=1");
            Assert.Equal("{\"value\":\"ok\"}", site.Ajax("UserManagerViewForm", "ChangeUserRegInfo", "{\"userLink\":\"311\",\"pwd\":\"secret\"}"));
        }

        [Fact]
        public void OnlyAnAdministratorGivesALogin()
        {
            // As the default user, AddUserAccount answers the re-authorisation message; after the
            // administrator signs in, the same call answers ok and the card with status=2 lists
            // sidorov.
            Assert.Equal("{\"value\":\"Операция заблокирована! Пожалуйста, пройдите повторную авторизацию\"}",
                site.Ajax("UserManagerViewForm", "AddUserAccount", "{\"login\":\"sidorov\",\"userpwd\":\"1\",\"userlink\":\"311\"}"));
            site.SignIn("admin", "admin");
            Assert.Equal("{\"value\":\"ok\"}", site.Ajax("UserManagerViewForm", "AddUserAccount", "{\"login\":\"sidorov\",\"userpwd\":\"1\",\"userlink\":\"311\"}"));
            Assert.Contains("<td></td><td>sidorov</td>", site.GetText("UserManagerViewForm.aspx?nlink=311&type=0&status=2"));
        }

        [Fact]
        public void StatusChangesOfASupplierAreStoredAndShownOnItsCard()
        {
            site.SignIn("admin", "admin");
            // Each entry is method:status. After each call as administrator, the hidden status
            // field on supplier 301's card must hold the number after the colon, so the three
            // calls give 3, 1 and 2 in turn.
            foreach (var change in new[] { "StopUserRegister:3", "AddUserProblem:1", "StartUserRegister:2" })
            {
                Assert.Equal("{\"value\":\"ok\"}", site.Ajax("UserManagerViewForm", change.Split(':')[0], "{\"userlink\":301}"));
                Assert.Contains("id=\"status\" type=\"hidden\" value=\"" + change.Split(':')[1] + "\"", site.GetText("UserLoginRegInfo.aspx?mode=1&lk=301"));
            }
        }

        [Fact]
        public void ReportFormShowsTheReportsTreeAndToolbar()
        {
            // The tree goes into a hidden input as single-quoted JSON, so its apostrophes appear
            // encoded as &#39;, while the toolbar is plain JSON with a tooltip on each button.
            var html = site.GetText("A_FormReport.aspx?code=SQUERY_INCOMES&link=1020");
            Assert.Contains("<span id=\"lblTitle\">Доходы за период</span>", html);
            Assert.Contains("value=\"[{&#39;text&#39; : &#39;Группировка и сортировка&#39;", html);
            Assert.Contains("&#39;text&#39; : &#39;Группировка доходов&#39;, &#39;id&#39; : &#39;GROUP1021&#39;", html);
            Assert.Contains("\"tooltip\":\"Сформировать отчет\"", html);
        }

        [Fact]
        public void GroupGridListsTheFieldsOfTheGroupingWithTheirCodes()
        {
            // Grouping 1021 answers two rows, each made of a leading 1 or 0, a caption, a field
            // code and a position.
            Assert.Contains("\"ArrData\":[[1,\"Плательщик\",\"PAYER\",1],[0,\"Получатель\",\"RECIPIENT\",2]]",
                site.Ajax("WebBudget.A_FormReport", "getGroupGrid", "{\"link\":1021}"));
        }

        [Fact]
        public void ReportFormOfAnOldQuerySaysItIsOutdated()
        {
            // For QUERY_OLD the page renders an alert that the report is outdated.
            Assert.Contains("alert('Данный отчет устарел и не поддерживается в Бюджет Веб.')", site.GetText("A_FormReport.aspx?code=QUERY_OLD&link=1020"));
        }

        [Fact]
        public void UsersVariantOfAReportIsListedUntilDeleted()
        {
            // saveReportParam with every field empty puts settings into the session, and
            // createNewVariant then saves them under a name; the variant's link comes from its
            // answer.
            site.GetText("A_FormReport.aspx?code=SQUERY_INCOMES&link=1030");
            site.Ajax("WebBudget.A_FormReport", "saveReportParam", "{\"checks\":\"\",\"texts\":\"\",\"options\":\"\",\"otVals\":\"\",\"oldOpts\":\"\",\"tree\":\"\",\"treeNames\":\"\",\"combo\":\"\",\"group\":\"\",\"otLinks\":\"\",\"otAdd\":\"\",\"otbors\":\"\",\"repGenFormat\":0}");
            var variant = Regex.Match(site.Ajax("WebBudget.A_FormReport", "createNewVariant", "{\"name\":\"Мой вариант\",\"link\":\"1030\",\"corrMap\":\"\"}"), "\"value\":\"(\\d+)\"").Groups[1].Value;
            Assert.Contains("var rvar =  new Array([{\"m_link\":\"" + variant + "\",\"m_name\":\"Мой вариант\",\"m_user\":\"\"}]);",
                site.GetText("A_FormReport.aspx?code=SQUERY_INCOMES&link=1030"));
            // Another user's variant is not deleted.
            site.SignIn("admin", "admin");
            site.Ajax("WebBudget.A_FormReport", "deleteVariant", "{\"link\":\"" + variant + "\",\"corrMap\":\"\"}");
            // Back as the default user the variant is still listed, since the administrator's
            // delete left it, and only this user's own delete removes it.
            site.SignIn();
            Assert.Contains("\"m_link\":\"" + variant + "\"", site.GetText("A_FormReport.aspx?code=SQUERY_INCOMES&link=1030"));
            site.Ajax("WebBudget.A_FormReport", "deleteVariant", "{\"link\":\"" + variant + "\",\"corrMap\":\"\"}");
            // The same session lists it no more.
            Assert.Contains("var rvar =  new Array([]);", site.GetText("A_FormReport.aspx?code=SQUERY_INCOMES&link=1030"));
        }

        [Fact]
        public void IsEcpAnswersTheSignatureCheckIsOff()
        {
            // The user card's IsECP answers false, as FormLoginAdd's does.
            Assert.Equal("{\"value\":false}", site.Ajax("UserManagerViewForm", "IsECP", "{}"));
        }
    }
}
