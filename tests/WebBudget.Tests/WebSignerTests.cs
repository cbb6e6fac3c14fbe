/*
 * Drives FormSign.aspx and its Ajax methods. Opening the page with a query returns a sessionId in
 * a hidden field, and GetDataForSign, Sign and Delete name the signing work only by that id, so
 * calls must stay in the signed-in session that opened the page. Sign and Delete answer with the
 * relative path of a protocol page, which is fetched and decoded from windows-1251. The
 * primary-document tests reach FormSign through FormPrimaryEdit's save, which redirects to
 * FormSign with a dataSessionId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// FormSign.aspx, the page that builds App_Code/WebSigner from its query and keeps it in the
    /// session, and its AjaxMethods that the client's script calls with the page's sessionId.
    /// </summary>
    [Collection("site")]
    public class WebSignerTests
    {
        private readonly SiteFixture site;

        public WebSignerTests(SiteFixture site) { this.site = site; }

        /// Opens FormSign signed in and answers the sessionId that the page hands to the script.
        private string Open(string query, bool signIn = true)
        {
            // Signing in starts a new session, so each test's signer is held in a session of its
            // own.
            if (signIn) site.SignIn();
            return SessionId(site.GetText("FormSign.aspx?" + query));
        }

        private static string SessionId(string page)
        {
            // The page carries the XCrypt object only when it was built. A page that shows an
            // error fails here, before the sessionId is read.
            Assert.Contains("<span id=\"lbObj\"><object id='XCrypt' height='1' width='1' type='application/x-xcrypt'></object></span>", page);
            // If the page has no sessionId field, the group is empty and an empty id is returned.
            return Regex.Match(page, "name=\"sessionId\" id=\"sessionId\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>
        /// The type is named with its namespace, and SiteFixture.Ajax adds the WebBudget assembly.
        /// </summary>
        private string Call(string method, string arguments) => site.Ajax("WebBudget.FormSign", method, arguments);

        /// <summary>
        /// Each item's Data is base64 of windows-1251 bytes, decoded back to text for comparing.
        /// </summary>
        private static string Text(string base64) => Encoding.GetEncoding(1251).GetString(Convert.FromBase64String(base64));

        /// <summary>
        /// Fetches the protocol named by the answer's "value", a path relative to the site's base
        /// address, and decodes it from windows-1251.
        /// </summary>
        private string Protocol(string answer) =>
            Encoding.GetEncoding(1251).GetString(site.Get(Regex.Match(answer, "\"value\":\"([^\"]*)\"").Groups[1].Value).Content.ReadAsByteArrayAsync().Result);

        /// The items of GetDataForSign as the client hands them back, signed with the given certificate.
        private static string Signed(string data, string serial, string subject) =>
            data.Substring(9, data.Length - 10).Replace("\"Signature\":null,\"Serial\":null,\"SubjectX500\":null",
                "\"Signature\":\"SIG\",\"Serial\":\"" + serial + "\",\"SubjectX500\":\"" + subject + "\"");

        [Fact]
        public void FormSignGivesTheTextsSavesTheSignaturesAndDeletesThem()
        {
            // Two payment orders, links 1 and 2, are to be signed. Their items come back in that
            // order.
            var sessionId = Open("mode=SIGN&objcode=DOCUMENTS_PP&links=1,2");
            var data = Call("GetDataForSign", "{\"sessionId\":\"" + sessionId + "\"}");
            var texts = Regex.Matches(data, "\"Link\":(\\d+),\"Data\":\"([^\"]*)\"");
            Assert.Equal("1|Платёжное поручение № 15 на сумму 1200.00", texts[0].Groups[1].Value + "|" + Text(texts[0].Groups[2].Value));
            // DataValues are listed by Orders, each with its code and value as text.
            Assert.Contains("\"DataValues\":[{\"Orders\":1,\"Code\":\"SUMMA\",\"Value\":\"1200.00\"},{\"Orders\":2,\"Code\":\"NUM\",\"Value\":\"15\"}]", data);
            Assert.Equal("2|Платёжное поручение № 16 на сумму 45.50", texts[1].Groups[1].Value + "|" + Text(texts[1].Groups[2].Value));

            // Signed strips the first 9 characters ({"value":) and the closing brace, keeping the
            // item array. It then fills the null Signature, Serial and SubjectX500 with "SIG", the
            // serial and the subject.
            var signed = Call("Sign", "{\"sessionId\":\"" + sessionId + "\",\"d\":" + Signed(data, "01AB", "CN=Иванов И'И, O=Минфин") + "}");
            // The protocol path ends in date_time_objcode.htm: 8 and 6 digits, then DOCUMENTS_PP.
            Assert.Matches("^\\{\"value\":\"TEMP/Budget-KS/USERS/budget/SIGN_PROTOCOL/\\d{8}_\\d{6}_DOCUMENTS_PP\\.htm\"\\}$", signed);
            // Only the CN is taken from the subject. Its apostrophe is HTML-encoded as &#39; in
            // the protocol.
            Assert.Contains("<h3>Подписание ЭЦП</h3><table border='1'><tr><th>link</th><th>cn</th><th>serial</th><th>values</th></tr><tr><td>1</td><td>Иванов И&#39;И</td><td>01AB</td><td>2</td></tr>", Protocol(signed));
            Assert.Contains("rpc dbo.EDS_SAVE: @cDocCode='DOCUMENTS_PP'", site.Log("database.log"));

            // Delete answers a separate SIGNDELETE_PROTOCOL page that lists the deleted count per
            // link.
            var deleted = Call("Delete", "{\"sessionId\":\"" + sessionId + "\"}");
            Assert.Contains("SIGNDELETE_PROTOCOL/", deleted);
            Assert.Contains("<h3>Удаление ЭЦП</h3><table border='1'><tr><th>link</th><th>deleted</th></tr><tr><td>1</td><td>1</td></tr>", Protocol(deleted));
        }

        [Fact]
        public void AnaliticSignHandsTheAnaliticCodeToTheServiceMode()
        {
            // analitcode=KOD%277 is the URL encoding of KOD'7. The comment "к" is percent-encoded
            // in windows-1251 through SiteFixture.Url.
            var sessionId = Open("mode=ANALITSIGN&objcode=DOCUMENTS_PP&links=1&analitcode=KOD%277&comment=" + SiteFixture.Url("к"));
            var data = Call("GetDataForSign", "{\"sessionId\":\"" + sessionId + "\"}");
            // The analitic code is appended to the document's text to sign.
            Assert.Equal("Платёжное поручение № 15 на сумму 1200.00 KOD'7", Text(Regex.Match(data, "\"Data\":\"([^\"]*)\"").Groups[1].Value));
            Assert.Contains("\"AnalitCode\":\"KOD'7\",\"Comment\":\"к\"", data);
            // The apostrophe is doubled inside the SQL literal sent to the database.
            Assert.Contains("'ANALIT_CODE','KOD''7'", site.Log("database.log"));
        }

        [Fact]
        public void SignatureOfAnImageGoesThroughTheUploadService()
        {
            // For DOCUMENTS_IMG the data to sign points to a file under the upload gate rather
            // than carrying a text.
            var sessionId = Open("mode=SIGN&objcode=DOCUMENTS_IMG&links=3");
            var data = Call("GetDataForSign", "{\"sessionId\":\"" + sessionId + "\"}");
            Assert.Contains("/UPLOADS_GATE/FROM_SERVICE/", data);
            var signed = Call("Sign", "{\"sessionId\":\"" + sessionId + "\",\"d\":" + Signed(data, "02", "CN=Петров") + "}");
            Assert.Contains("<tr><td>3</td><td>Петров</td><td>02</td><td>0</td></tr>", Protocol(signed));
            // The signature is uploaded under the file's name with .sig added, for the signed-in
            // user.
            Assert.Contains("POST /upload?user=budget&name=scan.txt.sig", site.Log("upload.log"));
            // The stored file holds exactly the "SIG" that Signed put into the item.
            Assert.Equal("SIG", File.ReadAllText(Path.Combine(site.RunDir, "uploads", "budget", "scan.txt.sig")));
            Assert.Contains("VALUES (@rid, 3, N'budget/scan.txt.sig'", site.Log("database.log"));
        }

        [Fact]
        public void PrimaryDocumentSavedGoesOnToSignItsFile()
        {
            // Saved without a new file, the document hands on the file it keeps (TEMP/primary/schet17.pdf, shipped with the site).
            site.SignIn();
            // Saved without a new file, the page still redirects to FormSign. The HTML it ends on
            // carries the sessionId for the kept file.
            var kept = site.PostBack("FormPrimaryEdit.aspx?dt=PRIMARY_DOC&dl=1&rn=52", new Dictionary<string, string> { { "c1_number", "17" }, { "c1_kind", "2" }, { "btSaveD", "" } });
            var keptData = Call("GetDataForSign", "{\"sessionId\":\"" + SessionId(kept.Content.ReadAsStringAsync().Result) + "\"}");
            Assert.StartsWith("%PDF-1.4", Text(Regex.Match(keptData, "\"Link\":1,\"Data\":\"([^\"]*)\"").Groups[1].Value));

            // FormPrimaryEdit saves the document with the file chosen and hands the file to FormSign under the saved link.
            var answer = site.PostBack("FormPrimaryEdit.aspx?dt=PRIMARY_DOC&dl=1&rn=52", new Dictionary<string, string>
            {
                { "c1_number", "22" }, { "c1_note", "Акт сверки" }, { "c1_kind", "2" }, { "btSaveD", "" },
            }, "c1_file_name", "akt22.txt", Encoding.GetEncoding(1251).GetBytes("Акт сверки № 22"));
            // The redirect carries the saved link and a dataSessionId, a 36-character GUID.
            Assert.Matches("/FormSign\\.aspx\\?mode=SIGN&objcode=PRIMARY_DOC&links=1&dataSessionId=[0-9a-f-]{36}$",
                answer.RequestMessage.RequestUri.PathAndQuery);
            Assert.Contains("/PRIMARY/akt22.txt', 'akt22.txt')", site.Log("database.log"));
            var sessionId = SessionId(answer.Content.ReadAsStringAsync().Result);
            var data = Call("GetDataForSign", "{\"sessionId\":\"" + sessionId + "\"}");
            Assert.Equal("Акт сверки № 22", Text(Regex.Match(data, "\"Link\":1,\"Data\":\"([^\"]*)\"").Groups[1].Value));
            Assert.Matches("\"File\":\"file:///[^\"]*/PRIMARY/akt22\\.txt\"", data);

            var signed = Call("Sign", "{\"sessionId\":\"" + sessionId + "\",\"d\":" + Signed(data, "22AB", "CN=Петров П.П., O=Школа") + "}");
            var protocol = Protocol(signed);
            // The protocol page declares windows-1251, the encoding Protocol decodes it with.
            Assert.StartsWith("<html><head><meta charset='windows-1251'>", protocol);
            Assert.Contains("<tr><td>1</td><td>Петров П.П.</td><td>22AB</td><td>0</td></tr>", protocol);
            Assert.Contains("rpc dbo.EDS_SAVE: @cDocCode='PRIMARY_DOC'", site.Log("database.log"));
        }

        [Fact]
        public void NewPrimaryDocumentIsSavedUnderANewLinkAndListed()
        {
            site.SignIn();
            // dl=0 saves a new document. Its link is read back from the FormSign redirect.
            var answer = site.PostBack("FormPrimaryEdit.aspx?dt=PRIMARY_DOC&dl=0&rn=26501", new Dictionary<string, string>
            {
                { "c1_number", "26" }, { "c1_kind", "3" }, { "btSaveD", "" },
            }, "c1_file_name", "nakl26.txt", Encoding.GetEncoding(1251).GetBytes("Накладная № 26"));
            string link = Regex.Match(answer.RequestMessage.RequestUri.PathAndQuery, "^/FormSign\\.aspx\\?mode=SIGN&objcode=PRIMARY_DOC&links=(\\d+)&").Groups[1].Value;
            // The link must be greater than 1, since link 1 is the document already in the seed.
            Assert.True(int.Parse(link) > 1);
            // The list page is opened first, in the same session, before its grid handler is asked
            // for rows of rn=26502.
            site.GetText("A_FormDocList.aspx?go=PRIMARY_DOC&rn=26502&link=&nt=NODE_DOC&vl=");
            Assert.Contains("{'link':'" + link + "','number':'26','note':'','file_name':'nakl26.txt'", site.GetText("Handlers/HandlersGrid.ashx?ac=getdata&rn=26502&start=0&limit=10"));
        }

        [Fact]
        public void MissingPartsAndUnknownSessionsAreRefused()
        {
            site.SignIn();
            // Each refusal names what is missing: links, the data behind an unknown dataSessionId,
            // an empty sessionId, or an id with no signer held.
            Assert.Contains("Не передан links", site.GetText("FormSign.aspx?mode=SIGN&objcode=DOCUMENTS_PP"));
            Assert.Contains("Не передан data", site.GetText("FormSign.aspx?mode=SIGN&objcode=DOCUMENTS_PP&links=5&dataSessionId=lost"));
            Assert.Contains("Не передан идентификатор кэша sessionId", Call("GetDataForSign", "{\"sessionId\":\"\"}"));
            Assert.Contains("Ошибка получения WebSigner из кэша (k1)", Call("Delete", "{\"sessionId\":\"k1\"}"));
            // Open without signing in reuses the session above. Its valid sessionId gets Sign past
            // the id checks, so the missing d is what is refused.
            Assert.Contains("Не передан d", Call("Sign", "{\"sessionId\":\"" + Open("mode=SIGN&objcode=DOCUMENTS_PP&links=1", false) + "\"}"));
        }
    }
}
