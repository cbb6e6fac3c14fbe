using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class UserSettingsTests
    {
        private readonly SiteFixture site;

        public UserSettingsTests(SiteFixture site) { this.site = site; }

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
            var answer = site.Ajax("WebBudget.UserSettings", "SaveDates", "{\"current\":\"12.01.2026\",\"begin\":\"01.01.2026\",\"end\":\"31.01.2026\",\"cdyd\":false,\"period\":\"3\",\"docNum\":\"100\",\"lAccount\":\"\",\"oldlAccount\":\"\",\"repGenFormat\":\"HTML\"}");
            Assert.Equal("{\"value\":\"12.01.2026 [01.01.2026-31.01.2026]\"}", answer);
            site.SignIn("admin", "admin");
            var html = site.GetText("UserSettings.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"3\">Произвольный период</option>", html);
            Assert.Contains("value=\"100\" name=\"tbDocNum\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"HTML\">HTML</option>", html);
            site.SignIn();
            Assert.Contains("value=\"500\" name=\"tbDocNum\"", site.GetText("UserSettings.aspx"));
        }

        [Fact]
        public void RekvizitShowsTheSignedInUsersOwnDetails()
        {
            site.SignIn();
            var html = site.GetText("UserSettingsRekvizit.aspx");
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
                Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.UserSettingsRekvizit", "Save", "{\"fio\":\"O'Brien\",\"state\":\"Кассир\",\"phone\":\"1\"}"));
                Assert.Contains("value=\"O&#39;Brien\" name=\"tbFIO\"", site.GetText("UserSettingsRekvizit.aspx"));
                site.SignIn();
                Assert.Contains("value=\"Иванова Мария Петровна\" name=\"tbFIO\"", site.GetText("UserSettingsRekvizit.aspx"));
            }
            finally
            {
                site.SignIn("admin", "admin");
                site.Ajax("WebBudget.UserSettingsRekvizit", "Save", "{\"fio\":\"Петров Сергей Иванович\",\"state\":\"Администратор\",\"phone\":\"22-33-45\"}");
            }
        }

        [Fact]
        public void TotalsSetForPrintingArePrintedAsATableWithTheLastColumnRight()
        {
            site.SignIn();
            site.GetText("UserSettingsRefEditUtils.aspx");
            Assert.Equal("{\"value\":null}", site.Ajax("WebBudget.UserSettingsRefEditUtils", "SetTotalPrintParams", "{\"allTotalData\":[\"Счет#_#Сумма\",\"40201#_#1<2\"]}"));
            var html = site.GetText("UserSettingsPrintForm.aspx");
            Assert.Contains("<th align=\"center\">Счет</th><th align=\"center\">Сумма</th>", html);
            Assert.Contains("<td align=\"left\">40201</td><td align=\"right\">1&lt;2</td>", html);
        }

        [Fact]
        public void RefEditWithoutItsParametersMarksTheReferError()
        {
            site.SignIn();
            Assert.Contains("value=\"$_REFERERROR_$\"", site.GetText("UserSettingsRefEdit.aspx"));
        }
    }
}
