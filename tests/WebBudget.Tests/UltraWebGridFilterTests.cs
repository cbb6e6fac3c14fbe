using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using Xunit;

namespace WebBudget.Tests
{
    // RehydrateCurrentFilters (003_InfragisticsWebUIUltraWebGrid) is reached the way a postback
    // reaches it: the grid's posted field (named as its UniqueID) goes through LoadPostData, the
    // page binds the grid in Page_Load (InitializeDataSource hands it its table), and the grid
    // renders the rows that the posted filters keep. A record is "column key ENQ operator code
    // ENQ value", records end with ETX; code 1 is Equals, 5 is GreaterThan.
    public class UltraWebGridFilterTests
    {
        private static DataTable Accounts()
        {
            var table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("AMOUNT", typeof(decimal));
            table.Rows.Add("Alpha", 1m);
            table.Rows.Add("Beta", 2.5m);
            table.Rows.Add("Gamma", 10m);
            return table;
        }

        private static string PostBackAndRender(string postedFilters)
        {
            var grid = new UltraWebGrid("uwg");
            DataTable table = Accounts();
            grid.InitializeDataSource += (s, e) => grid.DataSource = table;
            var post = new NameValueCollection { { grid.UniqueID, postedFilters } };
            ((IPostBackDataHandler)grid).LoadPostData(grid.UniqueID, post);
            grid.DataBind();
            var text = new StringWriter();
            grid.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        [Fact]
        public void PostedFilterKeepsOnlyMatchingRows()
        {
            string byName = PostBackAndRender("NAME\u00051\u0005Beta\u0003");
            Assert.Contains(">Beta<", byName);
            Assert.DoesNotContain(">Alpha<", byName);
            Assert.DoesNotContain(">Gamma<", byName);

            // The posted "1.5" is converted to the column's decimal type, so 10 is greater
            // (as text "10" would sort before "1.5").
            string byAmount = PostBackAndRender("AMOUNT\u00055\u00051.5\u0003");
            Assert.DoesNotContain(">Alpha<", byAmount);
            Assert.Contains(">Beta<", byAmount);
            Assert.Contains(">Gamma<", byAmount);
        }
    }
}
