/*
 * Drives the dictionary endpoints of A_FormAjaxes and A_FormDictionary through SiteFixture, which
 * signs in, posts the AjaxPro-style JSON calls and reads the grid page action and database.log.
 * Test wraps TestDictionaryInput with every parameter field left empty, so each case varies only
 * the document, control, value, field list and dictionary. OpenDictionary has to run before the
 * grid, filter and search calls, because GetDictModel answers the RN by which Page, DoDictFilter
 * and FastFind address the opened dictionary. DoDictFilter and FastFind answers are not read, so
 * their effect shows only through the next Page call for that RN.
 */
using Xunit;

namespace WebBudget.Tests
{
    // A_FormAjaxes: the dictionary checks the document forms call (DictionaryManager over the seed's
    // DOC_AJAX_TEST and DICT_AJAX_CORR).
    [Collection("site")]
    public class DictionaryAjaxTests
    {
        /// <summary>
        /// Tests in the "site" collection run one after another, not in parallel, so the session
        /// and database.log carry over between them.
        /// </summary>
        private readonly SiteFixture site;

        public DictionaryAjaxTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// The JSON is concatenated by hand with no escaping, so values must hold no quotes or
        /// backslashes. For example, Test("DOC_AJAX_TEST", "CORR", "502") posts dictFieldList
        /// "link" against DICT_AJAX_CORR.
        /// </summary>
        private string Test(string documentCode, string controlID, string controlValue, string fields = "link", string dictionaryCode = "DICT_AJAX_CORR") =>
            site.Ajax("WebBudget.A_FormAjaxes", "TestDictionaryInput", "{\"documentCode\":\"" + documentCode
                + "\",\"dictionaryCode\":\"" + dictionaryCode + "\",\"controlID\":\"" + controlID + "\",\"controlValue\":\"" + controlValue
                + "\",\"dictFieldList\":\"" + fields + "\",\"ParamNames\":\"\",\"ParamValues\":\"\",\"ParamRelations\":\"\",\"ParamKey\":\"\",\"callerRN\":\"\",\"bUseRefNastr\":\"0\"}");

        [Fact]
        public void TestDictionaryInputFillsTheFieldsFromTheOnlyRecordFound()
        {
            site.SignIn();
            // Each asked field's value is followed by "^". Three fields give "502^",
            // "Администрация района^" and an empty third part, hence the doubled "^" at the end.
            Assert.Equal("{\"value\":\"502^Администрация района^^\"}", Test("DOC_AJAX_TEST", "CORR", "502", "hackhereisneedopencode,hackhereisneedclosecode,none"));
            // The log entry shows that the check reached the database and was not answered from
            // the page alone.
            Assert.Contains("LIST", site.Log("database.log"));
        }

        [Fact]
        public void TestDictionaryInputTellsNoRecordManyRecordsAndAFieldWithoutKey()
        {
            site.SignIn();
            // 999 matches no record and gives EMPTY. "УФК" matches more than one record and gives
            // WRONG.
            Assert.Equal("{\"value\":\"EMPTY\"}", Test("DOC_AJAX_TEST", "CORR", "999"));
            Assert.Equal("{\"value\":\"WRONG\"}", Test("DOC_AJAX_TEST", "CORR", "УФК"));
            // The NOTE control gives NO_CHECK and is not checked against the dictionary.
            Assert.Equal("{\"value\":\"NO_CHECK\"}", Test("DOC_AJAX_TEST", "NOTE", "1"));
        }

        [Fact]
        public void TestDictionaryInputTakesTheRecordWhoseTextCodeIsTheWholeValue()
        {
            site.SignIn();
            // The text code must equal the whole value. "Лицей" selects only 29201, although
            // "Лицей-интернат" (29202) begins with it.
            Assert.Equal("{\"value\":\"29201^\"}", Test("DOC_AJAX_TEST", "CORR", "Лицей", "link", "DICT_AJAX_NAMES"));
            Assert.Equal("{\"value\":\"29202^\"}", Test("DOC_AJAX_TEST", "CORR", "Лицей-интернат", "link", "DICT_AJAX_NAMES"));
        }

