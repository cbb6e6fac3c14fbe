/*
 * Runs the smart export page as a signed-in user. For the chosen links, it writes an export file
 * named after the protocol code under the site's TEMP unloads folder, then shows a download link
 * and a protocol table. Without a protocol code, it answers an error.
 */
using System.IO;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class FormSmartExportTests
    {
        private readonly SiteFixture site;

        public FormSmartExportTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void ExportWritesTheFileOfTheChosenDocumentsAndShowsItsProtocol()
        {
            site.SignIn();
            var html = site.GetText("FormSmartExport.aspx?documentCode=DOCUMENTS_PP&protocolCode=EXP1&stLink=11,13");
            Assert.Contains(">Скачать (EXP1.txt)</a>", html);
            Assert.Contains("<h3>Протокол выгрузки (Смарт Передача)</h3>", html);
            Assert.Contains("<tr><td>103</td><td>выгружен</td></tr>", html);
            Assert.DoesNotContain("<td>102</td>", html);
            // The file holds only entries 101 and 103, each as number;sum, joined by CRLF with no
            // line break at the end.
            Assert.Equal("101;1500\r\n103;99", File.ReadAllText(Path.Combine(site.RunDir, "site", "TEMP", "Budget-KS", "UNLOADS", "EXP1.txt")));
        }

        [Fact]
        public void ExportAsksForTheProtocolCode()
        {
            site.SignIn();
            Assert.Contains("Не задан код протокола.", site.GetText("FormSmartExport.aspx?documentCode=DOCUMENTS_PP&stLink=11"));
        }
    }
}
