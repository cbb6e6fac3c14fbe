/*
 * Drives FormAzAccState, FormCreateDocument and FormPrimaryEdit through the shared SiteFixture and
 * checks the HTML, redirect queries, Ajax answers and database log they produce. Each test signs
 * in first, then opens a page by GET, posts its form back or calls one of its Ajax methods, and
 * matches fixed fragments of the answer. No two tests in this class use the same rn, and the cache
 * test relies on no page having been opened with rn=49.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Pages of server controls built from their forms' field rows: FormAzAccState,
    /// FormCreateDocument, FormPrimaryEdit.
    /// </summary>
    [Collection("site")]
    public class ControlModelTests
    {
        /// <summary>
        /// Caret-separated values passed as dvl. The button test expects the same account values in
        /// its query, apart from the third field, X here, which it does not check.
        /// </summary>
        private const string AccountValues = "40204810000000000001^11^X^31^01.12.2026^0";
        /// <summary>
        /// Shared through the "site" collection, which xUnit does not run in parallel with itself,
        /// so the tests here run one at a time against the same fixture.
        /// </summary>
        private readonly SiteFixture site;

        public ControlModelTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void AccStateShowsTheRowsOfTheAccount()
        {
            site.SignIn();
            var html = site.GetText("FormAzAccState.aspx?rn=31&rd=1&dvl=" + AccountValues);
            Assert.Contains("<title>[Состояние лицевого счета исполнения БО]</title>", html);
            Assert.Contains("value=\"40204810000000000001\" name=\"c1_caccount\"", html);
            Assert.Contains(">поступило</th>", html);
            Assert.Contains("<td>Платёжное поручение 7</td>", html);
            Assert.Contains("250,25", html);
        }

        [Fact]
        public void AccStateButtonCalculatesTheFieldsPostedBack()
        {
            site.SignIn();
            var answer = site.PostBack("FormAzAccState.aspx?rn=32", new Dictionary<string, string>
            {
                { "c1_caccount", "40204810000000000001" }, { "c1_account", "11" },
                { "c1_corr_name", "Управление образования" }, { "c1_corr", "31" }, { "c1_date", "01.12.2026" },
                { "column_doc_acc_state_button", "Сформировать" },
            });
            // The request URI of the answer is read to see where the post finally landed.
            // Unescaping it lets the carets be compared as plain text.
            var query = System.Uri.UnescapeDataString(answer.RequestMessage.RequestUri.Query);
            // Traced: c1_caccount 40204810000000000001 and c1_account 11 become the first two
            // fields, c1_corr 31 and c1_date 01.12.2026 the fourth and fifth, then 0. The third
            // field lies between the two asserts and is not checked.
            Assert.StartsWith("?rd=1&dvl=40204810000000000001^11^", query);
            Assert.EndsWith("^31^01.12.2026^0&rn=32", query);
            Assert.Contains("<td>Платёжное поручение 7</td>", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AccStateButtonKeepsAnAmpersandInTheCorrespondentsName()
        {
            site.SignIn();
            var answer = site.PostBack("FormAzAccState.aspx?rn=35", new Dictionary<string, string>
            {
                { "c1_caccount", "40204810000000000001" }, { "c1_account", "11" },
                { "c1_corr_name", "Управление & образования" }, { "c1_corr", "31" }, { "c1_date", "01.12.2026" },
                { "column_doc_acc_state_button", "Сформировать" },
            });
            var html = answer.Content.ReadAsStringAsync().Result;
            // The ampersand must survive the round trip and come back HTML-encoded in the field's
            // value, while the account's rows still load.
            Assert.Contains("value=\"Управление &amp; образования\" name=\"c1_corr_name\"", html);
            Assert.Contains("<td>Платёжное поручение 7</td>", html);
        }

        [Fact]
        public void AccStateOfAccountWithoutRowsSaysNoData()
        {
            site.SignIn();
            var html = site.GetText("FormAzAccState.aspx?rn=33&rd=1&dvl=40204810000000000002^12^X^32^01.12.2026^0");
            // This account, with 12 and 32 in its second and fourth fields, has no rows, so the
            // grid shows the placeholder cell.
            Assert.Contains("<td>Нет данных</td>", html);
        }

        [Fact]
        public void AccStateSavesGridSettingsOfItsGrid()
        {
            site.SignIn();
            site.GetText("FormAzAccState.aspx?rn=34&rd=1&dvl=" + AccountValues);
            var answer = site.Ajax("WebBudget.FormAzAccState", "SaveGridSettings",
                "{\"columnNames\":[\"doc\",\"sum_in\"],\"columnWidths\":[\"150\",\"90\"],\"columnVisibles\":[\"1\",\"0\"]}");
            // Of the two columns sent, only doc, visible 1, is expected in the stored XML, with
            // o="1". sum_in, sent with visible 0, is absent because the expected string closes the
            // g element right after doc.
            Assert.Equal("{\"value\":null}", answer);
            Assert.Contains("exec set_val_grid_settings @ObjCode='ACC_STATE_BO_GRID', @PropCode='GRID_SETTINGS', @Value='<?xml version=\"1.0\" encoding=\"utf-16\"?><g ps=\"\"><c n=\"doc\" w=\"150\" v=\"1\" o=\"1\" /></g>'", site.Log("database.log"));
        }

        [Fact]
        public void CreateDocumentOpensAndCreatesTheDocument()
        {
            site.SignIn();
            var html = site.GetText("FormCreateDocument.aspx?objcode=DOCUMENT_SV_ROSPIS_CREATE&rn=41");
            Assert.Contains("<title>Создание сводной росписи</title>", html);
            var answer = site.Ajax("WebBudget.FormCreateDocument", "CreateDocument_SvRospis",
                "{\"controlsName\":[],\"texts\":[],\"values\":[],\"randomNumber\":\"41\"}");
            // randomNumber 41 matches the rn the page was opened with just before.
            Assert.Contains("\"name\":\"Сводная роспись на 2026 год\"", answer);
        }

        [Fact]
        public void CreateDocumentOfAWindowNotOpenedSaysItIsNotCached()
        {
            site.SignIn();
            var answer = site.Ajax("WebBudget.FormCreateDocument", "CreateDocument_SvRospis",
                "{\"controlsName\":[],\"texts\":[],\"values\":[],\"randomNumber\":\"49\"}");
            // rn 49 was never opened, so nothing is cached under document49 and the answer carries
            // that message instead of a document.
            Assert.Contains("Не извлечен из кеша document49", answer);
        }

        [Fact]
        public void PrimaryEditShowsTheDocumentInItsControls()
        {
            site.SignIn();
            var html = site.GetText("FormPrimaryEdit.aspx?dt=PRIMARY_DOC&dl=1&rn=51");
            Assert.Contains("<title>[Первичный документ] - Редактирование</title>", html);
            Assert.Contains("value=\"17\" name=\"c1_number\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"2\">Акт</option>", html);
            Assert.Contains("value=\"c1_number,c1_note,c1_kind,c1_file_name\"", html);
        }

        [Fact]
        public void PrimaryEditSavedWithoutLinkSaysNotSigned()
        {
            site.SignIn();
            // Posting an empty btSaveD field presses that button. For this document type the
            // expected answer says it was saved but not signed.
            var answer = site.PostBack("FormPrimaryEdit.aspx?dt=PRIMARY_DOC_DRAFT&dl=1&rn=53", new Dictionary<string, string>
            {
                { "c1_note", "Черновик" }, { "btSaveD", "" },
            });
            Assert.Contains("Первичный документ сохранен, но не подписан. Обратитесь к администратору сети.",
                answer.Content.ReadAsStringAsync().Result);
        }
    }
}
