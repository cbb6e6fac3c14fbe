/*
 * Exercises the user-settings pages of the running site through the shared SiteFixture over HTTP.
 * A test signs in, which always starts a new cookie session. It then usually opens a page, so the
 * server session knows which document or setting it works on, and calls that page's AjaxPro
 * methods or posts its form. Checks are made on the JSON answer, the rendered markup or
 * database.log in the fixture's run directory. Several tests change stored settings of the seeded
 * logins and put them back in a finally block, because every test in the collection works on the
 * same site and data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Joining the "site" collection hands every test the one SiteFixture, started once. xUnit does
    /// not run tests of one collection in parallel, which these tests need because they change
    /// shared stored settings.
    /// </summary>
    [Collection("site")]
    public class UserSettingsTests
    {
        private readonly SiteFixture site;

        public UserSettingsTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// The expected strings are the literal rendered markup, so attribute order, quoting and
        /// spacing must match exactly.
        /// </summary>
        [Fact]
        public void SettingsPageShowsTheStoredDatesPeriodsAndReportMode()
        {
            site.SignIn();
            var html = site.GetText("UserSettings.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"1\">Текущий месяц</option>", html);
            Assert.Contains("<input name=\"wdcBegin1\" type=\"text\" value=\"01.01.2026\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"Excel\">Excel</option>", html);
            Assert.Contains("name=\"corr\" id=\"corr\" value=\"25\"", html);
        }

        [Fact]
        public void SaveDatesStoresTheUsersOwnSettingsOnly()
        {
            site.SignIn("admin", "admin");
            // SaveDates answers one string built as "current [begin-end]" from the dates it was
            // given.
            var answer = site.Ajax("WebBudget.UserSettings", "SaveDates", "{\"current\":\"12.01.2026\",\"begin\":\"01.01.2026\",\"end\":\"31.01.2026\",\"cdyd\":false,\"period\":\"3\",\"docNum\":\"100\",\"lAccount\":\"\",\"oldlAccount\":\"\",\"repGenFormat\":\"HTML\"}");
            Assert.Equal("{\"value\":\"12.01.2026 [01.01.2026-31.01.2026]\"}", answer);
            site.SignIn("admin", "admin");
            var html = site.GetText("UserSettings.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"3\">Произвольный период</option>", html);
            Assert.Contains("value=\"100\" name=\"tbDocNum\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"HTML\">HTML</option>", html);
            // The default login still shows its own document count of 500 after admin saved 100,
            // so the save touched only the signed-in user.
            site.SignIn();
            Assert.Contains("value=\"500\" name=\"tbDocNum\"", site.GetText("UserSettings.aspx"));
        }

        [Fact]
        public void SettingsTreeAnswersTheChildrenOfTheRootAndOfAFolderNode()
        {
            site.SignIn();
            // PostBack first GETs the page for its hidden fields and then posts them together with
            // node. Each answered node id is "setting code,object code", and leaf tells folders
            // from end settings.
            var root = site.PostBack("UserSettingsMain.aspx?action=tree&oc=DOCUMENTS_0531775", new Dictionary<string, string> { { "node", "root" } });
            Assert.Equal("[{\"id\":\"NASTR_DATES,DOCUMENTS_0531775\",\"text\":\"Даты\",\"leaf\":false,\"iconCls\":\"nav_ic_folder\"},"
                + "{\"id\":\"NASTR_LIST_RECORDS_COUNT,DOCUMENTS_0531775\",\"text\":\"Записей в реестре\",\"leaf\":true,\"iconCls\":\"nav_ic_document\"}]",
                root.Content.ReadAsStringAsync().Result);
            // The oc parameter here names a different object, yet the child id still carries
            // DOCUMENTS_0531775. The children are therefore found from the object code inside the
            // node id.
            var folder = site.PostBack("UserSettingsMain.aspx?action=tree&oc=OTHER", new Dictionary<string, string> { { "node", "NASTR_DATES,DOCUMENTS_0531775" } });
            Assert.Contains("\"id\":\"NASTR_RASH_DATE,DOCUMENTS_0531775\"", folder.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RekvizitShowsTheSignedInUsersOwnDetails()
        {
            site.SignIn();
            var html = site.GetText("UserSettingsRekvizit.aspx");
            // The label shows the login name of the session, not a value posted by the page.
            Assert.Contains("<span id=\"lbUser\">budget</span>", html);
            Assert.Contains("value=\"Иванова Мария Петровна\" name=\"tbFIO\"", html);
            Assert.Contains("value=\"22-33-44\" name=\"tbTelephone\"", html);
        }

        [Fact]
        public void RekvizitSaveKeepsQuotesAndChangesOnlyTheSignedInUser()
        {
            site.SignIn("admin", "admin");
            try
            {
                // Save answers a null value. The apostrophe is stored as given and comes back
                // HTML-encoded as &#39; in the field's value.
                Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.UserSettingsRekvizit", "Save", "{\"fio\":\"O'Brien\",\"state\":\"Кассир\",\"phone\":\"1\"}"));
                Assert.Contains("value=\"O&#39;Brien\" name=\"tbFIO\"", site.GetText("UserSettingsRekvizit.aspx"));
                // A new session as the default login shows that login's unchanged details, so Save
                // wrote only the signed-in user's record.
                site.SignIn();
                Assert.Contains("value=\"Иванова Мария Петровна\" name=\"tbFIO\"", site.GetText("UserSettingsRekvizit.aspx"));
            }
            finally
            {
                // Puts admin's seeded details back even when an assertion above fails, so other
                // tests read the seed.
                site.SignIn("admin", "admin");
                site.Ajax("WebBudget.UserSettingsRekvizit", "Save", "{\"fio\":\"Петров Сергей Иванович\",\"state\":\"Администратор\",\"phone\":\"22-33-45\"}");
            }
        }

        [Fact]
        public void TotalsSetForPrintingArePrintedAsATableWithTheLastColumnRight()
        {
            site.SignIn();
            // The utils page is opened first, so the print data is set in the session in which the
            // print form is read.
            site.GetText("UserSettingsRefEditUtils.aspx");
            // Each string is one table row with its cells split by "#_#". The first row becomes
            // centred header cells. In later rows the last cell is right-aligned and the others
            // left-aligned, and "1<2" is printed encoded as 1&lt;2.
            Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.UserSettingsRefEditUtils", "SetTotalPrintParams", "{\"allTotalData\":[\"Счет#_#Сумма\",\"40201#_#1<2\"]}"));
            var html = site.GetText("UserSettingsPrintForm.aspx");
            Assert.Contains("<th align=\"center\">Счет</th><th align=\"center\">Сумма</th>", html);
            Assert.Contains("<td align=\"left\">40201</td><td align=\"right\">1&lt;2</td>", html);
        }

        [Fact]
        public void FormatExportWithoutAnOpenFormatEditorAnswersTheExportError()
        {
            site.SignIn();
            // Only the export page is opened, with no format editor page before it, so
            // ExportFmtPrim has nothing to export and answers the $EXPORT_ERROR$ marker.
            site.GetText("UserSettingsFmtEditExport.aspx");
            Assert.Equal("{\"value\":\"$EXPORT_ERROR$\"}", site.Ajax("WebBudget.UserSettingsFmtEditExport", "ExportFmtPrim", "{\"exportParams\":[\"1\"]}"));
        }

        [Fact]
        public void RefEditWithoutItsParametersMarksTheReferError()
        {
            site.SignIn();
            // Opened without its dc, pc and pt query parameters, the page writes the
            // $_REFERERROR_$ marker into a field value.
            Assert.Contains("value=\"$_REFERERROR_$\"", site.GetText("UserSettingsRefEdit.aspx"));
        }

        [Fact]
        public void DefaultPersonalAccountIsKeptAndShownAgain()
        {
            site.SignIn("admin", "admin");
            // Save sends the new default account link with the previous one. The other arguments
            // match the values the page showed before, so only the account changes.
            string Save(string account, string old) => site.Ajax("WebBudget.UserSettings", "SaveDates",
                "{\"current\":\"12.01.2026\",\"begin\":\"01.01.2026\",\"end\":\"31.01.2026\",\"cdyd\":false,\"period\":\"1\",\"docNum\":\"500\",\"lAccount\":\"" + account + "\",\"oldlAccount\":\"" + old + "\",\"repGenFormat\":\"Excel\"}");
            try
            {
                Save("21512", "");
                Assert.Contains("id=\"wteCAccount_h\" value=\"21512\"", site.GetText("UserSettings.aspx"));
                // Replacing 21512 with 21513 shows the new link in the hidden wteCAccount_h field
                // and that account's number in wteCAccount.
                Save("21513", "21512");
                var html = site.GetText("UserSettings.aspx");
                Assert.Contains("id=\"wteCAccount_h\" value=\"21513\"", html);
                Assert.Contains("value=\"03123000003\" id=\"wteCAccount\"", html);
                // The log shows the replaced link 21512 being queued in #TMP_DEL_LINKS for removal
                // from the user's used values.
                Assert.Contains("insert into #TMP_DEL_LINKS (record) values(21512) execute SET_TFD 'NASTR_DEFAULT_PERSONAL_ACCOUNT', 'USED_VALUES_02','DICTIONARY_PERSONAL_ACCOUNT', @nUser =6", site.Log("database.log"));
            }
            finally { Save("", "21513"); }
        }

        [Fact]
        public void SettingsEditListsTheObjectsSettingsWithTheirShownValues()
        {
            site.SignIn();
            var html = site.GetText("UserSettingsEdit.aspx?oc=DOCUMENTS_0401002");
            // The page embeds each setting as a script array: code, caption, type, stored value
            // and the value as shown, so a stored bit 1 is shown as "Да".
            Assert.Contains("[0,\"NASTR_LONG_YEAR\",\"Год четырьмя цифрами\",\"bit\",\"1\",null,null,\"Да\"", html);
            Assert.Contains("[0,\"NASTR_VIEW_OPER\",\"Вид операции\",\"varchar\",\"01\",null,null,\"01\"", html);
            // For an object with no settings, ArrData is an empty array rather than missing.
            Assert.Contains("\"ArrData\":[]", site.GetText("UserSettingsEdit.aspx?oc=DOCUMENTS_UNKNOWN"));
        }

        [Fact]
        public void FormatEditorLoadsTheFieldsConditionsAndQueryOfTheDocument()
        {
            site.SignIn();
            // GetStrFormat takes no arguments and answers for the document opened last in the
            // session. This is why each call here follows a page load with a different dc.
            site.GetText("UserSettingsFmtEdit.aspx?dc=DOCUMENTS_0401003&pc=NASTR_SEND_FMT&uid=-1");
            // The answer has four arrays: format rows (fields and a condition), the document's
            // fields with their dictionaries, the chosen query id and the dictionary links.
            Assert.Equal("{\"value\":[[[\"\",\"NUMBER\",\"FIELDNAME\",\"1\"],[\"\",\"SUMMA\",\"FIELDNAME\",null],[\"0\",\"SUMMA > 100\",\"CONDITION\",\"\"]],"
                + "[[\"Сумма\",\"SUMMA\",\"\"],[\"Операция\",\"OPER\",\"DICTIONARY_OPERATIONS\"]],[[\"SYS_Q1\"]],[[\"DICTIONARY_OPERATIONS\",\"link\",\"MSG(name)\"]]]}",
                site.Ajax("WebBudget.UserSettingsFmtEdit", "GetStrFormat", "{}"));
            site.GetText("UserSettingsFmtEdit.aspx?dc=DOCUMENTS_0401002&pc=NASTR_SEND_FMT&uid=-1");
            Assert.Equal("{\"value\":[[[\"\",\"DATE\",\"FIELDNAME\",\"0\"]],[[\"Дата\",\"DATE\",\"\"]],[[\"SYS_Q2\"]],[]]}",
                site.Ajax("WebBudget.UserSettingsFmtEdit", "GetStrFormat", "{}"));
            site.GetText("UserSettingsFmtEdit.aspx?dc=DOCUMENTS_0503151&pc=NASTR_SEND_FMT&uid=-1");
            // A document with no stored format answers null instead of four empty arrays.
            Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.UserSettingsFmtEdit", "GetStrFormat", "{}"));
        }

        [Fact]
        public void FormatEditorOpenedOnItsOwnSavesTheChosenQuery()
        {
            site.SignIn();
            // Opened on its own with uid=5, the editor saves for that uid. The logged
            // g_adm_change_property call ends in 5.
            site.GetText("UserSettingsFmtEdit.aspx?dc=DOCUMENTS_0401002&pc=NASTR_SEND_FMT&uid=5");
            Assert.Equal("{\"value\":true}", site.Ajax("WebBudget.UserSettingsFmtEdit", "SaveFmtQuery", "{\"queryId\":\"SYS_Q1\"}"));
            Assert.Contains("g_adm_change_property 'DOCUMENTS_0401002','NASTR_FMT_SELECT','SYS_Q1',5", site.Log("database.log"));
            // The query just saved comes back as the third array of GetStrFormat.
            Assert.Contains("[[\"SYS_Q1\"]]", site.Ajax("WebBudget.UserSettingsFmtEdit", "GetStrFormat", "{}"));
        }

        [Fact]
        public void RefEditShowsTheDictionaryWithTheUsersRecordsCheckedAndSavesTheChecks()
        {
            site.SignIn();
            const string page = "UserSettingsRefEdit.aspx?dc=NASTR_DEFAULT_PERSONAL_ACCOUNT&pc=USED_VALUES_02&pt=REFER&dl=21501&uid=5";
            // Each dictionary row starts with a centred True or False check cell. With no records
            // saved, the first account row is unchecked.
            Assert.Contains("<td align=\"center\">False</td><td>03123000001</td><td>Администрация района</td>", site.GetText(page));
            try
            {
                // The answer counts the saved links: two links give "Выбрано записей: 2".
                Assert.Equal("{\"value\":\"Выбрано записей: 2\"}", site.Ajax("WebBudget.UserSettingsRefEdit", "SaveRefersChecks", "{\"strValues\":[\"21511\",\"21513\"]}"));
                var html = site.GetText(page);
                Assert.Contains("<td align=\"center\">True</td><td>03123000001</td>", html);
                Assert.Contains("<td align=\"center\">False</td><td>03123000002</td>", html);
                Assert.Contains("<td align=\"center\">True</td><td>03123000003</td>", html);
            }
            finally { site.Ajax("WebBudget.UserSettingsRefEdit", "SaveRefersChecks", "{\"strValues\":[]}"); }
        }

        /// <summary>
        /// Each row gives the page query and the check pattern of the seed, one letter per row. It
        /// then gives two links to save with the pattern they give, and one link whose save alone
        /// brings the seed pattern back.
        /// </summary>
        [Theory]
        [InlineData("dc=NASTR_DOC_STATUSES&pc=USED_VALUES_02&pt=REFER_02&dl=26704", "FFFT", "\"26711\",\"26714\"", "FTTF", "26713")]
        [InlineData("dc=DICTIONARY_ACCOUNT&pc=LIMIT_VALUES&pt=LIMIT&dl=DICTIONARY_ACCOUNT", "FTF", "\"26721\",\"26723\"", "TFT", "26722")]
        public void RefEditOfStatusesOrOfALimitChecksTheChosenRecordsAndSavesTwoThenOne(string query, string seeded, string two, string twoChecked, string one)
        {
            site.SignIn();
            // Takes the first letter of each centred True/False cell in page order. In the first
            // row, saving 26711 and 26714 turns FFFT into FTTF, and saving 26713 alone turns it
            // back into FFFT.
            string Checks() => string.Concat(Regex.Matches(site.GetText("UserSettingsRefEdit.aspx?uid=5&" + query), "<td align=\"center\">(T|F)").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(seeded, Checks());
            try
            {
                site.Ajax("WebBudget.UserSettingsRefEdit", "SaveRefersChecks", "{\"strValues\":[" + two + "]}");
                Assert.Equal(twoChecked, Checks());
            }
            finally { site.Ajax("WebBudget.UserSettingsRefEdit", "SaveRefersChecks", "{\"strValues\":[\"" + one + "\"]}"); }
            // Checked after the finally block, so the single-link save must restore the seed
            // pattern exactly.
            Assert.Equal(seeded, Checks());
        }

        [Fact]
        public void SearchDialogShowsTheSearchGridDeclaredInItsMarkup()
        {
            site.SignIn();
            // Flat removes the whitespace between tags, so the match does not depend on how the
            // grid's markup is indented.
            Assert.Contains("<table id=\"uwg3\"><tr><th>Поле</th><th>Условие</th><th>Значение</th>", Flat(site.GetText("UserSettingsRefEditUtils.aspx?mode=search")));
        }

        [Fact]
        public void OperationEditorAddsAnOperationWithAFunctionAndAConditionAndShowsThem()
        {
            site.SignIn();
            const string oper = "WebBudget.UserSettingsOperEdit";
            // The page load sets the document whose operations the following AjaxPro calls change.
            site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401060&pc=OPERATION_AUTOMAT");
            // The first quoted all-digit string in an answer is taken as the new record's link.
            // Each insert's link becomes the parentLink of the next, nesting operation, function
            // and condition.
            string link = Regex.Match(site.Ajax(oper, "OperationInsert", "{\"opOrder\":\"3\",\"opCode\":\"8\"}"), "\"(\\d+)\"").Groups[1].Value;
            string func = Regex.Match(site.Ajax(oper, "FunctionInsert", "{\"funcType\":\"OR\",\"parentLink\":\"" + link + "\",\"childData\":[]}"), "\"(\\d+)\"").Groups[1].Value;
            string cond = Regex.Match(site.Ajax(oper, "ConditionInsert", "{\"condValues\":[\"Список значений\",\"=\",\"Бюджетный,Небюджетный\",\"2\",\"21532\"],\"checks\":[\"7\",\"8\"],\"parentLink\":\"" + func + "\"}"), "\"(\\d+)\"").Groups[1].Value;
            // An unknown function type such as XOR adds nothing and answers the
            // $FUNCTION_INSERT_ERROR$ marker.
            Assert.Equal("{\"value\":\"$FUNCTION_INSERT_ERROR$\"}", site.Ajax(oper, "FunctionInsert", "{\"funcType\":\"XOR\",\"parentLink\":\"" + link + "\",\"childData\":[]}"));
            // The tree shows the operation as "order - code name", with the OR function and then
            // the condition nested inside it.
            Assert.Contains("</IMG>3 - 8 Кассовый расход<ul><li><IMG src='images/skin/Function.ico'></IMG>ИЛИ<ul><li><IMG src='images/skin/Script.ico'></IMG>Вид платежа = Небюджетный</li>",
                Flat(site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401060&pc=OPERATION_AUTOMAT")));
            // The checks given to ConditionInsert are read back by the condition's link.
            Assert.Equal("{\"value\":[\"7\",\"8\"]}", site.Ajax(oper, "GetOperCheckedCodes", "{\"link\":\"" + cond + "\"}"));
        }

        [Fact]
        public void AutomatonPrintShowsEachOperationWithItsPostings()
        {
            site.SignIn();
            site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401060&pc=OPERATION_AUTOMAT");
            // The rows are "#_#"-separated parts: a ROOT row, then one OPERATION row for each
            // operation to print.
            site.Ajax("WebBudget.UserSettingsOperEdit", "SetAutoPrintParams", "{\"allTreeData\":[\"ROOT#_#0#_#0#_#\",\"OPERATION#_#21551#_#0#_#1 - 7 Зачисление доходов#_#7\",\"OPERATION#_#21554#_#0#_#2 - 8 Кассовый расход#_#8\"]}");
            var html = Flat(site.GetText("UserSettingsPrintForm.aspx"));
            Assert.Contains("<STRONG>Автомат операций для документа Платежное поручение</STRONG>", html);
            Assert.Contains("1 - 7 Зачисление доходов</STRONG></font><p><pre><font color=\"#008000\"><STRONG> - 40101.111 40201.211 - Поступление доходов</font>", html);
            Assert.Contains("<STRONG> - 40201.211 40101.111 - Возврат доходов</font>", html);
            Assert.Contains("2 - 8 Кассовый расход</STRONG></font><p><pre><font color=\"#008000\"><STRONG> - 40201.225 30405.000 - Кассовый расход</font>", html);
        }

        [Fact]
        public void OperationsExportedAreImportedIntoAnotherDocumentAndItsAutomatonRebuilt()
        {
            site.SignIn();
            const string oper = "WebBudget.UserSettingsOperEdit";
            site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401060&pc=OPERATION_AUTOMAT");
            // Exporting answers the URL of a generated script under the user's operation_export
            // folder.
            string url = Regex.Match(site.Ajax(oper, "ExportOperations", "{\"operLinks\":[\"21551\",\"21554\"],\"allExport\":false}"), "\"value\":\"([^\"]*)\"").Groups[1].Value;
            Assert.EndsWith("/TEMP/Budget-KS/operation_export/budget/operExport.sql", url);
            Assert.Contains("exec sp_prepare @P1 output, Null, N' INSERT INTO #C_OPERATIONS_EXPORT_TABLE(LINK, SQL_TABLE) VALUES (21551, ''OBJECT_VAR'')", site.Log("database.log"));
            // The answer is an absolute URL under BaseUrl, so cutting BaseUrl off leaves the
            // relative path that Get expects.
            string script = Encoding.UTF8.GetString(site.Get(url.Substring(site.BaseUrl.Length)).Content.ReadAsByteArrayAsync().Result);
            Assert.Contains(" SELECT 21551, 'AUTOMAT_OPER', NULL, 1, NULL, NULL", script);

            // Import posts the exported script into document DOCUMENTS_0401061, whose tree then
            // holds the operations of the exported document.
            Assert.Contains("value=\"$_IMPORTSUCCESS_$\"", Import(script));
            var html = Flat(site.GetText("OPER_EDIT.aspx?dc=DOCUMENTS_0401061&pc=OPERATION_AUTOMAT"));
            Assert.Contains("</IMG>1 - 7 Зачисление доходов<ul><li><IMG src='images/skin/Function.ico'></IMG>И<ul><li><IMG src='images/skin/Script.ico'></IMG>Сумма платежа > 1000</li>", html);
            Assert.Contains("</IMG>2 - 8 Кассовый расход</li>", html);
            Assert.Contains("EXECUTE P_IMPORT_AUTOMAT AUTOMAT_OPER,@p0,1 | @p0='DOCUMENTS_0401061'", site.Log("database.log"));
            // A file that is not an exported script gives the $_IMPORTERROR_$ marker instead.
            Assert.Contains("value=\"$_IMPORTERROR_$\"", Import("not a script"));

            // OPER_EDIT for DOCUMENTS_0401061 was the last page opened, so the rebuild logged
            // below runs for that document.
            Assert.Equal("{\"value\":true}", site.Ajax(oper, "ReBuildAutomat", "{}"));
            Assert.Contains("EXEC P_CREATE_AUTOMAT 'AUTOMAT_OPER',@p0 EXEC GRANT_PERM 'p' | @p0='DOCUMENTS_0401061'", site.Log("database.log"));
        }

        // The page without the line breaks and indents between its tags.
        private static string Flat(string html) => Regex.Replace(html, ">\\s+<", "><");

        // Posts OPER_EDIT's form with a file chosen, as its import does (replacing the operations).
        private string Import(string script) =>
            site.PostBack("OPER_EDIT.aspx?dc=DOCUMENTS_0401061&pc=OPERATION_AUTOMAT", new Dictionary<string, string> { { "hiddenValue", "IMPORT@true" } },
                "fileControl", "operExport.sql", Encoding.UTF8.GetBytes(script)).Content.ReadAsStringAsync().Result;

        [Fact]
        public void ChoiceDialogListsTheFunctionsAllowedAndTheUsersSimpleQueries()
        {
            site.SignIn();
            // mode=notAndOr lists only НЕ, while mode=notNot lists И and ИЛИ.
            Assert.Contains("<th align=\"center\" style=\"width:100%;\">Функция</th></tr><tr><td>НЕ</td></tr></table>", Flat(site.GetText("UserSettingsOperEditUtils.aspx?mode=notAndOr")));
            Assert.Contains("<td>И</td></tr><tr><td>ИЛИ</td></tr></table>", Flat(site.GetText("UserSettingsOperEditUtils.aspx?mode=notNot")));
            var html = Flat(site.GetText("UserSettingsOperEditUtils.aspx?mode=fmtquery"));
            Assert.Contains("<td>Остатки счетов</td></tr><tr><td>Платежи за день</td></tr></table>", html);
            // The fmtquery list shows the user's queries, and the $_OPENERROR_$ marker is absent.
            Assert.DoesNotContain("$_OPENERROR_$", html);
        }

        [Fact]
        public void WorkPeriodShowsTheAllPeriodsFlagAsSaved()
        {
            site.SignIn();
            try
            {
                // A checkbox is posted as "on" when ticked, and btnSave names the button that
                // submits the form.
                site.PostBack("SETTINGSWORKPERIOD.aspx", new Dictionary<string, string> { { "wneYear", "2028" }, { "ddlPrd", "11" }, { "cbxAllPeriods", "on" }, { "btnSave", "" } });
                Assert.Contains("<input id=\"cbxAllPeriods\" type=\"checkbox\" name=\"cbxAllPeriods\" checked=\"checked\" />", site.GetText("SETTINGSWORKPERIOD.aspx"));
            }
            finally { site.PostBack("SETTINGSWORKPERIOD.aspx", new Dictionary<string, string> { { "wneYear", "2026" }, { "ddlPrd", "3" }, { "btnSave", "" } }); }
            // Checked after the restoring save, so the flag must read as unticked again.
            Assert.Contains("<input id=\"cbxAllPeriods\" type=\"checkbox\" name=\"cbxAllPeriods\" />", site.GetText("SETTINGSWORKPERIOD.aspx"));
        }
    }
}