        [Fact]
        public void TestDictionaryInputShowsItsMessageOnAMissingCodeOrField()
        {
            site.SignIn();
            // Errors come back inside the answer body as a message, so these checks use Contains
            // rather than Equal.
            Assert.Contains("Код документа не задан.", Test("", "CORR", "1"));
            Assert.Contains("Не обнаружены аттрибуты контрола ZZZ в схеме документа DOC_AJAX_TEST.", Test("DOC_AJAX_TEST", "ZZZ", "1"));
        }

        private string Dict(string method, string json) => site.Ajax("WebBudget.A_FormDictionary", method, json);

        /// <summary>
        /// start is a zero-based row offset and limit is the page size. Page(rn, "1", "1") skips
        /// 501 and answers only 502. The .Result call blocks until the body is read.
        /// </summary>
        private string Page(string rn, string start, string limit) => site.PostBack("A_FormDictionary.aspx?action=getDataPage&rn=" + rn,
            new System.Collections.Generic.Dictionary<string, string> { { "start", start }, { "limit", limit } }).Content.ReadAsStringAsync().Result;

        private string OpenDictionary()
        {
            site.SignIn();
            string model = Dict("GetDictModel", "{\"parameters\":[[\"code\",\"DICT_AJAX_CORR\"],[\"sel\",\"\"],[\"mode\",\"\"]]}");
            Assert.Contains("\"Title\":\"Справочник [Корреспонденты]\"", model);
            Assert.Contains("\"header\":\"Наименование\"", model);
            // Takes the digits of the first "RN":"…" pair in the model. If there is no match, it
            // answers an empty string, which the later calls would not accept as a dictionary.
            return System.Text.RegularExpressions.Regex.Match(model, "\"RN\":\"(\\d+)\"").Groups[1].Value;
        }

        [Fact]
        public void GetDictModelTitlesTheColumnsAndTheGridPagesTheRecordsInOpenCodeOrder()
        {
            string rn = OpenDictionary();
            // total counts all three records, while rows holds only the requested page. The
            // single-quoted grid format is compared verbatim, including the space before "]".
            Assert.Equal("{'total':3, 'rows':[{'link':'502','name':'Администрация района'} ]}", Page(rn, "1", "1"));
            // The close-code values come back comma-joined in open code order: 501, 502, 5021.
            Assert.Equal("{\"value\":\"501,502,5021\"}", Dict("GetDictionaryLinks", "{\"dictionaryCode\":\"DICT_AJAX_CORR\",\"closeCode\":\"link\"}"));
        }

        [Fact]
        public void DoDictFilterAndFastFindNarrowTheGridAndABadFilterIsRefused()
        {
            string rn = OpenDictionary();
            // The answer is ignored. The filter link > 501 leaves 502 and 5021, so the next page
            // reports total 2.
            Dict("DoDictFilter", "{\"sFilter\":\"link > 501\",\"rn\":\"" + rn + "\"}");
            Assert.StartsWith("{'total':2,", Page(rn, "0", "10"));
            // The search text matches part of a name, and only 5021 is left on the page.
            Dict("FastFind", "{\"rn\":\"" + rn + "\",\"searchText\":\"Финанс\"}");
            Assert.Equal("{'total':1, 'rows':[{'link':'5021','name':'Финансовое управление'} ]}", Page(rn, "0", "10"));
            // A filter on an unknown column is refused with a message instead of changing the
            // grid.
            Assert.Contains("Ошибка фильтрации справочника.", Dict("DoDictFilter", "{\"sFilter\":\"nosuch > 1\",\"rn\":\"" + rn + "\"}"));
            // RN 404 was never opened by GetDictModel, so its parameters are not found.
            Assert.Contains("Не извлечены параметры справочника [404] из кеша.", Dict("FastFind", "{\"rn\":\"404\",\"searchText\":\"x\"}"));
        }

