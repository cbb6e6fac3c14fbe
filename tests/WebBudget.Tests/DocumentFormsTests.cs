/*
 * Checks document forms end to end through SiteFixture. SaveNews scrapes the model that FormEdit
 * embeds in its page and posts it back to A_FormEdit with one edited row, and the tests then
 * inspect the answer, the reopened form, ShowSavedData and database.log. Pages driven by postbacks
 * (FormAzAccState, SelectOtbors) are first fetched with GET so their __VIEWSTATE can be sent back
 * together with the pressed button. The grid test needs GetListPages to open list 1811 first.
 * ViewBrakReason reads the reasons that FormFailDocument saved earlier in the same test.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Document forms: the save of an edited document (A_FormEdit, FormSave,
    /// ShowSavedData), the list grid's rows (Handlers/HandlersGrid.ashx), the export of
    /// FormAzAccState, FormPrimaryDocuments with several files, ViewBrakReason and SelectOtbors.
    /// </summary>
    [Collection("site")]
    public class DocumentFormsTests
    {
        private readonly SiteFixture site;

        public DocumentFormsTests(SiteFixture site) { this.site = site; }

        private static string Text(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;

        // Posts a news item as FormEdit's client script does: the model's columns, aliases and
        // identifier with the table's rows ("columns#sep#row", cells by "|").
        private HttpResponseMessage SaveNews(string link, string text, string rn)
        {
            // The form is loaded first so the posted model matches the document as the page
            // currently describes it.
            var html = site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=" + link);
            // The aliases are captured lazily up to ClientIdentifier, the identifier as a brace
            // block with no nested braces, and Columns as a nested array. If the page emits these
            // keys in another order, the groups come back empty.
            var model = Regex.Match(html, "\"ObjectAliases\":(.*?),\"ClientIdentifier\":(\\{[^}]*\\}),\"Columns\":(\\[\\[.*?\\]\\])");
            // rn names the posted document for later SaveDocument calls, so each case here uses
            // its own rn. The text must hold no "|" or quotes, since it goes into the row
            // unescaped.
            return site.Post("A_FormEdit.aspx", new Dictionary<string, string>
            {
                { "rn", rn }, { "oa", model.Groups[1].Value }, { "dei", model.Groups[2].Value }, { "columns", model.Groups[3].Value },
                { "data", "[\"\",\"link|fullmsg#sep#" + link + "|" + text + "\"]" },
            });
        }

        [Fact]
        public void EditedNewsItemIsSavedAndShowsChangedOnReopening()
        {
            site.SignIn();
            // A save that passes the control answers the bare link as plain text.
            Assert.Equal("18001", Text(SaveNews("18001", "Сдача отчётности до 12 числа.", "1801")));
            Assert.Contains("[[18001,\"Сдача отчётности до 12 числа.\"]]", site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=18001"));
            var log = site.Log("database.log");
            // The edited row is inserted into the #news temporary table before SAVE_DOC runs for
            // BLOCK_NEWS.
            Assert.Contains("insert into #news ([link], [fullmsg]) values (18001, 'Сдача отчётности до 12 числа.')", log);
            Assert.Contains("rpc SAVE_DOC: @cObjCode='BLOCK_NEWS'", log);
            var saved = site.GetText("ShowSavedData.aspx");
            Assert.Contains("<td>18001</td><td>Сдача отчётности до 12 числа.</td>", saved);
            // ShowSavedData repeats the SQL HTML-encoded, so the quotes appear as &#39;.
            Assert.Contains("insert into #news ([link], [fullmsg]) values (18001, &#39;Сдача отчётности до 12 числа.&#39;)", saved);
        }

        [Fact]
        public void NewsItemThatFailsTheControlOpensItsProtocol()
        {
            site.SignIn();
            // Empty text fails the control, and the answer lands on FormSave.aspx instead of a
            // link.
            var answer = SaveNews("18001", "", "1802");
            Assert.Equal("/FormSave.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            var html = Text(answer);
            Assert.Contains("Протокол контроля - [Новость]", html);
            Assert.Contains("<td>Не заполнен текст новости</td><td>1</td>", html);
            // A failed control offers no save button, and SaveDocument for that rn is refused as
            // well.
            Assert.DoesNotContain("id=\"btSave\"", html);
            Assert.Contains("Документ не прошел контроль", site.Ajax("WebBudget.A_FormEdit", "SaveDocument", "{\"rn\":\"1802\"}"));

            // a remark that lets the document be saved all the same: FormSave's button saves it
            html = Text(SaveNews("18001", "Кратко", "1803"));
            // A text shorter than 10 characters is only a remark. The page keeps a button that
            // calls FormSave_DoSave with rn 1803.
            Assert.Contains("Текст новости короче 10 знаков", html);
            Assert.Contains("onclick=\"FormSave_DoSave(&quot;1803&quot;); return false;\"", html);
            Assert.Equal("{\"value\":\"18001\"}", site.Ajax("WebBudget.A_FormEdit", "SaveDocument", "{\"rn\":\"1803\"}"));
            Assert.Contains("[[18001,\"Кратко\"]]", site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=18001"));
            // rn 1899 was never posted, so its document is not found.
            Assert.Contains("Не извлечен из кеша document1899", site.Ajax("WebBudget.A_FormEdit", "SaveDocument", "{\"rn\":\"1899\"}"));
        }

        [Fact]
        public void ListGridGetsItsRowsPageByPageAndFiltered()
        {
            site.SignIn();
            // Opening the list with rn 1811 is what lets the grid handler below serve rows for
            // that rn.
            site.GetText("GetListPages.aspx?dt=ACC_STATE_MOVE&vl=7&rn=1811");
            string Rows(string start, string limit, string filter = null)
            {
                var fields = new Dictionary<string, string> { { "start", start }, { "limit", limit } };
                // The filter field is added only when it is non-null, so Rows(..., "") still posts
                // an empty filter, which keeps both rows.
                if (filter != null) fields["filter"] = filter;
                return Text(site.Post("Handlers/HandlersGrid.ashx?ac=getdata&rn=1811", fields));
            }
            // start 0 and limit 25 return both rows. Dates come with a time part, and summa has
            // four decimals.
            Assert.StartsWith("{'total':2, 'rows':[{'link':'1','date':'12.01.2026 0:00:00','note':'Поступление','summa':1500.0000},{'link':'2',", Rows("0", "25"));
            // start 1 with limit 1 gives only the second row, while total stays 2.
            Assert.StartsWith("{'total':2, 'rows':[{'link':'2','date':'13.01.2026 0:00:00','note':'Выплата','summa':-250.5000} ]}", Rows("1", "1"));
            // The filter is a column name and a value joined by "#", and here it leaves one row.
            Assert.StartsWith("{'total':1, 'rows':[{'link':'2',", Rows("0", "25", "note#Выплата"));
            Assert.StartsWith("{'total':2,", Rows("0", "25", ""));
            // A start of 5 beyond the table is answered with a message quoting that index.
            Assert.Contains("Начальный индекс превышает размер таблицы [5]", Rows("5", "1"));
        }

        [Fact]
        public void AccStateExportWritesTheFormedRows()
        {
            site.SignIn();
            var path = "FormAzAccState.aspx?rn=1821&rd=1&dvl=40204810000000000001^11^X^31^02.12.2026^0";
            var html = site.GetText(path);
            // The view state is read from an HTML attribute, so it is decoded before it is posted
            // back together with the export button.
            html = Text(site.Post(path, new Dictionary<string, string>
            {
                { "__VIEWSTATE", WebUtility.HtmlDecode(Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) },
                { "btForPostBackForExportToExcel", "" },
            }));
            // The postback answer carries the path of the written book in a pathExcelFile input,
            // and that path is then fetched.
            var book = site.GetText(Regex.Match(html, "name=\"pathExcelFile\"[^>]*value=\"([^\"]+)\"").Groups[1].Value);
            Assert.Contains("Состояние лицевого счета на: 02.12.2026", book);
            Assert.Contains("<Data ss:Type=\"String\">Платёжное поручение 7</Data>", book);
            // The book is SpreadsheetML: amounts are typed Number and keep four decimals.
            Assert.Contains("<Data ss:Type=\"Number\">1500.5000</Data>", book);
        }

        [Fact]
        public void PrimaryDocumentsListsSeveralFilesWithTheirImages()
        {
            // A second file of 3 bytes is written into the run's uploads/budget folder so the page
            // has several files to list.
            File.WriteAllText(Path.Combine(site.RunDir, "uploads", "budget", "akt18.jpg"), "akt");
            site.SignIn();
            // paths: "budget/scan.txt_sep_budget/akt18.jpg" as the page's client script encodes it
            var html = site.GetText("FormPrimaryDocuments.aspx?paths=6275646765742f7363616e2e7478745f7365705f6275646765742f616b7431382e6a7067");
            Assert.Contains("src=\"images/unknownico.png\"", html);
            Assert.Contains("src=\"UPLOADS_GATE\\FROM_SERVICE\\", html);
            Assert.Contains(">scan.txt (55 байт)</span>", html);
            // Sizes are shown in bytes: 55 for the seeded scan and 3 for the file written above.
            Assert.Contains(">akt18.jpg (3 байт)</span>", html);
        }

        [Fact]
        public void BrakReasonShowsTheReasonsOfTheRejectedDocuments()
        {
            site.SignIn();
            // One reason is saved for both links in a single call.
            site.Ajax("WebBudget.FormFailDocument", "SaveReasonInDocs", "{\"textReason\":\"Неверный КБК\",\"links\":\"18031,18032\"}");
            // The links are joined by "_", with trailing underscores left in place.
            var html = site.GetText("ViewBrakReason.aspx?links=18031_18032___");
            Assert.Contains("<th>Номер документа</th><th>Причина отбраковки</th>", html);
            Assert.Contains("<td>18031</td><td>Неверный КБК</td>", html);
            Assert.Contains("<td>18032</td><td>Неверный КБК</td>", html);
            // The log shows the temp-collection procedure called with mode 3.
            Assert.Contains("rpc web_temp_collection: @nMode=3", site.Log("database.log"));
        }

        [Fact]
        public void SelectOtborsMarksTheChosenRecordsAndSavesTheChoice()
        {
            site.SignIn();
            // otbor 18021 starts with both regions marked True.
            const string path = "SelectOtbors.aspx?Dict=DICTIONARY_RAION&otbor=18021";
            var html = site.GetText(path);
            Assert.Contains("<th>М</th><th>Район</th>", html);
            Assert.Contains("<td>True</td><td>Северный район</td>", html);
            Assert.Contains("<td>True</td><td>Южный район</td>", html);
            // Posts back the given page's decoded view state with the named button, so each press
            // builds on the previous answer.
            string Press(string page, string button) => Text(site.Post(path, new Dictionary<string, string>
            {
                { "__VIEWSTATE", WebUtility.HtmlDecode(Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) },
                { button, "" },
            }));
            // Button3 and then Button1 leave Северный False. The log shows 'Не отобрано' written
            // for otbor 18021.
            html = Press(Press(html, "Button3"), "Button1");
            Assert.Contains("<td>False</td><td>Северный район</td>", html);
            Assert.Contains("select 18021,(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'Не отобрано',5", site.Log("database.log"));
            // On reopening, Южный shows an empty mark rather than False.
            Assert.Contains("<td></td><td>Южный район</td>", html = site.GetText(path));
            // Button2 and then Button1 mark both regions again, and the count 'Отобрано
            // элементов:2' is saved.
            Press(Press(html, "Button2"), "Button1");
            Assert.Contains("<td>True</td><td>Южный район</td>", site.GetText(path));
            Assert.Contains("value='Отобрано элементов:2' where link_up=18021", site.Log("database.log"));
        }

        [Fact]
        public void SelectOtborsMarksTheChosenRecordsSavedInAnotherOrderThanTheList()
        {
            site.SignIn();
            // Otbor 29501 holds the chosen records in another order than the list, and both still
            // show as marked.
            var html = site.GetText("SelectOtbors.aspx?Dict=DICTIONARY_RAION&otbor=29501");
            Assert.Contains("<td>True</td><td>Северный район</td>", html);
            Assert.Contains("<td>True</td><td>Южный район</td>", html);
        }
    }
}
