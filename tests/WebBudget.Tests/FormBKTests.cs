/*
 * Calls A_FormBK.GetModel through the site's Ajax endpoint and checks the model it answers. The
 * call sends one parent row, an assignment table holding a single row and the column schemas the
 * form's script would send. A parent row with a link gets one new assignment built from its link,
 * sum and code, carrying the doc_code value from addColumnValues. A parent row with an empty link
 * gets none.
 */
using System.Linq;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>A_FormBK.GetModel: the model of the budget classification form of one parent row.</summary>
    [Collection("site")]
    public class FormBKTests
    {
        private readonly SiteFixture site;

        public FormBKTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Builds the column schemas as a JSON array escaped to sit inside a JSON string. Each name
        /// is given as name:Type, so "summa:Decimal" becomes column summa of type System.Decimal;
        /// every column gets ordinal 0 and size 100.
        /// </summary>
        private static string Columns(params string[] names) => "[" + string.Join(",", names.Select(n => string.Format(
            "{{\\\"ColumnName\\\":\\\"{0}\\\",\\\"ColumnOrdinal\\\":0,\\\"ColumnSize\\\":100,\\\"DataType\\\":\\\"System.{1}\\\",\\\"DataTypeName\\\":\\\"\\\",\\\"NumericPrecision\\\":0,\\\"NumericScale\\\":0,\\\"ProviderType\\\":0}}",
            n.Split(':')[0], n.Split(':')[1]))) + "]";

        // The parameters as the form's script sends them: the parent rows' table is the 3rd, the assignments the 2nd.
        private string GetModel(string parentLink) => site.Ajax("WebBudget.A_FormBK", "GetModel", "{\"parameters\":[" +
            "[\"addColumnNames\",\"{doc.doc_code,}\"],[\"addColumnValues\",\"DOC_PP,\"],[\"parentColumns\",\"[" + Columns("link:Int32", "num:String") + "," +
            Columns("link:Int32", "link_up:Int32", "kbk:String", "summa:Decimal", "dt_ct:Int32", "first_rec:Int32") + "," + Columns("link:Int32", "summa:Decimal", "kbk:String") + "]\"]," +
            "[\"strBKAlias\",\"2\"],[\"strRelAlias\",\"3\"],[\"strRelRow\",\"link|summa|kbk#sep#" + parentLink + "|150.5|0102.9900.111\"]," +
            "[\"strBKTable\",\"link|link_up|kbk|summa|dt_ct|first_rec#sep#1|5|0101|10|3|1\"],[\"relKF\",\"link\"],[\"KF\",\"link\"],[\"KU\",\"link_up\"]," +
            "[\"nsep\",\"0\"],[\"headerData\",\"link,num|12^15\"]]}");

        [Fact]
        public void ParentRowWithoutAssignmentGetsOneWithItsSumAndCode()
        {
            site.SignIn();
            var answer = GetModel("7");
            // In the new row, 7 is the parent link and 150.5 the parent sum, and the code is the
            // parent's kbk, all taken from strRelRow. DOC_PP comes from addColumnValues.
            Assert.Contains("\"ArrData\":[[null,7,150.5,1,\"DOC_PP\",\"0102.9900.111\",3]]", answer);
            Assert.Contains("\"CustomObject\":\"0:,kbk,#1:,link_kosgu,#2:,#\"", answer);
            Assert.Contains("\"CopyMethod\":\"doc_code\"", answer);
            // The schema of the assignments is read through the web_get_bk_schema call, which the
            // log must show.
            Assert.Contains("rpc web_get_bk_schema", site.Log("database.log"));
        }

        [Fact]
        public void ParentRowWithoutLinkGetsNoAssignment()
        {
            site.SignIn();
            Assert.Contains("\"ArrData\":[]", GetModel(""));
        }
    }
}