        [Fact]
        public void GetOpenCodeShowsItsMessageOnAnUnknownCloseKey()
        {
            OpenDictionary();
            // The close key value is passed already quoted. The message echoes the condition it
            // built on the name column.
            Assert.Contains("Не найдено записей при [[name]='Нет такого']", Dict("GetOpenCode", "{\"closeCodeValue\":\"'Нет такого'\",\"dictionaryCode\":\"DICT_AJAX_CORR\"}"));
        }

        [Fact]
        public void GetDocFilteredDataBySearchCodeFiltersTheSearchObjectAndWantsTheCaller()
        {
            site.SignIn();
            // Placeholders are filled with string.Replace because string.Format would treat the
            // JSON's own braces as format items.
            string args = "{\"cAlias\":\"1\",\"filterText\":\"link >= 502\",\"cParamNames\":\"\",\"cParamRelations\":\"\",\"cParamValues\":\"\",\"callerRN\":\"{0}\",\"cDictFields\":\"\",\"cSearchCode\":\"DICT_AJAX_CORR\",\"sSysLinks\":\"\",\"sSysLinksValues\":\"\",\"cObjCode\":\"DOC_AJAX_TEST\"}";
            // The filter link >= 502 keeps 502 and 5021. Here link comes back as a JSON number,
            // not a string.
            Assert.Equal("{\"value\":{\"Table\":[{\"link\":502,\"name\":\"Администрация района\"},{\"link\":5021,\"name\":\"Финансовое управление\"}]}}", Dict("GetDocFilteredDataBySearchCode", args.Replace("{0}", "9")));
            // An empty callerRN is refused, even though all the other arguments are the same as in
            // the call above.
            Assert.Contains("callerRN пуст или null", Dict("GetDocFilteredDataBySearchCode", args.Replace("{0}", "")));
        }

        [Fact]
        public void DoneMBTtoSelectAnswersTheChosenLinesWithoutTheZeroLinks()
        {
            site.SignIn();
            // The zero in "71,0,73" is dropped. Rows come back for 71 and 73 in that order, with
            // summa at four decimals.
            Assert.Equal("{\"value\":{\"Table\":[{\"link\":71,\"bk\":\"90101021100\",\"summa\":1500.5000},{\"link\":73,\"bk\":\"90101023300\",\"summa\":42.0000}]}}",
                Dict("DoneMBTtoSelect", "{\"strLinks\":\"71,0,73\",\"callerLink\":\"5\"}"));
        }

        [Fact]
        public void GetValuesSvCustomQueryModeJoinsTheAskedFieldsOfTheFirstRow()
        {
            site.SignIn();
            string args = "{\"cqm\":\"DOC_ALL_MODE_EXEC\",\"link\":\"{0}\",\"dfls\":\"{1}\",\"docCode\":\"DOC_AJAX_TEST\"}";
            // Link 8 selects the PLAN row. The field list "Code, Name" still matches despite the
            // space and the case, giving "PLAN^План^".
            Assert.Equal("{\"value\":\"PLAN^План^\"}", Dict("GetValues_SV_CustomQueryMode", args.Replace("{0}", "8").Replace("{1}", "Code, Name")));
            // An empty link answers the EXEC row.
            Assert.Equal("{\"value\":\"EXEC^\"}", Dict("GetValues_SV_CustomQueryMode", args.Replace("{0}", "").Replace("{1}", "code")));
            // Asking for a column the selection lacks gives a message naming it, not an empty
            // part.
            Assert.Contains("В выборке нет колонки [sum]", Dict("GetValues_SV_CustomQueryMode", args.Replace("{0}", "").Replace("{1}", "code,sum")));
        }
    }
}
