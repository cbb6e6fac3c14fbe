/*
 * Checks the site's Form* pages through SiteFixture. Each test signs in, then either opens a page
 * by GetText, Get or PostBack and matches its HTML, or calls an AjaxPro method through Ajax and
 * compares the JSON answer, whose result sits under "value". Two tests also read database.log for
 * the SQL a page ran. One follows a page to the file it fetched from the upload service.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormPagesTests
    {
        private readonly SiteFixture site;

        public FormPagesTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void OperationTreeNestsTheSubOperationsUnderTheOperationFound()
        {
            site.SignIn();
            // All whitespace is removed, inside words as well, so the expected nesting is written
            // with the words run together; child operations sit in a ul inside their parent's li.
            var html = Regex.Replace(site.GetText("FormOperationTree.aspx?oper=OPER_PP&rn=1&sc=1&dl=1"), @"\s+", "");
            Assert.Contains("<li>Платёжныепоручения<ul><li>Созданиеплатёжногопоручения</li><li>Отправкаплатёжныхпоручений<ul><li>Подпись</li></ul></li></ul></li>", html);
            // An unknown code, NONE, gives one placeholder item rather than an empty tree.
            Assert.Contains("<li>Операцияненайдена</li>", Regex.Replace(site.GetText("FormOperationTree.aspx?oper=NONE&rn=1&sc=1&dl=1"), @"\s+", ""));
        }

        [Fact]
        public void UserInfoShowsEachAccountOnceAndTheDocumentCounts()
        {
            site.SignIn();
            var html = site.GetText("FormUserInfo.aspx");
            Assert.Contains("<span id=\"lbINN\" style=\"font-family:Verdana;font-size:8pt;\"> 7701000001 </span>", html);
            // Single shows that an account carried by several rows is listed once.
            Assert.Single(Regex.Matches(html, "<td>40204810000000000001</td>"));
            Assert.Contains("<td>Отправленные</td><td>12</td>", html);
            // DocsInfo with mode SENT answers the label of that count; param may be null.
            Assert.Equal("{\"value\":\"Отправленные\"}", site.Ajax("WebBudget.FormUserInfo", "DocsInfo", "{\"mode\":\"SENT\",\"param\":null}"));
            // A row without an account does not hide the accounts after it.
            site.SignIn("director", "director");
            html = site.GetText("FormUserInfo.aspx");
            // For director one row has no account; account ...005 still appears once and ...006 is
            // still listed.
            Assert.Single(Regex.Matches(html, "<td>40204810000000000005</td>"));
            Assert.Contains("<td>40204810000000000006</td>", html);
        }

        [Fact]
        public void InfoPortalDetailShowsTheNewsTextAndAsksForTheLink()
        {
            site.SignIn();
            // The link goes in the posted form, not the query; 1 picks the news item whose text
            // fills lbText.
            var html = site.PostBack("FormInfoPortalDetailNew.aspx", new Dictionary<string, string> { { "link", "1" } }).Content.ReadAsStringAsync().Result;
            Assert.Contains("<span id=\"lbText\">Сервер обновлён до версии 13.1.</span>", html);
            var error = site.PostBack("FormInfoPortalDetailNew.aspx", new Dictionary<string, string> { { "link", "" } }).Content.ReadAsStringAsync().Result;
            Assert.Contains("Пустой параметр link", error);
        }

        [Fact]
        public void UserChoiceShowsThePostedButtonsAndQuestion()
        {
            site.SignIn();
            var html = site.PostBack("FormUserChoiseButtonPress.aspx", new Dictionary<string, string>
            {
                { "button1", "Да" }, { "button2", "Нет" }, { "headerText", "Сохранить?" },
            }).Content.ReadAsStringAsync().Result;
            Assert.Contains("<span id=\"lbMess\">Сохранить?</span>", html);
            // Each button returns its position through window.returnValue: 1 for button1 and 2 for
            // button2.
            Assert.Contains("value=\"Да\" onclick=\"window.returnValue=1;", html);
            Assert.Contains("value=\"Нет\" onclick=\"window.returnValue=2;", html);
        }

        [Fact]
        public void StateHistoryListsTheChangesWithTheirSignatureButtonsAndTitlesOnlyAKnownDocument()
        {
            site.SignIn();
            // SiteFixture.Url encodes the name, which the title shows after a space; dl=70 picks
            // the document's history.
            var html = site.GetText("eod_fin_src_stateGrid.aspx?dl=70&name=" + SiteFixture.Url("Лот 1"));
            Assert.Contains("<span id=\"PageTitle\"> Лот 1</span>", html);
            Assert.Contains("<td>Утверждён</td><td>admin</td><td>Подписан</td>", html);
            // Link 702 is passed only as the argument of the signature button's GetEcpAnlitCode
            // call and is not shown as a cell.
            Assert.Contains("onclick=\"GetEcpAnlitCode(702); return false;", html);
            Assert.DoesNotContain("<td>702</td>", html);
            // dl=71 is not a known document, so the title stays empty even though a name was
            // given.
            Assert.Contains("<span id=\"PageTitle\"></span>", site.GetText("eod_fin_src_stateGrid.aspx?dl=71&name=x"));
        }

        [Fact]
        public void PrimaryDocumentsFetchesTheFileFromTheUploadServiceAndSendsIt()
        {
            site.SignIn();
            // paths: "budget/scan.txt" as the page's client script encodes it
            var answer = site.Get("FormPrimaryDocuments.aspx?paths=6275646765742f7363616e2e747874");
            // The final address lies under UPLOADS_GATE/FROM_SERVICE, so the page saved the
            // fetched file there and redirected to it, and the body is the file's text.
            Assert.Contains("/UPLOADS_GATE/FROM_SERVICE/", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Скан платёжного поручения № 17", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SelectOtraslListsTheBranchesToChooseWithoutTheirIds()
        {
            site.SignIn();
            var html = site.GetText("FormMapInpayments.2.aspx");
            Assert.Contains("<th>Выбрать</th><th>Наименование</th>", html);
            // The choice column shows 0 and is followed by the name; the ids are not printed.
            Assert.Contains("<td>0</td><td>Строительство</td>", html);
        }

        [Fact]
        public void ReportGroupSavesTheChosenFieldsInTheirNewOrder()
        {
            site.SignIn();
            // values is a list of name:flag pairs, each ended by "|"; a pair's position becomes
            // orders, its flag becomes checked, and link becomes link_up; the method answers null.
            Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.FormReportGroup", "SaveGroup", "{\"values\":\"Получатель:1|Счёт:0|\",\"link\":\"2001\"}"));
            var log = site.Log("database.log");
            // "Получатель:1" comes first, so checked=1 and orders=1; "Счёт:0" comes second, so
            // checked=0 and orders=2.
            Assert.Contains("update object_var_tree set checked=1,orders=1 where name='Получатель' and link_up=2001", log);
            Assert.Contains("update object_var_tree set checked=0,orders=2 where name='Счёт' and link_up=2001", log);
        }

        [Fact]
        public void KbkPageIsNeverCached()
        {
            site.SignIn();
            // The answer's Cache-Control header carries no-cache.
            Assert.True(site.Get("FormKBK.aspx").Headers.CacheControl.NoCache);
        }
    }
}
