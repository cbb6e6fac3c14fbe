/*
 * Checks the navigator pages: the tree page's header data for users with and without accounts, and
 * the tree nodes answered to a post of action=get. It also covers the A_ variant's nodes, its
 * acting as a group's user and its limit settings, and the proxy page that sends a document node
 * to its list.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    [Collection("site")]
    public class NavigatorTests
    {
        private readonly SiteFixture site;

        public NavigatorTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Asks a page for the children of node. expanded lists the nodes the client already shows
        /// open, and the answer marks those with 'expanded':true.
        /// </summary>
        private string Nodes(string page, string node, string expanded = "")
        {
            return site.PostBack(page + "?action=get", new Dictionary<string, string> { { "node", node }, { "expanded", expanded } })
                .Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void NavigatorShowsTheDefaultAccountAndTheUnreadMessages()
        {
            site.SignIn();
            var html = site.GetText("Navigator.aspx");
            Assert.Contains("Бюджет-WEB (13.1.1.6515) :: (budget)", html);
            Assert.Contains("\"account\":\"03001002\",\"caccount\":\"40204810000000000002\"", html);
            // _mi holds the unread messages by type; here there are two of type 1.
            Assert.Contains("var _mi =  new Array({\"Type\":1,\"Count\":2});", html);
        }

        [Fact]
        public void NavigatorUserWithoutAccountsHasNoRelation()
        {
            site.SignIn("admin", "admin");
            Assert.Contains("{\"IsNoneRel\":true,\"IsAdmin\":true,\"Name\":\"admin\"", site.GetText("Navigator.aspx"));
        }

        [Fact]
        public void NavigatorNodesOpenAsTheProcedureOrTheExpandedListSays()
        {
            site.SignIn();
            // Node ids pair a kind with a link, as in 1,100 for the documents folder. The root
            // folder comes back expanded with no expanded list sent.
            Assert.StartsWith("[{'id':'1,100','text':'Документы','leaf':0,'iconCls':'nav_ic_folder','expanded':true", Nodes("Navigator.aspx", "root"));
            var docs = Nodes("Navigator.aspx", "1,100", "102");
            Assert.Contains("'id':'3,101','text':'Платежные поручения','leaf':1,'iconCls':'nav_ic_doc','expanded':false", docs);
            Assert.Contains("'id':'4,102','text':'Заявка \"на расход\"','leaf':1,'iconCls':'nav_ic_doc','expanded':true", docs);
            // A node the user may not open answers a single no-access leaf with id -1.
            Assert.Equal("[{'id':'-1','text':'Нет доступа','leaf':1,'iconCls':'nav_ic_access_no'}]", Nodes("Navigator.aspx", "3,101"));
        }

        [Fact]
        public void ANavigatorAnswersTheTopNodes()
        {
            site.SignIn();
            // The A_ navigator gives plain ids and moves the link into x_link.
            Assert.StartsWith("[{'id':'1','text':'Документы','leaf':0,'iconCls':'nav_ic_folder','expanded':true,'x_link':'100'", Nodes("A_Navigator.aspx", "root"));
        }

        [Fact]
        public void ANavigatorActsForTheFirstUserOfTheGroup()
        {
            site.SignIn();
            // uid=20 names a group. The page acts as its first user, admin, and the log shows
            // SETUSER issued for that user.
            var html = site.GetText("A_Navigator.aspx?uid=20");
            Assert.Contains("\"Name\":\"admin\",\"Corr\":\"7701000001\"", html);
            Assert.Contains("SETUSER 'admin'", site.Log("database.log"));
        }

        [Fact]
        public void ANavigatorGivesTheTypeAndPeriodOfLimits()
        {
            site.SignIn();
            Assert.Equal("{\"value\":\"1\"}", site.Ajax("WebBudget.A_Navigator", "getLBOType", "{}"));
            Assert.Equal("{\"value\":\"2026\"}", site.Ajax("WebBudget.A_Navigator", "getLBOPeriod", "{}"));
        }

        [Fact]
        public void ProxyNavigatorSendsADocumentNodeToItsList()
        {
            site.SignIn();
            // The proxy redirects to the list of the node's document form, carrying link, rn and
            // the node type as nt. The list it lands on counts two records.
            var answer = site.Get("ProxyNavigator.aspx?link=17003&rn=5&nodetype=NODE_DOC");
            Assert.Equal("/A_FormDocList.aspx?link=17003&rn=5&go=DOCUMENTS_0531775&nt=NODE_DOC&vl=", answer.RequestMessage.RequestUri.PathAndQuery);
            Assert.Contains("\"StatusBarText\":\"Количество записей: 2\"", answer.Content.ReadAsStringAsync().Result);
            Assert.Contains("batch: exec obj @id='DOCUMENTS_0531775'", site.Log("database.log"));
        }
    }
}
