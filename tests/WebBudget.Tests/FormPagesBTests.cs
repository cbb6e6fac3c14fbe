/*
 * Covers several signed-in form pages: the primary-documents tree, the save protocol, the
 * execution-of-obligations report with its movable columns, packet counting, dictionary tabs and
 * the KBK selection. Pages are driven by GET with a query, by the fixture's PostBack with form
 * fields, or by a raw Post that fires a grid event. A raw Post has to carry the __VIEWSTATE read
 * from an earlier answer. Several checks read database.log to confirm the procedure and arguments
 * used.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormPagesBTests
    {
        private readonly SiteFixture site;

        public FormPagesBTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Returns only the body text of a PostBack answer.
        /// </summary>
        private string PostBack(string path, Dictionary<string, string> values) =>
            site.PostBack(path, values).Content.ReadAsStringAsync().Result;

        [Fact]
        public void PrimaryListShowsItsTitleAndTheFilesUnderTheirDocument()
        {
            site.SignIn();
            var html = site.GetText("A_FormPrimaryList.aspx?rn=21&documentCode=PP&link=31_szp_18001&mode=primlist");
            // Only the text before </title> is searched, so the caption must be in the title
            // itself.
            Assert.Contains("Первичные документы", html.Substring(0, html.IndexOf("</title>")));
            // The tree is built as script data. Each document is a node with id ot plus its link
            // and leaf 0, and its files are leaf children carrying the file name and path. The
            // link 31_szp_18001 names two documents, 31 and 18001, each of which becomes a top
            // node.
            Assert.Contains("_dlData =  new Array([{'id':'ot31','text':'Платёжное поручение № 17','leaf':0,", html);
            Assert.Contains("'children':[{'id':'ot32','text':'Скан','leaf':1,'iconCls':'nav_ic_jpg','expanded':true,'checked':false,'x_filename':'scan.jpg','x_path':'budget/scan.jpg'", html);
            Assert.Contains("{'id':'ot18001','text':'Платёжное поручение № 18','leaf':0,", html);
            Assert.Contains("@ModeCode='getListDocTree', @RID=", site.Log("database.log"));
            // documents with no primary documents get none; the related documents' mode reads those of
            // the documents made from the one chosen
            Assert.DoesNotContain("'id':'ot", site.GetText("A_FormPrimaryList.aspx?rn=22&documentCode=PP&link=5_szp_6&mode=primlist"));
            html = site.GetText("FormPrimaryList.aspx?rn=23&documentCode=DOC_CASH_ORDER&link=18003&mode=primrellist");
            Assert.Contains("{'id':'ot18001','text':'Платёжное поручение № 18','leaf':0,", html);
            Assert.DoesNotContain("'id':'ot31'", html);
        }

        [Fact]
        public void SaveProtocolSaysTheDocumentIsNotInTheCache()
        {
            site.SignIn();
            var html = site.GetText("FormSave.aspx?rn=5&new=1");
            // rn 5 with new=1 looks up document5 in the cache. When it is missing, the protocol
            // label shows the error and the save button is left out.
            Assert.Contains("<span id=\"lbProtocol\">Ошибка!!! Не извлечен из кеша document5</span>", html);
            Assert.DoesNotContain("id=\"btSave\"", html);
        }

        [Fact]
        public void ExecutionOfObligationsListsTheContractsOfTheAccountAndOffersTheWorkbook()
        {
            site.SignIn();
            // Posting btCount presses the count button, and c1_account gives the account that
            // bo_exec_state is run with.
            var html = PostBack("FormAzExecBO.aspx", new Dictionary<string, string> { { "c1_account", "7" }, { "btCount", "" } });
            Assert.Contains("<th>Договор</th><th>Сумма договора</th><th>Исполнено</th>", html);
            // Amounts are right-aligned and padded with leading spaces, with a space between
            // thousands and a comma before the decimals.
            Assert.Contains("<td>12/26</td><td align=\"right\">    10 000,00</td><td align=\"right\">    2 500,50</td>", html);
            Assert.Contains("value=\"Скачать отчет в *.XLS формате (Excel)\"", html);
            Assert.Contains("exec bo_exec_state 7", site.Log("database.log"));
        }

        [Fact]
        public void ExecutionOfObligationsSavesTheUsersColumnsWhenOneIsMoved()
        {
            site.SignIn();
            var html = PostBack("FormAzExecBO.aspx", new Dictionary<string, string> { { "c1_account", "7" }, { "btCount", "" } });
            // The move is sent as a grid event. __EVENTTARGET names the grid uwg1, and
            // ColumnMove:paid:0 moves column paid to position 0. The view state of the previous
            // answer is sent back HTML-decoded, since it was escaped inside the attribute.
            html = site.Post("FormAzExecBO.aspx", new Dictionary<string, string>
            {
                { "__VIEWSTATE", WebUtility.HtmlDecode(Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) },
                { "__EVENTTARGET", "uwg1" }, { "__EVENTARGUMENT", "ColumnMove:paid:0" }, { "c1_account", "7" },
            }).Content.ReadAsStringAsync().Result;
            Assert.Contains("<th>Исполнено</th><th>Договор</th><th>Сумма договора</th>", html);
            Assert.Contains("<td>    2 500,50</td><td>12/26</td><td>    10 000,00</td>", html);
            // The user's layout is saved through set_val as XML, with paid listed first.
            Assert.Contains("exec set_val 'BO_EXEC', 'GRID_SETTINGS_EDIT', 0, '<?xml version=\"1.0\" encoding=\"utf-16\"?><g ps=\"\"><c n=\"paid\" w=\"0\" v=\"1\" o=\"1\" /><c n=\"dog_num\"", site.Log("database.log"));
            // the next count keeps the user's order with the captions and no widths of its own
            html = PostBack("FormAzExecBO.aspx", new Dictionary<string, string> { { "c1_account", "8" }, { "btCount", "" } });
            Assert.Contains("<th>Исполнено</th><th>Договор</th><th>Сумма договора</th>", html);
            // moved back, as the page's other tests expect
            site.Post("FormAzExecBO.aspx", new Dictionary<string, string>
            {
                { "__VIEWSTATE", WebUtility.HtmlDecode(Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) },
                { "__EVENTTARGET", "uwg1" }, { "__EVENTARGUMENT", "ColumnMove:paid:2" }, { "c1_account", "8" },
            });
        }

        [Fact]
        public void ExecutionOfObligationsAsksForTheAccountFirst()
        {
            site.SignIn();
            var html = PostBack("FormAzExecBO.aspx", new Dictionary<string, string> { { "c1_account", "" }, { "btCount", "" } });
            // With no account given, the page puts the request error into a field value instead of
            // drawing a table.
            Assert.Contains("value=\"Ошибка составления запроса для получения информации. Пожалуйста, проверьте корректность введенных параметров.\"", html);
        }

        [Fact]
        public void PacketCountsTheDocumentsOfTheKindsTakenWhereTheUserHasTheRight()
        {
            site.SignIn();
            // The r and d query values pick the form and the preselected option. d=1 counts the
            // documents, while d=2 answers the no-access text.
            var html = PostBack("FormPacketSVDOC.aspx?r=form_packet_svdoc&d=1", new Dictionary<string, string>
            {
                { "c1_account", "7" }, { "c1_from_docs", "on" }, { "c1_from_tdocs", "on" }, { "btPacket", "" },
            });
            Assert.Contains("<option selected=\"selected\" value=\"1\">Документы</option>", html);
            Assert.Contains("<th>Счёт</th><th>Документов в пакете</th>", html);
            // With both document sources checked, the account's packet holds three documents.
            Assert.Contains("<td>03000000001</td><td>3</td>", html);
            Assert.Contains("<span id=\"lbText\">Нет доступа на формирование</span>", site.GetText("FormPacketSVDOC.aspx?r=form_packet_svdoc&d=2"));
        }

        [Fact]
        public void DictionaryTabsShowTheRecordsTheirCountAndTheExtraFields()
        {
            site.SignIn();
            var html = site.GetText("FormDictionaryTabs.aspx?dictionaryCode=DICTIONARY_BK&valuesDFL=&value=null");
            Assert.Contains("Справочник [Бюджетная классификация]", html);
            Assert.Contains("<span id=\"lbTotalCountRecords\">].  Всего записей: 3</span>", html);
            Assert.Contains("<th>Код</th><th>Наименование</th>", html);
            Assert.Contains("<td>212</td><td>0412 Другие вопросы экономики</td>", html);
            // ObjFieldDatas lists the dictionary's extra fields, here only c1_summa.
            Assert.Contains("name=\"ObjFieldDatas\" id=\"ObjFieldDatas\" value=\"c1_summa\"", html);
            // Without dictionaryCode, the page answers an error instead of the records.
            Assert.Contains("Не задан код справочника", site.GetText("FormDictionaryTabs.aspx?valuesDFL="));
        }

        [Fact]
        public void KbkSelectPutsTheCurrentCodeFirstAndCountsIt()
        {
            site.SignIn();
            var html = site.Post("FormDictKBKselect.aspx", new Dictionary<string, string>
            {
                { "mode", "1" }, { "dictCode", "DICTIONARY_BK" }, { "docCode", "PP" },
                { "allDataCurrBKvalue", "01|02|03|04|05|06|07|0104|0000000|000|244|226|00|000|a|b|c|d|e|f|g" },
            }).Content.ReadAsStringAsync().Result;
            Assert.Contains("<span id=\"lbTotalCountRecords\">.  Всего записей: 4</span>", html);
            Assert.Contains("name=\"hihColumnNames\" id=\"hihColumnNames\" value=\"link|name|CODE|\"", html);
            Assert.DoesNotContain("id=\"pnControls\"", html);
        }
    }
}
