/*
 * Checks pages outside the Form* set: redirect pages, the Go sign-in entry, ChoiceComplexes and
 * the complex mask it saves, control and error pages, the ECP grid and a list page. Landing and Go
 * read RequestMessage.RequestUri, the last request sent, so they see where a chain of redirects
 * ends. Most tests sign in first; the Go mask test starts a new session and lets Go sign in with
 * the posted credentials.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace WebBudget.Tests
{
    // Pages of 004_WebBudget/src/WebBudget that are not Form* pages.
    [Collection("site")]
    public class OtherPagesATests
    {
        private readonly SiteFixture site;

        public OtherPagesATests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Landing("DocWait.aspx?rn=5") gives "/DocSave.aspx?rn=5".
        /// </summary>
        private string Landing(string path) => site.Get(path).RequestMessage.RequestUri.PathAndQuery;

        /// <summary>
        /// Posts the budget user's name and password as u and p; the redirect goes into r as given,
        /// so a target with its own query must be escaped, as "pda.ControlPanel.aspx%3Fx%3D1".
        /// </summary>
        private HttpResponseMessage Go(string redirect) =>
            site.Post("Go.aspx?r=" + redirect, new Dictionary<string, string> { { "u", "budget" }, { "p", "budget" } });

        [Fact]
        public void BudgetClassificationFormRegistersItsMethodsAndTheEditForms()
        {
            site.SignIn();
            var html = site.GetText("A_FormBK.aspx");
            // The page links three AjaxPro handler scripts: its own and those of A_FormEdit and
            // A_FormAjaxes.
            Assert.Contains("ajaxpro/WebBudget.A_FormBK,WebBudget.ashx", html);
            Assert.Contains("ajaxpro/WebBudget.A_FormEdit,WebBudget.ashx", html);
            Assert.Contains("ajaxpro/WebBudget.A_FormAjaxes,WebBudget.ashx", html);
        }

        [Fact]
        public void GoSignsInAndPassesTheComplexMaskThatChoiceComplexesSaves()
        {
            site.NewSession();
            // Before any mask is saved, Go appends cc=4 to the target.
            Assert.Equal("/pda.ControlPanel.aspx?cc=4", Go("pda.ControlPanel.aspx").RequestMessage.RequestUri.PathAndQuery);
            Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.ChoiceComplexes", "SaveElecteeMask", "{\"maska\":16}"));
            // After mask 16 is saved, cc=16 is appended with "&" after the target's own x=1.
            Assert.Equal("/pda.ControlPanel.aspx?x=1&cc=16", Go("pda.ControlPanel.aspx%3Fx%3D1").RequestMessage.RequestUri.PathAndQuery);
            Assert.Contains("set_val 'NASTR_SHOW_COMPLEX_CHOICE', 'CASE_VALUE', 0, '2#Да#Нет'", site.Log("database.log"));
        }

        [Fact]
        public void GoRefusesARedirectToAnotherSite()
        {
            site.SignIn();
            // An absolute URL and a protocol-relative "//" one are both refused with the page's
            // message.
            Assert.Contains("Недопустимый адрес перенаправления.", Go("http://example.com/x").Content.ReadAsStringAsync().Result);
            Assert.Contains("Недопустимый адрес перенаправления.", Go("//example.com/x").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ChoiceComplexesListsTheComplexesOnlyThroughTheLicenceModule()
        {
            site.SignIn();
            // The page's text names xp_logincomplex, the call that lists the complexes.
            Assert.Contains("xp_logincomplex", site.GetText("ChoiceComplexes.aspx"));
        }

        [Fact]
        public void ControlSvlboShowsTheControlOfItsTempTableLinksEachTime()
        {
            site.SignIn();
            // The page is loaded twice, and the second load still shows the control result, so it
            // is built again on each request.
            site.GetText("ControlSVLBO.aspx");
            var html = site.GetText("ControlSVLBO.aspx");
            Assert.Contains("<td>Лимиты не превышены</td>", html);
            Assert.Contains("<th>Документ</th><th>Результат контроля</th>", html);
            Assert.DoesNotContain("03100643000", html);
        }

        [Fact]
        public void RedirectPagesPassTheirParametersOn()
        {
            site.SignIn();
            Assert.Equal("/A_Navigator.aspx?cc=3", Landing("ChoiceComplex.aspx?cc=3"));
            Assert.Equal("/DocSave.aspx?rn=5", Landing("DocWait.aspx?rn=5"));
            // ChoicePrintVariant sends to redirect.html with addr and its three parameters, the
            // other parameters empty, and message1=1.
            Assert.Equal("/redirect.html?addr=reportCreate.aspx&corrMap=1&repGen=2&repNum=3&mode=&nMode=&cShablon=&print=&message1=1",
                Landing("ChoicePrintVariant.aspx?corrMap=1&repGen=2&repNum=3"));
        }

        [Fact]
        public void CallExclNamesTheControlWithoutAVersionFile()
        {
            site.SignIn();
            // The codeBase names the cab file alone, with no version part added.
            Assert.Contains("codeBase='OCX/XCrypt10.cab' height='32'", site.GetText("CallExcl.aspx"));
        }

        [Fact]
        public void ErrorPageWithoutAnExceptionHidesTheMessage()
        {
            site.SignIn();
            // Without an exception the error label is not rendered at all, and only the close
            // button remains.
            var html = site.GetText("Error.aspx?number=1");
            Assert.Contains("onclick=\"window.close();return false;\"", html);
            Assert.DoesNotContain("id=\"lbError\"", html);
        }

        [Fact]
        public void EcpInfoKeepsTheSignaturesOfTheNumericLinksForGetGrid()
        {
            site.SignIn();
            // In links, "x" is skipped and only 2 is kept; rn=71 keys the grid that GetGrid reads
            // back.
            site.GetText("A_FormECPinfo.aspx?stCode=DOC_ECP&links=2,x&rn=71");
            var grid = site.Ajax("WebBudget.FormECPinfo", "GetGrid", "{\"rn\":\"71\"}");
            // One row, the signer and the date.
            Assert.Contains("\"ArrData\":[[\"Петров П.П.\",\"13.01.2026\"]]", grid);
            Assert.Contains("\"header\":\"Подписал\"", grid);
            // Nothing was stored for rn 99, so GetGrid answers an error naming the cache key
            // GRID99, "GRID" followed by rn.
            Assert.Contains("Ошибка получения объекта класса ExtGridModel из кеша GRID99", site.Ajax("WebBudget.FormECPinfo", "GetGrid", "{\"rn\":\"99\"}"));
        }

        [Fact]
        public void GetListPagesListsTheMovementOnTheAccount()
        {
            site.SignIn();
            // dt picks the list, vl the account link and rn the grid.
            var html = site.GetText("GetListPages.aspx?dt=ACC_STATE_MOVE&vl=7&rn=51");
            // The title is compared after removing CR, LF and tab characters from the page.
            Assert.Contains("<title>Движение по счету</title>", html.Replace("\r", "").Replace("\n", "").Replace("\t", ""));
            Assert.Contains("\"StatusBarText\":\"Количество записей: 2\"", html);
            Assert.Contains("Обновить", html);
            // vl reaches the client script as the only item of _varLink.
            Assert.Contains("_varLink =  new Array(\"7\")", html);
            // Adding cf=SUMMA turns the title into the movement for the current indicator.
            Assert.Contains("Движение по счету по текущему показателю", site.GetText("GetListPages.aspx?dt=ACC_STATE_MOVE&vl=7&cf=SUMMA&rn=52"));
        }
    }
}
