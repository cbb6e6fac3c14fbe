/*
 * Opens FormEdit.aspx for a document as a signed-in user and checks the edit page. The title, the
 * row data and the toolbar must be embedded in the page, and the EDIT call must appear in
 * database.log. A cd value switches the title to the copy title. An object without an edit mode
 * redirects to FormShowMessage.aspx, whose txt parameter is decoded and compared.
 */
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>FormEdit.aspx: the edit form of a document.</summary>
    [Collection("site")]
    public class FormEditTests
    {
        private readonly SiteFixture site;

        public FormEditTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void EditFormCarriesTheDocumentDataAndToolbar()
        {
            site.SignIn();
            // The row data and the toolbar settings come back as JSON inside the page, which is
            // why the checks look for JSON fragments.
            var html = site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=1");
            Assert.Contains("<title>Редактирование - [Новость]</title>", html);
            Assert.Contains("[[1,\"Сервер обновлён до версии 13.1.\"]]", html);
            Assert.Contains("\"id_start\":\"button_save\"", html);
            Assert.Contains("rpc EDIT: @Link=1, @ObjCode='BLOCK_NEWS'", site.Log("database.log"));
        }

        [Fact]
        public void CopyOfADocumentIsTitledSo()
        {
            site.SignIn();
            Assert.Contains("<title>КОПИРОВАНИЕ - [Новость]</title>", site.GetText("FormEdit.aspx?dt=BLOCK_NEWS&dl=1&cd=1"));
        }

        // The message that the page handed to FormShowMessage.aspx (the redirect's query is in the
        // site's windows-1251).
        private string ShownMessage(string path)
        {
            // The client follows the redirect, so the answer's request URI is the message page's
            // own URI.
            var uri = site.Get(path).RequestMessage.RequestUri;
            Assert.Equal("/FormShowMessage.aspx", uri.AbsolutePath);
            // The query is read as ASCII bytes so that UrlDecodeToBytes yields the raw
            // windows-1251 bytes, which code page 1251 then turns back into text. Everything after
            // txt= is taken, so txt must be the last parameter.
            var txt = System.Text.Encoding.ASCII.GetBytes(uri.Query.Substring(uri.Query.IndexOf("txt=") + 4));
            return System.Text.Encoding.GetEncoding(1251).GetString(System.Net.WebUtility.UrlDecodeToBytes(txt, 0, txt.Length));
        }

        [Theory]
        [InlineData("dt=BLOCK_NEWS&dl=1&dm=copytodraft", "@obj_code='BLOCK_NEWS_DRAFT'")]
        [InlineData("dt=NO_SUCH&dl=1", "@obj_code='NO_SUCH'")]
        public void ObjectWithoutAnEditModeShowsTheMessage(string query, string schemaAsked)
        {
            site.SignIn();
            Assert.Equal("Отсутствует режим редактирования для данного документа", ShownMessage("FormEdit.aspx?" + query));
            Assert.Contains("rpc WEB_GET_DOC_FIELD_COLUMNS: " + schemaAsked, site.Log("database.log"));
        }
    }
}
