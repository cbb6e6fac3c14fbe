/*
 * Exercises the small dialog pages against a signed-in session: uncached frame pages, an admin
 * login filled from a cookie that drops the session, and the choice of document codes by mode. It
 * also covers parsing of period texts, the limits calculation, value editing, extra attributes,
 * rejection of documents and the related-documents views. Most tests check both the HTML or Ajax
 * answer and what the site wrote to database.log, so a test passes only when the expected
 * procedure ran with the expected arguments. Post sends plain form fields, while Ajax sends a JSON
 * argument object to a page method named by type and method.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>The small Form* dialogs of WebBudget.</summary>
    [Collection("site")]
    public class FormDialogsTests
    {
        /// <summary>
        /// One SiteFixture is shared by every class in the "site" collection, and xUnit runs those
        /// classes one test at a time.
        /// </summary>
        private readonly SiteFixture site;

        public FormDialogsTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Splits a query-like string at each &amp; and then at =, without decoding. A later
        /// duplicate name overwrites the earlier one, and each pair must contain =, as "modeCode="
        /// with its empty value does.
        /// </summary>
        private string Post(string path, string form)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in form.Split('&')) fields[pair.Split('=')[0]] = pair.Split('=')[1];
            return site.PostBack(path, fields).Content.ReadAsStringAsync().Result;
        }

        // The period text as a browser's script sends it: percent-encoded UTF-8 (the page repairs it
        // from the site's windows-1251).
        private static string PeriodText(string text)
        {
            // EscapeDataString writes each non-ASCII character as its UTF-8 bytes in %XX form, and
            // an empty text stays empty.
            return System.Uri.EscapeDataString(text);
        }

        [Theory]
        [InlineData("FormBudgetMode.aspx")]
        [InlineData("FormDictionaryTree.aspx")]
        [InlineData("FormDispenseSplit.aspx")]
        [InlineData("FormFindDocument.aspx")]
        public void FramePagesOpenUncached(string page)
        {
            site.SignIn();
            var answer = site.Get(page);
            Assert.Equal(200, (int)answer.StatusCode);
            Assert.True(answer.Headers.CacheControl.NoCache);
        }

        [Fact]
        public void AdminLoginFillsTheFieldsFromTheSettingsCookie()
        {
            // A fresh HttpClient is used, so this request carries only the cookie set on it by
            // hand.
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, site.BaseUrl + "FormAdminLogin.aspx");
                request.Headers.Add("Cookie", "userSettings=user=budget&server=127.0.0.1&database=Budget-KS&sType=1");
                request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)"); // a browser that keeps cookies
                var html = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
                // Removing type="text" lets the value and name attributes match next to each
                // other, whichever way the page orders them.
                Assert.Contains("value=\"budget\" name=\"tbUser\"", html.Replace("type=\"text\" ", ""));
                Assert.Contains("value=\"Budget-KS\"", html);
                // sType=1 in the cookie must check the second radio button and leave sType0
                // unchecked.
                Assert.Contains("id=\"sType1\" type=\"radio\" name=\"sType1\" value=\"sType1\" checked=\"checked\"", html);
                Assert.DoesNotContain("name=\"sType0\" value=\"sType0\" checked", html);
            }
        }

        [Fact]
        public void AdminLoginDropsTheSessionSignedInBefore()
        {
            site.SignIn();
            // The first post shows that the signed-in session can list codes. After the admin
            // login page is fetched, the same post lists none, which is how the dropped session
            // shows.
            Assert.Contains("DOC_PAY_ORDER", Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE"));
            site.GetText("FormAdminLogin.aspx");
            Assert.DoesNotContain("DOC_PAY_ORDER", Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE"));
        }

        [Fact]
        public void ChoiceDocCodeListsTheDocumentsOfTheMode()
        {
            site.SignIn();
            var html = Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE");
            Assert.Contains("<option value=\"DOC_PAY_ORDER\">Платежное поручение</option>", html);
            Assert.Contains("<option value=\"DOC_CASH_ORDER\">Заявка на кассовый расход</option>", html);
            // The options come from EXECUTE_SERVICE_MODES, called with the posted mode code.
            Assert.Contains("batch: EXECUTE_SERVICE_MODES @cModeCode='PAY_ORDER_CREATE'", site.Log("database.log"));
        }

        [Theory]
        [InlineData("", "Не задан modeCode")]
        [InlineData("NO_SUCH_MODE", "Источник данных не содержит ни одной строки")]
        public void ChoiceDocCodeTellsAMissingModeAndAnEmptyList(string mode, string message)
        {
            site.SignIn();
            Assert.Contains(message, Post("FormChoiceDocCode.aspx", "modeCode=" + mode));
        }

        [Theory]
        [InlineData("Между 01.02.2024 и 03.04.2024", "1", "id=\"wdcto\"")]
        [InlineData("посл. 3 мес", "3", "value=\"3\" name=\"tmonths\"")]
        [InlineData("посл. 10 дн", "4", "value=\"10\" name=\"tdays\"")]
        [InlineData("за 05.03.2024", "2", "id=\"wdcby\"")]
        [InlineData("вчера", "5", "value=\"rb5\" checked=\"checked\"")]
        [InlineData("", "5", "value=\"rb5\" checked=\"checked\"")]
        public void ChoiceDataPeriodReadsTheModeFromTheText(string text, string mode, string field)
        {
            var html = site.GetText("FormChoiceDataPeriod.aspx?t=" + PeriodText(text));
            Assert.Contains("name=\"startMode\" id=\"startMode\" value=\"" + mode + "\"", html);
            Assert.Contains(field, html);
            // For a range, the end-date box must hold a value, so an empty wdcto text box fails
            // the test.
            if (mode == "1") Assert.DoesNotContain("name=\"wdcto\" type=\"text\" value=\"\"", html);
        }

        [Fact]
        public void ExLimitRospisOpensWithItsDefaults()
        {
            site.SignIn();
            var html = site.GetText("FormExLimitRospis.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"I квартал\">I квартал</option>", html);
            Assert.Contains("value=\"100\" name=\"Percent\"", html.Replace("type=\"text\" ", ""));
            Assert.Contains("Отобрано: 0 записей", html);
        }

        /// <summary>
        /// Calls ExecLimitRospis with fixed dates and flags. Only the period, the percent and the
        /// accounts vary, and the accounts are passed as already-quoted JSON strings.
        /// </summary>
        private string ExecLimits(int period, int percent, string accounts)
        {
            return site.Ajax("WebBudget.FormExLimitRospis", "ExecLimitRospis",
                "{\"tDate\":\"01.02.2025\",\"tDateDoc\":\"01.02.2025\",\"nMode\":0,\"UseChanges\":0,\"FullRecalc\":0,\"DocPeriod\":" + period +
                ",\"Round\":0,\"Percent\":" + percent + ",\"linksACCOUNT\":[" + accounts + "],\"linksEK\":[\"\"]}");
        }

        [Fact]
        public void ExLimitRospisAnswersTheProtocolOfTheQuarter()
        {
            site.SignIn();
            // With only an empty account link and 50 percent, the protocol counts two rows
            // totalling 750.00.
            Assert.Equal("{\"value\":\"Лимиты на 01.02.2025: строк 2, сумма 750.00\"}", ExecLimits(0, 50, "\"\""));
        }

        [Fact]
        public void ExLimitRospisTakesTheAccountsButTheLast()
        {
            site.SignIn();
            // Of the links 40 and 41, only 40 goes into the temp table, so the result shrinks to
            // one row of 500.00.
            Assert.Contains("строк 1, сумма 500.00", ExecLimits(0, 50, "\"40\",\"41\""));
            Assert.Contains("insert into #temptable1 values(40)", site.Log("database.log"));
            Assert.DoesNotContain("insert into #temptable1 values(41)", site.Log("database.log"));
        }

        [Fact]
        public void ExLimitRospisRefusesALinkThatIsNotANumber()
        {
            site.SignIn();
            // The link x can't be parsed as a number, so the answer carries the procedure's error
            // text and the FormatException rather than a protocol.
            var answer = ExecLimits(0, 100, "\"x\",\"\"");
            Assert.Contains("Ошибка выполнения BR_GEN_LBO (Расчет лимитов по данным росписи)", answer);
            Assert.Contains("FormatException", answer);
        }

        /// <summary>
        /// The cases show the order of checks: the control code, then docRN, then a separator in
        /// the code (IMG.SUMMA has one, SUMMA has none), then the cached document. An empty form is
        /// posted as lbText=X because Post needs a name=value pair.
        /// </summary>
        [Theory]
        [InlineData("", "Не задан код контрола")]
        [InlineData("ctrlCode=IMG.SUMMA", "Не задан docRN")]
        [InlineData("ctrlCode=SUMMA&docRN=7", "нет разделителя")]
        [InlineData("ctrlCode=IMG.SUMMA&docRN=7", "Не извлечен из кеша document7")]
        public void EditValueChecksItsFields(string form, string message)
        {
            site.SignIn();
            Assert.Contains(message, Post("FormEditValue.aspx", form.Length == 0 ? "lbText=X" : form));
        }

        [Fact]
        public void DataColumnsSettingsNeedsTheCacheLink()
        {
            site.SignIn();
            // Without a cacheLink in the query, the page answers the empty-reference message.
            Assert.Contains("Пустая ссылка на объект в кеше [cacheLink пуст]", site.GetText("FormDataColumnsSettings.aspx"));
        }

        /// <summary>
        /// A column schema in the JSON form the page reads, with doubled braces so string.Format
        /// leaves literal ones; every column is a varchar string.
        /// </summary>
        private const string Column = "{{\"ColumnName\":\"{0}\",\"ColumnOrdinal\":0,\"ColumnSize\":100,\"DataType\":\"System.String\",\"DataTypeName\":\"varchar\",\"NumericPrecision\":0,\"NumericScale\":0,\"ProviderType\":22}}";

        [Fact]
        public void AdditionRekvListsTheExtraAttributesOfTheDocumentColumns()
        {
            site.SignIn();
            // Two tables of columns are sent: link and Note_Extra in the first, contract_num in
            // the second. The page lists a caption for each extra attribute and none for link.
            string columns = "[[" + string.Format(Column, "link") + "," + string.Format(Column, "Note_Extra") + "],[" + string.Format(Column, "contract_num") + "]]";
            var html = site.GetText("FormAdditionRekv.aspx?rn=" + System.Uri.EscapeDataString(columns));
            Assert.Contains("<td>Примечание к документу</td><td></td><td>textbox</td>", html);
            Assert.Contains("<td>Номер договора</td>", html);
            Assert.DoesNotContain("<td>link</td>", html);
            Assert.Contains("rpc web_get_extra_attr_schema: @cObjCode='documents_extra_attr_edit'", site.Log("database.log"));
        }

        [Theory]
        [InlineData("", "нет данных для сохранения")]
        [InlineData("note_extra%x%Table1%Примечание|", "Не извлечен из кеша document41")]
        public void AdditionRekvSaveNeedsValuesAndTheDocument(string values, string message)
        {
            site.SignIn();
            Assert.Contains(message, site.Ajax("WebBudget.FormAdditionRekv", "SaveAdditionRekv", "{\"values\":\"" + values + "\",\"rn\":\"41\"}"));
        }

        [Fact]
        public void FailDocumentKeepsTheLinksPosted()
        {
            site.SignIn();
            // The posted links come back in the hidden doclinks field, and the button calls the
            // script that saves the reason.
            var html = Post("FormFailDocument.aspx", "links=12,13");
            Assert.Contains("name=\"doclinks\" id=\"doclinks\" value=\"12,13\"", html);
            Assert.Contains("SaveFailedReasonInDocs();return false;", html);
        }

        [Fact]
        public void FailDocumentRejectsEachLinkWithTheReason()
        {
            site.SignIn();
            // The empty entries in "12,,13," are skipped, so the answer has one row each for 12
            // and 13, both marked with the reason.
            var answer = site.Ajax("WebBudget.FormFailDocument", "SaveReasonInDocs", "{\"textReason\":\"Нет подписи\",\"links\":\"12,,13,\"}");
            Assert.Contains("<tr><td>12</td><td>Забракован: Нет подписи</td></tr><tr><td>13</td><td>Забракован: Нет подписи</td></tr></table>", answer);
            // The links reach the procedure through a temp table, named in the call along with the
            // reason text.
            Assert.Contains("@nMode=2, @cTable='#temptable', @cText='Нет подписи'", site.Log("database.log"));
        }

        [Theory]
        [InlineData("", "1", "Не определен текс причины забраковки")]
        [InlineData("Нет подписи", "", "Не определены линки документов")]
        [InlineData("Нет подписи", "1,a", "Некорректный линк документа")]
        public void FailDocumentChecksTheReasonAndTheLinks(string reason, string links, string message)
        {
            site.SignIn();
            var answer = site.Ajax("WebBudget.FormFailDocument", "SaveReasonInDocs", "{\"textReason\":\"" + reason + "\",\"links\":\"" + links + "\"}");
            Assert.Contains(message, answer);
            Assert.DoesNotContain("web_temp_collection] @nMode=2, @cText='" + reason, site.Log("database.log"));
        }

        [Fact]
        public void DocRelationShowsTheTreeOfRelatedDocuments()
        {
            site.SignIn();
            var html = site.GetText("FormDocRelation.aspx?link=101&code=DOC_CASH_ORDER");
            Assert.Contains("<span id=\"NameDocumnet\">Заявка на кассовый расход № 3 от 10.01.2025</span>", html);
            // The statement sits in a ul under the payment order, so a document made from another
            // is nested beneath it in the tree.
            Assert.Matches("Платежное поручение № 15 от 11.01.2025<ul>\\s*<li>Выписка № 2 от 12.01.2025</li>", html);
            Assert.Contains("name=\"DocLink\" id=\"DocLink\" type=\"hidden\" value=\"101\"", html);
        }

        [Fact]
        public void DocRelationPrintsTheStructureTableByTable()
        {
            site.SignIn();
            // Each table prints its column names, each followed by five spaces, then 80 dashes,
            // then its rows; fields and rows are set off by |. The first table has the document's
            // one row, and the second has its two code rows, with sums given to four decimals
            // after a comma.
            Assert.Equal("{\"value\":\"|NUM     DOC_DATE     SUMMA     |" + new string('-', 80) + "|3     10.01.2025     1500,0000     ||KBK     SUMMA     |" + new string('-', 80) +
                "|0102.9900.111     1000,0000     |0102.9900.112     500,0000     |\"}", site.Ajax("WebBudget.FormDocRelation", "GetStructureDocument", "{\"link\":101}"));
        }

        [Theory]
        [InlineData("101", "<td>10.01.2025 11:40</td><td>admin</td><td>Утверждение</td>", "@nLinkDoc=101,@nObj=700102")]
        [InlineData("101 or 1=1", "<th>EVENT</th></tr></table>", "@nLinkDoc=NULL,@nObj=700102")]
        public void DocRelationSysJournalTakesOnlyANumberLink(string link, string html, string call)
        {
            site.SignIn();
            Assert.Contains(html, site.Ajax("WebBudget.FormDocRelation", "GetSysJournal", "{\"link\":\"" + link + "\",\"code\":\"DOC_CASH_ORDER\"}"));
            Assert.Contains("batch: exec dbo.events_get_info_doc " + call, site.Log("database.log"));
        }

        [Fact]
        public void SysJournalShowsTheEventsUnderTheSchemaTitles()
        {
            site.SignIn();
            var html = site.GetText("FormDocRelationSysJournal.aspx?code=DOC_CASH_ORDER&link=101&rn=5&name=" + SiteFixture.Url("Журнал"));
            Assert.Contains("<span id=\"nameD\">Журнал</span>", html);
            // The column headers are the schema's captions, and the row under them is the event
            // found for link 101.
            Assert.Matches("<th>Дата события</th><th>Пользователь</th><th>Событие</th>\\s*</tr><tr>\\s*<td>10.01.2025 09:15</td><td>budget</td><td>Создание</td>", html);
            Assert.DoesNotContain("<th>Документ</th>", html);
            // The link is passed quoted as text with Null as the third argument, and the same
            // object number is used as in GetSysJournal.
            Assert.Contains("batch: web_sys_events_records 9, '101', Null, 700102", site.Log("database.log"));
        }
    }
}
