using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class UserSettingsTests
    {
        private readonly SiteFixture site;

        public UserSettingsTests(SiteFixture site) { this.site = site; }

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
        public void RefEditWithoutItsParametersMarksTheReferError()
        {
            site.SignIn();
            Assert.Contains("value=\"$_REFERERROR_$\"", site.GetText("UserSettingsRefEdit.aspx"));
        }
    }
}
