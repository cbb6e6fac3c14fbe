/*
 * Exercises dictionaries, a list's column settings and the exchange pages through SiteFixture:
 * AJAX calls go through Dict and Model, grid pages through Rows, and browser-like multipart posts
 * through Upload. Results are checked in the returned HTML or JSON and in the database.log the
 * site writes. Rows depends on Model, since it takes the RN out of the model JSON, so a dictionary
 * must be opened by GetDictModel before its page is read. Several tests set state in one request
 * and read it in a later one, so the order of calls within each test matters. Examples are the
 * list opened by GetListPages, the package uploaded before Import, and the signatures posted
 * before doc_eod_save's mode 6.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Dictionaries (A_FormDictionary over DictionaryManager: open code, the caller's filter, the check
    /// column of multi-select modes, the user list, the KBK choice and its obligations), the column
    /// settings of a list, and the exchange pages: doc_eod_load's sums, FormSmartImport's import,
    /// doc_eod_save's signing routes and FormImportXml.
    /// </summary>
    [Collection("site")]
    public class DictionaryExchangeTests
    {
        private readonly SiteFixture site;

        public DictionaryExchangeTests(SiteFixture site) { this.site = site; }

        private string Dict(string method, string json) => site.Ajax("WebBudget.A_FormDictionary", method, json);

        // Opens a dictionary as the client script does; answers its model.
        private string Model(string code, string mode, string more = "") =>
            Dict("GetDictModel", "{\"parameters\":[[\"code\",\"" + code + "\"],[\"sel\",\"\"],[\"mode\",\"" + mode + "\"]" + more + "]}");

        // The grid's first page of the dictionary opened by the model.
        private string Rows(string model) => site.PostBack("A_FormDictionary.aspx?action=getDataPage&rn=" + Regex.Match(model, "\"RN\":\"(\\d+)\"").Groups[1].Value,
            new Dictionary<string, string> { { "start", "0" }, { "limit", "10" } }).Content.ReadAsStringAsync().Result;

        // Posts a page's form with a file chosen, as a browser does.
        private HttpResponseMessage Upload(string path, string button, string field, string fileName, byte[] content) =>
            site.PostBack(path, new Dictionary<string, string> { { button, "" } }, field, fileName, content);

        /// <summary>
        /// Blocks until the body is read, which keeps the tests synchronous.
        /// </summary>
        private string Body(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;

        [Fact]
        public void GetOpenCodeAnswersTheTextOpenCodeOfEachCloseKey()
        {
            site.SignIn();
            // The dictionary is opened as the client does before asking open codes. The model
            // answer itself is not used.
            Model("DICT_KOSGU", "");
            // The open code is the code and the name joined by a space, so close key 19002 answers
            // "213 Начисления на выплаты по оплате труда".
            Assert.Equal("{\"value\":\"213 Начисления на выплаты по оплате труда\"}", Dict("GetOpenCode", "{\"closeCodeValue\":\"19002\",\"dictionaryCode\":\"DICT_KOSGU\"}"));
            Assert.Equal("{\"value\":\"226 Прочие работы, услуги\"}", Dict("GetOpenCode", "{\"closeCodeValue\":\"19003\",\"dictionaryCode\":\"DICT_KOSGU\"}"));
            // An empty close key is answered with a bracketed message instead of a value.
            Assert.Contains("[Значение закрытого ключа пустое]", Dict("GetOpenCode", "{\"closeCodeValue\":\"\",\"dictionaryCode\":\"DICT_KOSGU\"}"));
        }

        [Fact]
        public void TheCallersFilterNarrowsTheDictionaryAndTheTabsForm()
        {
            site.SignIn();
            // Model's extra pairs must begin with a comma, since they follow the mode pair inside
            // the outer array. The clientFilter link > 19001 leaves 19002 and 19003, so total is 2
            // and the first row is 19002.
            Assert.StartsWith("{'total':2, 'rows':[{'link':'19002',", Rows(Model("DICT_KOSGU", "", ",[\"clientFilter\",\"link > 19001\"]")));
            // ConditionCl is the URL-encoded condition LINK>211 (%3E stands for ">"). The tabs
            // form must show 2 records and no row for 211.
            var tabs = site.GetText("FormDictionaryTabs.aspx?dictionaryCode=DICTIONARY_BK&ConditionCl=LINK%3E211&value=212&callerCode=DOC_X1&callerRN=8&valuesDFL=x");
            Assert.Contains("Всего записей: 2", tabs);
            Assert.DoesNotContain("<td>211</td>", tabs);
        }

        [Fact]
        public void MultiSelectModesCheckTheChosenLinksAndTheUserListListsTheUsers()
        {
            site.SignIn();
            // sel lists the chosen links with a trailing comma. Mode mbt adds a "checked" column
            // headed "M" to the model.
            string model = Dict("GetDictModel", "{\"parameters\":[[\"code\",\"DICT_KOSGU\"],[\"sel\",\"19001,19003,\"],[\"mode\",\"mbt\"]]}");
            Assert.Contains("\"dataIndex\":\"checked\",", model);
            Assert.Contains("\"header\":\"M\"", model);
            // Each row's checked flag is True exactly for the links listed in sel: 19001 and
            // 19003, but not 19002.
            Assert.Contains("'link':'19001','name':'211 Заработная плата','checked':'True'},{'link':'19002','name':'213 Начисления на выплаты по оплате труда','checked':'False'},{'link':'19003','name':'226 Прочие работы, услуги','checked':'True'}", Rows(model));
            // Mode getuserlist answers users instead of the records of the dictionary named by
            // code, as the next check confirms.
            string users = Rows(Model("DICT_KOSGU", "getuserlist"));
            Assert.Contains("{'name':'admin','fio':'Петров Сергей Иванович'},{'name':'budget','fio':'Иванова Мария Петровна'}", users);
            Assert.DoesNotContain("211 Заработная плата", users);
            Assert.Contains("rpc dbo.web_get_users_list", site.Log("database.log"));
        }

        [Fact]
        public void KbkSelectModeGivesTheFormModelAndBoSelectGetDataTheObligation()
        {
            site.SignIn();
            // Mode kbkselect takes dateValue and corrValue, and the model then carries an
            // InKBKselect_docModel block.
            Assert.Contains("\"InKBKselect_docModel\":{\"MinLink\":0,\"RN\":\"1\",\"Code\":\"DICTIONARY_BK\"", Model("DICTIONARY_BK", "kbkselect", ",[\"dateValue\",\"05.03.2026\"],[\"corrValue\",\"31\"]"));
            // {0} is linkBO and {1} is cNumBO. They are filled by Replace so the JSON braces stay
            // intact.
            string args = "{\"linkBO\":\"{0}\",\"cDate\":\"01.03.2026\",\"cNumBO\":\"{1}\",\"docRN\":\"1\",\"docCode\":\"form_bk_mode\"}";
            // The value is an array of tables. The date is in ISO form and summa has four
            // decimals.
            Assert.Equal("{\"value\":[[{\"link\":19015,\"num_bo\":\"БО-15\",\"date_bo\":\"2026-03-01T00:00:00\",\"summa\":125000.7500,\"corr3\":31,\"account3\":11}]]}",
                Dict("BOSelectGetData", args.Replace("{0}", "19015").Replace("{1}", "БО-15")));
            // With an empty cNumBO, the obligation is still found by its link alone.
            Assert.Contains("\"num_bo\":\"БО-16\"", Dict("BOSelectGetData", args.Replace("{0}", "19016").Replace("{1}", "")));
            // An empty link is refused before any lookup.
            Assert.Contains("Пустое значение link_bo", Dict("BOSelectGetData", args.Replace("{0}", "").Replace("{1}", "")));
            // The log shows the procedure getting the number as passed and a where condition built
            // from the link, r2.link=19015.
            Assert.Contains("@cNum_BO='БО-15',@cFields='',@cFrom='',@cWhere='r2.link=19015'", site.Log("database.log"));
        }

        [Fact]
        public void DataColumnsSettingsListsTheTitledColumnsOfTheCachedList()
        {
            site.SignIn();
            // Opening the list with rn 19051 is what the settings form later finds through
            // cacheLink "list19051".
            site.GetText("GetListPages.aspx?dt=ACC_STATE_MOVE&vl=7&rn=19051");
            var html = Body(site.Post("FormDataColumnsSettings.aspx", new Dictionary<string, string> { { "cacheLink", "list19051" } }));
            Assert.Contains("<span id=\"lbTitle\">Настройка сортировки</span>", html);
            // The pattern pins the column order after Дата and the empty first cell of each
            // following row.
            Assert.Matches("<td>Дата</td>\\s*</tr><tr>\\s*<td></td><td>Примечание</td>\\s*</tr><tr>\\s*<td></td><td>Сумма</td>", html);
        }

        [Fact]
        public void DocEodLoadKeepsTheKopecksOfTheSums()
        {
            site.SignIn();
            // A PP line has 41 fields. Entries left null are written as empty by string.Join, so
            // only the fields set here carry values.
            string[] pp = new string[41];
            // Field 0 is the number, 1 the date, 3 the sum in kopecks and 20 the name. For
            // example, 987654 is shown as 9876,54.
            pp[0] = "21"; pp[1] = "2026-03-05"; pp[3] = "987654"; pp[20] = "ИП Сидоров";
            string first = string.Join("|", pp);
            // The array is reused, so the second line keeps the first line's date. 1050 kopecks is
            // expected as 10,50.
            pp[0] = "22"; pp[3] = "1050"; pp[20] = "ООО Лютик";
            // A HEAD line comes first, then both PP lines. Each line ends with "|" and CRLF, and
            // the file is encoded in code page 1251.
            var page = Body(Upload("doc_eod_load.aspx?documentCode=DOCUMENTS_PP", "btnSave", "UploadedFile", "19.PP1",
                Encoding.GetEncoding(1251).GetBytes("HEAD|2005.08|001|1|\r\nPP|" + first + "|\r\nPP|" + string.Join("|", pp) + "|\r\n")));
            Assert.Contains("<TD>21</TD><TD>2026-03-05</TD><TD>9876,54</TD><TD>ИП Сидоров</TD>", page);
            Assert.Contains("<TD>22</TD><TD>2026-03-05</TD><TD>10,50</TD><TD>ООО Лютик</TD>", page);
        }

        [Fact]
        public void SmartImportImportsTheUploadedPackageAndWritesItsProtocol()
        {
            site.SignIn();
            var uploaded = Upload("FormUploadDocument.aspx?documentCode=DOCUMENTS_PP", "btUpload", "fileUpload", "inbox19.txt",
                Encoding.GetEncoding(1251).GetBytes("101|1250.50|ООО Ромашка\r\n102|3400|ИП Сидоров\r\n"));
            // After the upload, the answer is a page that loads FormSmartImport's AJAX script.
            // RequestUri then holds the final address, which carries packageID.
            Assert.Contains("<script src=\"/ajaxpro/WebBudget.FormSmartImport,WebBudget.ashx\"", Body(uploaded));
            string packageID = Regex.Match(uploaded.RequestMessage.RequestUri.Query, "packageID=([^&]*)").Groups[1].Value;
            string answer = site.Ajax("WebBudget.FormSmartImport", "Import", "{\"documentCode\":\"DOCUMENTS_PP\",\"packageID\":\"" + packageID + "\"}");
            // The answer must be exactly the protocol path: user budget's folder, an 8-digit and
            // 6-digit timestamp, and the document code. Any other shape leaves the group empty and
            // the fetch below fails.
            string url = Regex.Match(answer, "^\\{\"value\":\"(TEMP/Budget-KS/USERS/budget/EOD_PROTOCOL/\\d{8}_\\d{6}_DOCUMENTS_PP\\.htm)\"\\}$").Groups[1].Value;
            // The protocol is read as bytes and decoded as code page 1251, not through
            // ReadAsStringAsync.
            string protocol = Encoding.GetEncoding(1251).GetString(site.Get(url).Content.ReadAsByteArrayAsync().Result);
            // Sums are written with two decimals, so 3400 in the file appears as 3400.00.
            Assert.Contains("<tr><td>101</td><td>1250.50</td><td>ООО Ромашка</td><td>Принят</td></tr><tr><td>102</td><td>3400.00</td><td>ИП Сидоров</td><td>Принят</td></tr>", protocol);
            Assert.Contains("rpc web_eod_import: @cObjCode='DOCUMENTS_PP', @cProtocolCode='', @cFileName='inbox19.txt'", site.Log("database.log"));
            // An unknown package id gives a message naming it.
            Assert.Contains("Не найдены файлы посылки [nosuch].", site.Ajax("WebBudget.FormSmartImport", "Import", "{\"documentCode\":\"DOCUMENTS_PP\",\"packageID\":\"nosuch\"}"));
        }

        [Fact]
        public void DocEodSaveSignsTheChosenScansAndDeletesTheirSignatures()
        {
            // Signed in as pda.LogIn's script does: with the site's address (the scans' URLs start with it).
            site.NewSession();
            // btOk names the pressed button, so the login runs with the posted user, password and
            // ServerUrl.
            site.PostBack("pda.LogIn.aspx", new Dictionary<string, string> { { "tbUser", "budget" }, { "tbPassword", "budget" }, { "btOk", "OK" }, { "ServerUrl", site.BaseUrl } });
            // Mode 3 prepares the scans whose links are listed in stLink for signing.
            string url = "doc_eod_save.aspx?nMode=3&stDocument=DOCUMENTS_IMG&stLink=19031,19032";
            string page = site.GetText(url);
            Assert.Contains("Документы подготовлены к подписыванию.", page);
            // Each scan's URL passed to CalcURL begins with the posted ServerUrl.
            Assert.Matches("CalcURL\\('" + Regex.Escape(site.BaseUrl) + "UPLOADS_GATE/FROM_SERVICE/\\w+/scan19\\.txt', uidKey, 1\\)", page);
            // Each link has its own field named "link" plus the link. An empty value means that
            // document gets no signature.
            var signed = site.PostBack(url, new Dictionary<string, string> { { "passw", "" }, { "link19031", "MIIBsig1" }, { "link19032", "" } });
            // 19031, posted with a value, is reported signed. 19032, posted empty, is reported
            // unsigned.
            Assert.Contains("<tr><td>19031</td><td>Подписан</td></tr><tr><td>19032</td><td>Нет подписи</td></tr>", Encoding.GetEncoding(1251).GetString(signed.Content.ReadAsByteArrayAsync().Result));
            // Mode 6 lists a signature flag per link: 1 for 19031 and 0 for 19032.
            Assert.Contains("<tr><td>19031</td><td>1</td></tr><tr><td>19032</td><td>0</td></tr>", site.GetText("doc_eod_save.aspx?nMode=6&stDocument=DOCUMENTS_IMG&stLink=19031,19032"));
            // Mode 5 on DOCUMENTS_BO writes an unload file and opens it through ExecuteURL.
            Assert.Contains("ExecuteURL('TEMP/Budget-KS/UNLOADS/EOD_DOCUMENTS_BO.txt'", site.GetText("doc_eod_save.aspx?nMode=5&stDocument=DOCUMENTS_BO&stLink=701,702"));
            // Without stLink the page answers a message instead of preparing anything.
            Assert.Contains("не заданы линки документов", site.GetText("doc_eod_save.aspx?nMode=3&stDocument=DOCUMENTS_IMG"));
        }

        [Fact]
        public void ImportXmlAddsTheLotsToTheChosenPlans()
        {
            site.SignIn();
            // Each prod element carries name_200 and summa_20. The log check below shows them
            // inserted as the name and summa columns.
            byte[] lots = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><lots><prod><name_200>Бумага А4</name_200><summa_20>1250.50</summa_20></prod><prod><name_200>Картридж</name_200><summa_20>3400</summa_20></prod></lots>");
            // otbor keeps a trailing comma, but the procedure receives "19012,19013" without it.
            Assert.Contains("<span id=\"lbInfo\">Загрузка документов успешно завершена.</span>", Body(Upload("FormImportXml.aspx?otbor=19012,19013,", "ButtonOk", "fileUpload", "lots19.xml", lots)));
            Assert.Contains("insert into #prod_table(name ,summa ) values('Картридж','3400')", site.Log("database.log"));
            Assert.Contains("rpc GZW_ADD_ROWS_IN_PLAN: @cProdTable='#prod_table', @cRes=NULL OUTPUT, @cLinks='19012,19013'", site.Log("database.log"));
            // Malformed XML is answered with the error label. No otbor is given in this case.
            Assert.Contains("<span id=\"lbInfo\">Ошибка загрузки XML-файла!</span>", Body(Upload("FormImportXml.aspx", "ButtonOk", "fileUpload", "bad19.xml", Encoding.UTF8.GetBytes("<lots><prod>"))));
        }
    }
}
