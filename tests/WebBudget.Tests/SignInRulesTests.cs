using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class SignInRulesTests
    {
        private readonly SiteFixture site;

        public SignInRulesTests(SiteFixture site) { this.site = site; }

        private string SignInAnswer(string user, string password)
        {
            site.NewSession();
            var answer = site.PostBack("pda.LogIn.aspx", new Dictionary<string, string>
            {
                { "tbUser", user }, { "tbPassword", password }, { "btOk", "OK" },
            });
            Assert.EndsWith("/pda.LogIn.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            return answer.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void DisabledUserIsRefusedBeforeTheDatabase()
        {
            Assert.Contains("Данному пользователю запрещен вход в комплекс.", SignInAnswer("blocked", "blocked"));
            Assert.DoesNotContain(" blocked login", site.Log("database.log"));
        }

        [Fact]
        public void AnotherLoginIsNotSignedInOverTheSessionsUser()
        {
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            int guestLogins = Regex.Matches(site.Log("database.log"), "#\\d+ guest login").Count;
            site.Ajax("LanvoNo.Procurement.UI.UserRegister", "SetBaseUrl", "{\"path\":\"http://127.0.0.1/\"}");
            Assert.Equal(guestLogins, Regex.Matches(site.Log("database.log"), "#\\d+ guest login").Count);
        }

        [Fact]
        public void LoginThatIsNotAUserOfTheDatabaseIsRefused()
        {
            Assert.Contains("Пользователь nouser не зарегистрирован в базе данных Budget-KS.", SignInAnswer("nouser", "nouser"));
        }
    }
}
