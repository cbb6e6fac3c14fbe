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

        /// <summary>
        /// Posts the login form in a new session and asserts that the browser stayed on
        /// pda.LogIn.aspx, which is where a refused sign-in ends. It returns that page's HTML.
        /// </summary>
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
            // The absence of a "blocked login" line in the log shows that the refusal came before
            // any login at the database.
            Assert.DoesNotContain(" blocked login", site.Log("database.log"));
        }

        [Fact]
        public void AnotherLoginIsNotSignedInOverTheSessionsUser()
        {
            // FormLoginAdd makes a guest login in a fresh session. Its count in the log is taken
            // before SetBaseUrl and compared after it. An equal count means SetBaseUrl made no new
            // login.
            site.NewSession();
            site.GetText("FormLoginAdd.aspx");
            int guestLogins = Regex.Matches(site.Log("database.log"), "#\\d+ guest login").Count;
            site.Ajax("LanvoNo.Procurement.UI.UserRegister", "SetBaseUrl", "{\"path\":\"http://127.0.0.1/\"}");
            Assert.Equal(guestLogins, Regex.Matches(site.Log("database.log"), "#\\d+ guest login").Count);
        }

        [Theory]
        [InlineData("locked", "Учетная запись locked заблокирована. Обратитесь к администратору.")]
        [InlineData("expired", "Срок действия пароля пользователя expired истек. Обратитесь к администратору.")]
        public void LockedOrExpiredLoginIsRefusedWithItsMessage(string login, string message)
        {
            Assert.Contains(message, SignInAnswer(login, login));
            // Both refusals go through admin_check_pwl with mode 1 and the login as its first
            // parameter.
            Assert.Contains("admin_check_pwl: @nMode=1, @cParam1='" + login + "'", site.Log("database.log"));
        }

        [Fact]
        public void PasswordChangeWithTheOldPasswordOfAnotherUserIsRefused()
        {
            site.SignIn();
            // The view form is opened for user 311, but the change names user 310. The old
            // password is checked against 310 (mode 1 in the log) and refused.
            site.GetText("UserManagerViewForm.aspx?nlink=311&type=0&status=1");
            Assert.Equal("{\"value\":\"Неверно указан старый пароль\"}", site.Ajax("UserManagerViewForm", "ChangeUserRegInfo", "{\"userLink\":\"310\",\"pwd\":\"secret\"}"));
            Assert.Contains("GZW_USER_REGISTER: @nLink='310', @nMode='1'", site.Log("database.log"));
        }

        [Fact]
        public void ToolbarButtonNeedingARightTheUserLacksIsDisabled()
        {
            // Signed in as director, the save button of BLOCK_NEWS is rendered disabled. After
            // signing in again as budget, the same button is enabled.
            site.SignIn("director", "director");
            Assert.Contains("\"id_start\":\"button_save\",\"text\":\"\",\"iconCls\":\"images/icons/save.png\",\"enabled\":false", site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=1"));
            site.SignIn();
            Assert.Contains("\"id_start\":\"button_save\",\"text\":\"\",\"iconCls\":\"images/icons/save.png\",\"enabled\":true", site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=1"));
        }

        [Fact]
        public void LoginThatIsNotAUserOfTheDatabaseIsRefused()
        {
            // The message names the login and the database it is missing from.
            Assert.Contains("Пользователь nouser не зарегистрирован в базе данных Budget-KS.", SignInAnswer("nouser", "nouser"));
        }
    }
}
