using Xunit;

namespace WebBudget.Tests
{
    // A_FormAjaxes: the dictionary checks the document forms call (DictionaryManager over the seed's
    // DOC_AJAX_TEST and DICT_AJAX_CORR).
    [Collection("site")]
    public class DictionaryAjaxTests
    {
        private readonly SiteFixture site;

        public DictionaryAjaxTests(SiteFixture site) { this.site = site; }

        private string Test(string documentCode, string controlID, string controlValue, string fields = "link") =>
            site.Ajax("WebBudget.A_FormAjaxes", "TestDictionaryInput", "{\"documentCode\":\"" + documentCode
                + "\",\"dictionaryCode\":\"DICT_AJAX_CORR\",\"controlID\":\"" + controlID + "\",\"controlValue\":\"" + controlValue
                + "\",\"dictFieldList\":\"" + fields + "\",\"ParamNames\":\"\",\"ParamValues\":\"\",\"ParamRelations\":\"\",\"ParamKey\":\"\",\"callerRN\":\"\",\"bUseRefNastr\":\"0\"}");

        [Fact]
        public void TestDictionaryInputFillsTheFieldsFromTheOnlyRecordFound()
        {
            site.SignIn();
            Assert.Equal("{\"value\":\"502^Администрация района^^\"}", Test("DOC_AJAX_TEST", "CORR", "502", "hackhereisneedopencode,hackhereisneedclosecode,none"));
            Assert.Contains("LIST", site.Log("database.log"));
        }

        [Fact]
        public void TestDictionaryInputTellsNoRecordManyRecordsAndAFieldWithoutKey()
        {
            site.SignIn();
            Assert.Equal("{\"value\":\"EMPTY\"}", Test("DOC_AJAX_TEST", "CORR", "999"));
            Assert.Equal("{\"value\":\"WRONG\"}", Test("DOC_AJAX_TEST", "CORR", "УФК"));
            Assert.Equal("{\"value\":\"NO_CHECK\"}", Test("DOC_AJAX_TEST", "NOTE", "1"));
        }

        [Fact]
        public void TestDictionaryInputShowsItsMessageOnAMissingCodeOrField()
        {
            site.SignIn();
            Assert.Contains("Код документа не задан.", Test("", "CORR", "1"));
            Assert.Contains("Не обнаружены аттрибуты контрола ZZZ в схеме документа DOC_AJAX_TEST.", Test("DOC_AJAX_TEST", "ZZZ", "1"));
        }
    }
}
