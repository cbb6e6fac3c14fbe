using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormPagesBTests
    {
        private readonly SiteFixture site;

        public FormPagesBTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void PrimaryListShowsItsTitleAndTheFilesUnderTheirDocument()
        {
            site.SignIn();
            var html = site.GetText("A_FormPrimaryList.aspx?rn=21&documentCode=PP&link=5_szp_6&mode=primlist");
            Assert.Contains("Первичные документы", html.Substring(0, html.IndexOf("</title>")));
            Assert.Contains("_dlData =  new Array([{'id':'ot31','text':'Платёжное поручение № 17','leaf':0,", html);
            Assert.Contains("'children':[{'id':'ot32','text':'Скан','leaf':1,'iconCls':'nav_ic_jpg','expanded':true,'checked':false,'x_filename':'scan.jpg','x_path':'budget/scan.jpg'", html);
        }

        [Fact]
        public void SaveProtocolSaysTheDocumentIsNotInTheCache()
        {
            site.SignIn();
            var html = site.GetText("FormSave.aspx?rn=5&new=1");
            Assert.Contains("<span id=\"lbProtocol\">Ошибка!!! Не извлечен из кеша document5</span>", html);
            Assert.DoesNotContain("id=\"btSave\"", html);
        }
    }
}
