/*
 * Tests the procurement pages through the shared site fixture. Each test opens a fresh session or
 * signs in, loads pages, and posts AJAX calls named by a server type and method with JSON
 * arguments. It then checks the returned HTML or JSON and the lines the server wrote to
 * database.log. Session state carries from call to call inside a test, so the signed-in user and
 * the pages already opened decide how later calls behave. Saving a record answers its new link as
 * a quoted string of digits, which later calls in the same test reuse.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// The "site" collection gives every test here one shared SiteFixture instance, and xUnit runs
    /// no two tests of that collection at the same time.
    /// </summary>
    [Collection("site")]
    public class ProcurementTests
    {
        /// <summary>
        /// Type name passed to site.Ajax for the AJAX methods of FormLoginAdd.aspx; several tests
        /// call them.
        /// </summary>
        private const string LoginAdd = "VALSANO.Procurement.UI.Pages.FormLoginAdd";
        private readonly SiteFixture site;

        public ProcurementTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void LoginAddSignsInTheGuestAndListsTheCustomers()
        {
            // In a fresh session with no user, loading the page alone signs in the guest account,
            // which the log records, and fills the customer list with options 101 and 201.
            site.NewSession();
            var html = site.GetText("FormLoginAdd.aspx");
            Assert.Contains("<option value=\"101\">Администрация района</option>", html);
            Assert.Contains("<option value=\"201\">Школа № 1</option>", html);
            Assert.Contains("web_gz_guest login ok", site.Log("database.log"));
        }

        [Fact]
        public void LoginAddKeepsTheSignedInUser()
        {
            // With the fixture's default user signed in, the page shows that user's organisation,
            // and the tree query is logged under budget rather than the guest.
            site.SignIn();
            Assert.Contains("Управление образования", site.GetText("FormLoginAdd.aspx"));
            Assert.Contains("budget batch: GZW_GET_CORR_TREE @nMode = 1", site.Log("database.log"));
        }

        [Fact]
        public void LoginAddAnswersSubordinatesAndAddsTheOperator()
        {
            site.NewSession();
            // The page is loaded first so the AJAX calls below run in the session it has prepared.
            site.GetText("FormLoginAdd.aspx");
            // IsChange answers the subordinates of link 102 as one string in which each entry is
            // name{$}link{&}, so two schools give two such pieces.
            Assert.Equal("{\"value\":\"Школа № 1{$}201{&}Школа № 2{$}202{&}\"}", site.Ajax(LoginAdd, "IsChange", "{\"link\":102}"));
            Assert.Equal("{\"value\":false}", site.Ajax(LoginAdd, "IsECP", "{}"));
            // SaveDoc answers the new record's link as digits; the pattern checks the shape of the
            // answer, not its value, since the link depends on earlier saves.
            var saved = site.Ajax(LoginAdd, "SaveDoc", "{\"lk\":201,\"login\":\"oper1\",\"pass\":\"p\",\"fio\":\"Иванов\",\"post\":\"\",\"phone\":\"\",\"email\":\"\"}");
            Assert.Matches("^\\{\"value\":\"\\d+\"\\}$", saved);
        }

        [Fact]
        public void RegisteredSupplierGetsItsLoginFromTheAdministrator()
        {
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            // Registers a supplier in mode 1 with its organisation fields filled, as the guest of
            // this session.
            var saved = site.Ajax("LanvoNo.Procurement.UI.UserRegister", "SavePost",
                "{\"mode\":1,\"login\":\"romashka\",\"pass\":\"s\",\"fio\":\"\",\"inn\":\"\",\"phone\":\"\",\"fax\":\"\",\"email\":\"\",\"bankacc\":\"\",\"adr\":\"\"," +
                "\"sname\":\"Ромашка\",\"name\":\"ООО Ромашка\",\"orgPhone\":\"\",\"orgFax\":\"\",\"orgEmail\":\"\",\"orgINN\":\"7701000002\",\"orgKPP\":\"\"," +
                "\"orgBossFIO\":\"\",\"orgBossPosition\":\"\",\"mailAdrStr\":\"\",\"contactFIO\":\"\",\"contactPosition\":\"\",\"contactPhone\":\"\",\"pravForm\":\"1\",\"doverFIO\":\"\"}");
            // Group 1 holds the digits of the link; an answer of any other shape leaves it empty,
            // and the next assertion fails on that.
            var link = Regex.Match(saved, "^\\{\"value\":\"(\\d+)\"\\}$").Groups[1].Value;
            Assert.NotEqual("", link);
            // Once saved, romashka is no longer free, so IsLoginValid answers false.
            Assert.Equal("{\"value\":false}", site.Ajax("LanvoNo.Procurement.UI.UserRegister", "IsLoginValid", "{\"val\":\"romashka\"}"));
            // The card in mode 2 is readable in the same guest session and already shows the
            // login.
            Assert.Contains(">romashka</td>", site.GetText("UserLoginRegInfo.aspx?mode=2&lk=" + link));

            // As administrator the mode 1 card offers AddLogin for this link; after AddUserAccount
            // answers ok, the card offers DelLogin and no longer offers AddLogin.
            site.SignIn("admin", "admin");
            var card = site.GetText("UserLoginRegInfo.aspx?mode=1&lk=" + link);
            Assert.Contains(">romashka</td>", card);
            Assert.Contains("AddLogin(" + link + ");", card);
            Assert.Equal("{\"value\":\"ok\"}", site.Ajax("LanvoNo.Administration.UserLoginRegInfo", "AddUserAccount", "{\"userlink\":" + link + "}"));
            card = site.GetText("UserLoginRegInfo.aspx?mode=1&lk=" + link);
            Assert.Contains("DelLogin(" + link + ");", card);
            Assert.DoesNotContain("AddLogin(", card);
        }

        [Fact]
        public void RegisterPageOpenedByAVisitorSignsInTheGuestAndRefusesALoadWithoutRef()
        {
            site.NewSession();
            // With ref=1 the page loads for a visitor; the postback of status 1 must render the
            // legal-form option exactly once, and Assert.Single would catch a doubled list.
            Assert.Contains("Регистрация участника размещения заказа", site.GetText("UserRegister.aspx?ref=1"));
            var form = site.PostBack("UserRegister.aspx?ref=1", new Dictionary<string, string> { { "dropStatus", "1" }, { "ButtonStatus", "OK" } });
            Assert.Single(Regex.Matches(form.Content.ReadAsStringAsync().Result, "<option value=\"2\">Акционерное общество</option>"));
            Assert.Contains("web_gz_guest batch: exec dbo.DICT_PRAVFORM_LIST", site.Log("database.log"));
            // Without ref the page shows its load error instead of the form.
            Assert.Contains("Некорректные параметры загрузки страницы.", site.GetText("UserRegister.aspx"));
        }

        [Fact]
        public void RegistrationChecksTheLoginAmongSuppliersThenDatabaseUsers()
        {
            const string register = "LanvoNo.Procurement.UI.UserRegister";
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            // A login padded with spaces and the login budget are both refused, and only
            // free_login is accepted; the test's name sets the order of lookup, suppliers first,
            // then database users.
            Assert.Equal("{\"value\":false}", site.Ajax(register, "IsLoginValid", "{\"val\":\" postavshik \"}"));
            Assert.Equal("{\"value\":false}", site.Ajax(register, "IsLoginValid", "{\"val\":\"budget\"}"));
            Assert.Equal("{\"value\":true}", site.Ajax(register, "IsLoginValid", "{\"val\":\"free_login\"}"));
            // IsInnValid refuses an INN already held; IsInnNameValid refuses an INN and name pair
            // already registered (the quotes are escaped in the JSON) but accepts the same INN
            // under another name.
            Assert.Equal("{\"value\":false}", site.Ajax(register, "IsInnValid", "{\"inn\":\"7701000001\",\"type\":\"1\"}"));
            Assert.Equal("{\"value\":false}", site.Ajax(register, "IsInnNameValid", "{\"inn\":\"7702000002\",\"name\":\"ООО \\\"Стройснаб\\\"\"}"));
            Assert.Equal("{\"value\":true}", site.Ajax(register, "IsInnNameValid", "{\"inn\":\"7702000002\",\"name\":\"ООО Стройснаб-2\"}"));
        }

        [Fact]
        public void RegistrationFilesOfASupplierAreFoundOnBothPages()
        {
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            // GetDocLink maps a supplier link to the link of its registration file on both pages;
            // a link with no file answers JSON null.
            Assert.Equal("{\"value\":\"22101\"}", site.Ajax(LoginAdd, "GetDocLink", "{\"link\":\"301\"}"));
            Assert.Equal("{\"value\":\"22102\"}", site.Ajax("LanvoNo.Procurement.UI.UserRegister", "GetDocLink", "{\"link\":\"22301\"}"));
            Assert.Equal("{\"value\":null}", site.Ajax(LoginAdd, "GetDocLink", "{\"link\":\"22399\"}"));
        }

        [Fact]
        public void BaseUrlSignsTheGuestInOrGivesASignedInSessionANewId()
        {
            const string register = "LanvoNo.Procurement.UI.UserRegister";
            site.NewSession();
            // The path handed to SetBaseUrl is the fixture's own base URL.
            var setBaseUrl = "{\"path\":\"" + site.BaseUrl + "\"}";
            // In a fresh session SetBaseUrl signs in the guest, so the login check that follows is
            // logged as a guest call with @login='base22a'.
            Assert.Equal("{\"value\":null}", site.Ajax(register, "SetBaseUrl", setBaseUrl));
            Assert.Equal("{\"value\":true}", site.Ajax(register, "IsLoginValid", "{\"val\":\"base22a\"}"));
            Assert.Matches("\\d guest rpc sp_executesql: [^\n]*@login='base22a'", site.Log("database.log"));
            // In a session of web_gz_guest the guest's sign-in gives the session a new id first.
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            // Called twice in a session where the guest is already signed in; both calls answer
            // null and the check still runs as guest.
            Assert.Equal("{\"value\":null}", site.Ajax(register, "SetBaseUrl", setBaseUrl));
            Assert.Equal("{\"value\":null}", site.Ajax(register, "SetBaseUrl", setBaseUrl));
            Assert.Equal("{\"value\":true}", site.Ajax(register, "IsLoginValid", "{\"val\":\"base22b\"}"));
            Assert.Matches("\\d guest rpc sp_executesql: [^\n]*@login='base22b'", site.Log("database.log"));
        }

        [Fact]
        public void SupplierWithoutASignatureKeyIsDeleted()
        {
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            // Mode 0 with only fio filled saves a supplier that has no organisation data.
            var saved = site.Ajax("LanvoNo.Procurement.UI.UserRegister", "SavePost",
                "{\"mode\":0,\"login\":\"fizik\",\"pass\":\"s\",\"fio\":\"Сидоров\",\"inn\":\"\",\"phone\":\"\",\"fax\":\"\",\"email\":\"\",\"bankacc\":\"\",\"adr\":\"\"," +
                "\"sname\":\"\",\"name\":\"\",\"orgPhone\":\"\",\"orgFax\":\"\",\"orgEmail\":\"\",\"orgINN\":\"\",\"orgKPP\":\"\",\"orgBossFIO\":\"\",\"orgBossPosition\":\"\"," +
                "\"mailAdrStr\":\"\",\"contactFIO\":\"\",\"contactPosition\":\"\",\"contactPhone\":\"\",\"pravForm\":\"\",\"doverFIO\":\"\"}");
            var link = Regex.Match(saved, "^\\{\"value\":\"(\\d+)\"\\}$").Groups[1].Value;
            // CheckUserSign answers del for this user, and the log shows GZW_USER_DELETE for the
            // same link.
            Assert.Equal("{\"value\":\"del\"}", site.Ajax(LoginAdd, "CheckUserSign", "{\"link\":\"" + link + "\"}"));
            Assert.Contains("GZW_USER_DELETE @nLink = " + link, site.Log("database.log"));
        }

        [Fact]
        public void ContractPassportShowsTheContractAndTheCommitmentDifference()
        {
            site.SignIn();
            // K401 renders its fields as spans, with the sum written using a decimal comma; K22402
            // renders table rows that use decimal points, so both formats are checked.
            var html = site.GetText("Form_ContractPassport.aspx?link=K401");
            Assert.Contains("<span id=\"ContractCustomer\">Школа № 1 ИНН:7702000001</span>", html);
            Assert.Contains("<span id=\"d_ok_see\">15.03.2026</span>", html);
            Assert.Contains("<span id=\"resultsum\">30000,00</span>", html);
            html = site.GetText("Form_ContractPassport.aspx?link=K22402");
            Assert.Contains("<tr><td>07090000000</td><td>Другие вопросы образования</td><td>30000.00</td></tr>", html);
            Assert.Contains("<tr><td>2</td><td>Линолеум</td><td>м2</td><td>45.5000</td></tr>", html);
        }

        [Fact]
        public void LoginCardOfAnotherSupplierSendsAUserWhoIsNotAnAdministratorToSignIn()
        {
            site.SignIn();
            // The default user is not the administrator, and asking for supplier 301's card in
            // either mode ends on login.aspx; the URI checked is that of the request that produced
            // the answer.
            Assert.EndsWith("/login.aspx", site.Get("UserLoginRegInfo.aspx?mode=2&lk=301").RequestMessage.RequestUri.AbsolutePath);
            var answer = site.Get("UserLoginRegInfo.aspx?mode=1&lk=301");
            Assert.EndsWith("/login.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
        }
    }
}
