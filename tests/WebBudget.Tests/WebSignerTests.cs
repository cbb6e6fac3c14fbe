using System;
using System.IO;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// App_Code/WebSigner. No page or [AjaxMethod] of the project creates a WebSigner, so each test
    /// puts a probe page into the running site that calls the built classes in a signed-in request,
    /// as a signing page would, and reads what it writes.
    /// </summary>
    [Collection("site")]
    public class WebSignerTests
    {
        private readonly SiteFixture site;

        public WebSignerTests(SiteFixture site) { this.site = site; }

        private string Probe(string code)
        {
            string name = "probe_" + Guid.NewGuid().ToString("N") + ".aspx";
            File.WriteAllText(Path.Combine(site.RunDir, "site", name),
                "<%@ Page Language=\"C#\" EnableSessionState=\"True\" %>\n<%@ Import Namespace=\"App_Code.WebSigner\" %>\n" +
                "<%@ Import Namespace=\"System.Collections.Generic\" %>\n<script runat=\"server\">\n" +
                "void Out(object o) { Response.Write(o + \"\\n\"); }\n" +
                "string Text(string url) { return System.IO.File.ReadAllText(Server.MapPath(url), System.Text.Encoding.GetEncoding(1251)); }\n" +
                "protected void Page_Load(object s, EventArgs e) { Response.ContentType = \"text/plain\";\n" +
                "try {\n" + code + "\n} catch (Exception ex) { Out(\"ERR \" + ex.Message); } }\n</script>\n");
            site.SignIn();
            return site.GetText(name);
        }

        private const string Signer =
            "var st = new SignerSettings { ObjCode = \"DOCUMENTS_PP\", Links = \"1,2\", SqlTable = \"DOCS\", AnalitCode = \"KOD'7\", Comment = \"к\" };\n";

        [Fact]
        public void SignerReadsTheTextsSavesTheSignaturesAndDeletesThem()
        {
            var answer = Probe(Signer +
                "WebBudget.WBCache.Set(new WebSigner(st, new DataForSignGetterFromServer(st), new SignatureSaverServer(st.ObjCode, st.Links)), Session.SessionID);\n" +
                "var w = WebSigner.GetSigner(Session.SessionID); var d = w.GetDataForSign();\n" +
                "foreach (var x in d) { Out(x.Link + \"|\" + System.Text.Encoding.GetEncoding(1251).GetString(Convert.FromBase64String(x.Data)) + \"|\" + (x.DataValues == null ? 0 : x.DataValues.Count));\n" +
                "  x.Signature = \"SIG\"; x.Serial = \"01AB\"; x.SubjectX500 = \"CN=Иванов И'И, O=Минфин\"; }\n" +
                "Out(Text(w.Sign(d))); Out(Text(w.Delete()));");
            Assert.Contains("1|Платёжное поручение № 15 на сумму 1200.00|2", answer);
            Assert.Contains("2|Платёжное поручение № 16 на сумму 45.50|0", answer);
            Assert.Contains("<h3>Подписание ЭЦП</h3>", answer);
            Assert.Contains("<tr><td>1</td><td>Иванов И&#39;И</td><td>01AB</td><td>2</td></tr>", answer);
            Assert.Contains("<h3>Удаление ЭЦП</h3><table border='1'><tr><th>link</th><th>deleted</th></tr><tr><td>1</td><td>1</td></tr>", answer);
            Assert.Contains("rpc dbo.EDS_SAVE: @cDocCode='DOCUMENTS_PP'", site.Log("database.log"));
        }

        [Fact]
        public void AnaliticGetterHandsTheAnaliticCodeToTheServiceMode()
        {
            var answer = Probe(Signer +
                "foreach (var x in new DataForAnaliticSignGetterFromServer(st).Get())\n" +
                "  Out(x.Link + \"|\" + System.Text.Encoding.GetEncoding(1251).GetString(Convert.FromBase64String(x.Data)) + \"|\" + x.AnalitCode);");
            Assert.Contains("1|Платёжное поручение № 15 на сумму 1200.00 KOD'7|KOD'7", answer);
            Assert.Contains("'ANALIT_CODE','KOD''7'", site.Log("database.log"));
        }

        [Fact]
        public void ClientFilesGiveOneItemALinkWithItsOwnId()
        {
            var answer = Probe(
                "var d = new WebSigner(new SignerSettings(), new DataForSignGetterFromClientFiles(new Dictionary<int, string> { { 5, @\"C:\\a.pdf\" }, { 9, @\"\\\\srv\\b.pdf\" } }), new SignatureSaverServer(\"X\", \"5\")).GetDataForSign();\n" +
                "Out(d.Count + \"|\" + d[0].Link + \"|\" + d[1].Link + \"|\" + (d[0].Id != d[1].Id));");
            Assert.Contains("2|5|9|True", answer);
        }

        [Fact]
        public void MissingPartsAndForeignCacheEntriesAreRefused()
        {
            var answer = Probe(
                "try { new WebSigner(new SignerSettings(), null, new SignatureSaverServer(\"X\", \"1\")); } catch (Exception ex) { Out(ex.Message); }\n" +
                "try { new SignatureSaverServer(\"X\", \"\"); } catch (Exception ex) { Out(ex.Message); }\n" +
                "WebBudget.WBCache.Set(\"text\", \"k1\");\n" +
                "try { WebSigner.GetSigner(\"k1\"); } catch (Exception ex) { Out(ex.Message); }");
            Assert.Contains("Не передан получатель данных dataGetter", answer);
            Assert.Contains("Не передан links", answer);
            Assert.Contains("Ошибка получения WebSigner из кэша (k1)", answer);
        }

        [Fact]
        public void ProtocolIsWrittenOnlyInsideItsFolder()
        {
            var answer = Probe(
                "var p = WebSignerCommon.WriteDataAndReturnPaths(\"DOC\", \"htm\", \"EOD_PROTOCOL\", \"протокол\", false);\n" +
                "Out(p.Url + \"|\" + Text(p.Url));\n" +
                "try { WebSignerCommon.WriteDataAndReturnPaths(new PathAndUrl { FilePath = Server.MapPath(\"TEMP\"), Url = \"TEMP\" }, @\"..\\x.htm\", \"x\"); } catch (Exception ex) { Out(ex.Message); }");
            Assert.Contains("TEMP/Budget-KS/USERS/budget/EOD_PROTOCOL/DOC.htm|протокол", answer);
            Assert.Contains(@"Файл ..\x.htm находится вне каталога", answer);
        }
    }
}
