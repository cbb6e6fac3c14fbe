using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>The small Form* dialogs of WebBudget (issue 7, first half).</summary>
    [Collection("site")]
    public class FormDialogsTests
    {
        private readonly SiteFixture site;

        public FormDialogsTests(SiteFixture site) { this.site = site; }

        private string Post(string path, string form)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in form.Split('&')) fields[pair.Split('=')[0]] = pair.Split('=')[1];
            return site.PostBack(path, fields).Content.ReadAsStringAsync().Result;
        }

        // The period text comes as the pages expect it from a windows-1251 request: UTF-8 bytes read as 1251.
        private static string PeriodText(string text)
        {
            return System.Uri.EscapeDataString(Encoding.GetEncoding(1251).GetString(Encoding.UTF8.GetBytes(text)));
        }

        [Theory]
        [InlineData("FormBudgetMode.aspx")]
        [InlineData("FormDictionaryTree.aspx")]
        [InlineData("FormDispenseSplit.aspx")]
        [InlineData("FormFindDocument.aspx")]
        public void FramePagesOpenUncached(string page)
        {
            site.SignIn();
            var answer = site.Get(page);
            Assert.Equal(200, (int)answer.StatusCode);
            Assert.True(answer.Headers.CacheControl.NoCache);
        }

        [Fact]
        public void AdminLoginFillsTheFieldsFromTheSettingsCookie()
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, site.BaseUrl + "FormAdminLogin.aspx");
                request.Headers.Add("Cookie", "userSettings=user=budget&server=127.0.0.1&database=Budget-KS&sType=1");
                request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)"); // a browser that keeps cookies
                var html = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("value=\"budget\" name=\"tbUser\"", html.Replace("type=\"text\" ", ""));
                Assert.Contains("value=\"Budget-KS\"", html);
                Assert.Contains("id=\"sType1\" type=\"radio\" name=\"sType1\" value=\"sType1\" checked=\"checked\"", html);
                Assert.DoesNotContain("name=\"sType0\" value=\"sType0\" checked", html);
            }
        }

        [Fact]
        public void AdminLoginDropsTheSessionSignedInBefore()
        {
            site.SignIn();
            Assert.Contains("DOC_PAY_ORDER", Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE"));
            site.GetText("FormAdminLogin.aspx");
            Assert.DoesNotContain("DOC_PAY_ORDER", Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE"));
        }

        [Fact]
        public void ChoiceDocCodeListsTheDocumentsOfTheMode()
        {
            site.SignIn();
            var html = Post("FormChoiceDocCode.aspx", "modeCode=PAY_ORDER_CREATE");
            Assert.Contains("<option value=\"DOC_PAY_ORDER\">Платежное поручение</option>", html);
            Assert.Contains("<option value=\"DOC_CASH_ORDER\">Заявка на кассовый расход</option>", html);
            Assert.Contains("batch: EXECUTE_SERVICE_MODES @cModeCode='PAY_ORDER_CREATE'", site.Log("database.log"));
        }

        [Theory]
        [InlineData("", "Не задан modeCode")]
        [InlineData("NO_SUCH_MODE", "Источник данных не содержит ни одной строки")]
        public void ChoiceDocCodeTellsAMissingModeAndAnEmptyList(string mode, string message)
        {
            site.SignIn();
            Assert.Contains(message, Post("FormChoiceDocCode.aspx", "modeCode=" + mode));
        }

        [Fact]
        public void ChoiceDataPeriodWithoutTextChoosesAllTime()
        {
            var html = site.GetText("FormChoiceDataPeriod.aspx");
            Assert.Contains("name=\"startMode\" id=\"startMode\" value=\"5\"", html);
            Assert.Contains("name=\"ObjFieldDatas\" id=\"ObjFieldDatas\" value=\"wdcto|wdcfrom|wdcby|tmonths|tdays\"", html);
        }

        [Theory]
        [InlineData("Между 01.02.2024 и 03.04.2024", "1", "id=\"wdcto\"")]
        [InlineData("посл. 3 мес", "3", "value=\"3\" name=\"tmonths\"")]
        [InlineData("посл. 10 дн", "4", "value=\"10\" name=\"tdays\"")]
        [InlineData("за 05.03.2024", "2", "id=\"wdcby\"")]
        [InlineData("вчера", "5", "value=\"rb5\" checked=\"checked\"")]
        public void ChoiceDataPeriodReadsTheModeFromTheText(string text, string mode, string field)
        {
            var html = site.GetText("FormChoiceDataPeriod.aspx?t=" + PeriodText(text));
            Assert.Contains("name=\"startMode\" id=\"startMode\" value=\"" + mode + "\"", html);
            Assert.Contains(field, html);
            if (mode == "1") Assert.DoesNotContain("name=\"wdcto\" type=\"text\" value=\"\"", html);
        }

        [Fact]
        public void ExLimitRospisOpensWithItsDefaults()
        {
            site.SignIn();
            var html = site.GetText("FormExLimitRospis.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"I квартал\">I квартал</option>", html);
            Assert.Contains("value=\"100\" name=\"Percent\"", html.Replace("type=\"text\" ", ""));
            Assert.Contains("Отобрано: 0 записей", html);
        }

        private string ExecLimits(int period, int percent, string accounts)
        {
            return site.Ajax("WebBudget.FormExLimitRospis", "ExecLimitRospis",
                "{\"tDate\":\"01.02.2025\",\"tDateDoc\":\"01.02.2025\",\"nMode\":0,\"UseChanges\":0,\"FullRecalc\":0,\"DocPeriod\":" + period +
                ",\"Round\":0,\"Percent\":" + percent + ",\"linksACCOUNT\":[" + accounts + "],\"linksEK\":[\"\"]}");
        }

        [Fact]
        public void ExLimitRospisAnswersTheProtocolOfTheQuarter()
        {
            site.SignIn();
            Assert.Equal("{\"value\":\"Лимиты на 01.02.2025: строк 2, сумма 750.00\"}", ExecLimits(0, 50, "\"\""));
            Assert.Contains("сумма 800.00", ExecLimits(1, 100, ""));
        }

        [Fact]
        public void ExLimitRospisRefusesALinkThatIsNotANumber()
        {
            site.SignIn();
            var answer = ExecLimits(0, 100, "\"x\",\"\"");
            Assert.Contains("Ошибка выполнения BR_GEN_LBO (Расчет лимитов по данным росписи)", answer);
            Assert.Contains("FormatException", answer);
        }

        [Theory]
        [InlineData("", "Не задан код контрола")]
        [InlineData("ctrlCode=IMG.SUMMA", "Не задан docRN")]
        [InlineData("ctrlCode=SUMMA&docRN=7", "нет разделителя")]
        [InlineData("ctrlCode=IMG.SUMMA&docRN=7", "Не извлечен из кеша document7")]
        public void EditValueChecksItsFields(string form, string message)
        {
            site.SignIn();
            Assert.Contains(message, Post("FormEditValue.aspx", form.Length == 0 ? "lbText=X" : form));
        }

        [Fact]
        public void DataColumnsSettingsNeedsTheCacheLink()
        {
            site.SignIn();
            Assert.Contains("Пустая ссылка на объект в кеше [cacheLink пуст]", site.GetText("FormDataColumnsSettings.aspx"));
            var html = Post("FormDataColumnsSettings.aspx", "cacheLink=nothing");
            Assert.Contains("<span id=\"lbTitle\"></span>", html);
            Assert.Contains("<th>CAPTION</th>", html);
        }
    }
}
