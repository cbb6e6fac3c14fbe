/*
 * Tests OPER_EDIT, the editor of a document's operation automat, its AjaxPro methods on
 * WebBudget.UserSettingsOperEdit, and the FMT_PRIM toolbar page. Each Ajax test first loads
 * OPER_EDIT.aspx in the same session and only then calls a method. The methods get no document
 * code of their own; SaveAutomatValue still writes the page's dc and pc. The delete test works on
 * DOCUMENTS_0503151, so the operations of DOCUMENTS_0531775 stay as the other tests expect them.
 */
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class OperEditTests
    {
        private readonly SiteFixture site;
        private const string OperEdit = "OPER_EDIT.aspx?dc=DOCUMENTS_0531775&pc=OPERATION_AUTOMAT";

        public OperEditTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void FmtPrimBuildsItsToolbarAndHidesTheOtherPanels()
        {
            site.SignIn();
            var html = site.GetText("FMT_PRIM.aspx");
            Assert.Contains("id=\"uwt_BUTTON_DELETE\" title=\"Удалить поле\"", html);
            // The other panels are rendered with display:none; Panel2 stands for them.
            Assert.Contains("<div id=\"Panel2\" style=\"display:none;\">", html);
            Assert.Contains("onclick=\"InvertFlag(128);\"", html);
        }

        [Fact]
        public void OperEditShowsTheOperationsInOrderWithTheirNamesAndTheDocumentsVariables()
        {
            site.SignIn();
            var html = site.GetText(OperEdit);
            // Operations are listed in their order as "order - code name", each after an
            // Operation.ico image.
            Assert.Contains("</IMG>1 - 7 Зачисление доходов</li><li><IMG src='images/skin/Operation.ico'></IMG>2 - 8 Кассовый расход</li>", html);
            // The document's variables fill the options, each option's value being the variable's
            // link.
            Assert.Contains("<option value=\"9112\">Дата</option>", html);
            Assert.Contains("id=\"hiddenFormat\" type=\"hidden\" value=\"MSG(name)@link\"", html);
            // The budget user is not a system administrator, so hiddenAdmin is False.
            Assert.Contains("id=\"hiddenAdmin\" type=\"hidden\" value=\"False\"", html);
        }

        [Fact]
        public void OperEditOffersTheSqlGenerationToTheSystemAdministratorOnly()
        {
            site.SignIn("admin", "admin");
            var html = site.GetText(OperEdit);
            Assert.Contains("id=\"hiddenAdmin\" type=\"hidden\" value=\"True\"", html);
            // Only when hiddenAdmin is True does the page render the SQL generation button.
            Assert.Contains("id=\"sqlGenButton\"", html);
        }

        [Fact]
        public void OperEditWithoutAKnownAutomatShowsTheBuildError()
        {
            site.SignIn();
            var html = site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0531775&pc=OTHER");
            // An unknown pc fails to build the automat; the error travels in a hidden value that
            // starts with the $_ERROR_$ marker and "@".
            Assert.Contains("value=\"$_ERROR_$@Ошибка построения автомата\"", html);
        }

        [Fact]
        public void GetConditionTypeAnswersTheSourceTypeThenTheSourceOrTheError()
        {
            site.SignIn();
            site.GetText(OperEdit);
            // The answer is the source type, then "@", then the source; element 999 answers the
            // $GET_CONDTYPE_ERROR$ marker.
            Assert.Equal("{\"value\":\"FIELD@SUMMA\"}", site.Ajax("WebBudget.UserSettingsOperEdit", "GetConditionType", "{\"elemLink\":\"9121\"}"));
            Assert.Equal("{\"value\":\"$GET_CONDTYPE_ERROR$\"}", site.Ajax("WebBudget.UserSettingsOperEdit", "GetConditionType", "{\"elemLink\":\"999\"}"));
        }

        [Fact]
        public void GetConditionValueAnswersTheOperationsCodeAndName()
        {
            site.SignIn();
            site.GetText(OperEdit);
            // closeData holds an operation code, and the answer is an array of that code and its
            // name.
            Assert.Equal("{\"value\":[\"8\",\"Кассовый расход\"]}", site.Ajax("WebBudget.UserSettingsOperEdit", "GetConditionValue", "{\"closeData\":\"8\"}"));
        }

        [Fact]
        public void SaveAutomatValueStoresTheDocumentsSettingWithTheValuesAsParameters()
        {
            site.SignIn();
            site.GetText(OperEdit);
            Assert.Equal("{\"value\":true}", site.Ajax("WebBudget.UserSettingsOperEdit", "SaveAutomatValue", "{\"automatValue\":\"1@7;2@'8'\"}"));
            // The values are passed as @p2, not pasted into the SQL; the log shows the quotes
            // doubled, so '8' appears as ''8''.
            Assert.Contains("g_adm_change_property @p0,@p1,@p2, NULL | @p0='DOCUMENTS_0531775', @p1='OPERATION_AUTOMAT', @p2='1@7;2@''8'''", site.Log("database.log"));
        }

        [Fact]
        public void OperationDeleteRemovesTheOperationAndMovesTheLaterOnesUpAndItsLinkIsNotHandedOutAgain()
        {
            site.SignIn();
            site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0503151&pc=OPERATION_AUTOMAT");
            // Deleting order 1 makes operation 8 the first, as the next assertion shows.
            Assert.Equal("{\"value\":true}", site.Ajax("WebBudget.UserSettingsOperEdit", "OperationDelete", "{\"opLink\":\"9123\",\"opOrder\":\"1\"}"));
            var html = site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0503151&pc=OPERATION_AUTOMAT");
            Assert.Contains("<li><IMG src='images/skin/Operation.ico'></IMG>1 - 8 Кассовый расход</li>\n", html);
            Assert.DoesNotContain("Зачисление доходов</li>", html);
            const string oper = "WebBudget.UserSettingsOperEdit";
            // OperationInsert's JSON answer contains the new link, and the regex takes its first
            // run of digits.
            var added = System.Text.RegularExpressions.Regex.Match(site.Ajax(oper, "OperationInsert", "{\"opOrder\":\"2\",\"opCode\":\"7\"}"), "\\d+").Value;
            Assert.Equal("{\"value\":true}", site.Ajax(oper, "OperationDelete", "{\"opLink\":\"" + added + "\",\"opOrder\":\"2\"}"));
            // After that link is deleted, a new insert answers a different link, so a freed link
            // is not handed out again.
            Assert.NotEqual(added, System.Text.RegularExpressions.Regex.Match(site.Ajax(oper, "OperationInsert", "{\"opOrder\":\"2\",\"opCode\":\"7\"}"), "\\d+").Value);
            // Only the last insert remains, so exactly one such operation is listed.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0503151&pc=OPERATION_AUTOMAT"), "Зачисление доходов</li>"));
        }

        [Fact]
        public void GetOperCheckedCodesAnswersTheRecordsChosenUnderAnElement()
        {
            site.SignIn();
            site.GetText(OperEdit);
            // Under element 9121 only code 8 is chosen.
            Assert.Equal("{\"value\":[\"8\"]}", site.Ajax("WebBudget.UserSettingsOperEdit", "GetOperCheckedCodes", "{\"link\":\"9121\"}"));
        }
    }
}
