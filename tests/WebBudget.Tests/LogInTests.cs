/*
 * Covers the sign-in pages and the message page: the title of LogIn.aspx, sign-in at
 * pda.LogIn.aspx with a good and a wrong password, and the screen size posted along with it. It
 * also checks how FormShowMessage.aspx tells an error from information by a prefix of its text.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class LogInTests
    {
        private readonly SiteFixture site;

        public LogInTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void LogInPageTitleCarriesTheComplexName()
        {
            var html = site.GetText("LogIn.aspx");
            Assert.Contains("<title>::: Бюджет-WEB. Версия 13.1.1.6515-13.02.00 :::", html);
        }

        [Fact]
        public void PdaSignInWithASeedLoginGoesToTheControlPanel()
        {
            site.SignIn();
            // The database log shows the user lookup called with the signed-in login, which proves
            // the sign-in reached the database.
            Assert.Contains("rpc web_get_user_info: @cLogin='budget'", site.Log("database.log"));
        }

        [Fact]
        public void SignInKeepsTheScreenSizeInCookiesForTheDiagram()
        {
            site.NewSession();
            // The 610 by 460 chart box asserted below follows from the 800 by 600 screen posted
            // here, so a sign-in that lost the sizes would change it.
            site.PostBack("pda.LogIn.aspx", new Dictionary<string, string>
            {
                { "tbUser", "admin" }, { "tbPassword", "admin" }, { "btOk", "OK" }, { "ScrWidth", "800" }, { "ScrHeight", "600" },
            });
            Assert.Contains("<div id=\"UltraChart1\" style=\"height:460px;width:610px;\">", site.GetText("pda.Diagram.aspx?date=13.01.2026&per=7D&type=s_exp"));
        }

        [Fact]
        public void PdaSignInWithAWrongPasswordShowsTheMessage()
        {
            site.NewSession();
            var answer = site.PostBack("pda.LogIn.aspx", new Dictionary<string, string>
            {
                { "tbUser", "budget" }, { "tbPassword", "wrong" }, { "btOk", "OK" },
            });
            // The final request URI, after any redirect, stays at the sign-in page.
            Assert.EndsWith("/pda.LogIn.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Неверное имя пользователя или пароль.", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ShowMessageTellsAnErrorFromInformation()
        {
            // The #err# prefix picks the error icon. The second request sends #msg# already
            // escaped as %23, so the prefix survives in the query instead of becoming a fragment.
            var error = site.GetText("FormShowMessage.aspx?m=0&txt=" + SiteFixture.Url("#err#Ошибка"));
            Assert.Contains("src=\"images/error.jpg\"", error);
            Assert.Contains(">Ошибка</span>", error);
            var info = site.GetText("FormShowMessage.aspx?m=0&txt=%23msg%23Done");
            Assert.Contains("src=\"images/info.png\"", info);
            Assert.Contains(">Done</span>", info);
        }
    }
}
