/*
 * Builds an HTML registry for a set of records and redirects the browser to it. Page_Load names
 * the output file after the user and the current time. PrintR puts the comma-separated stLink
 * values into a temp table, runs web_eod_save_sample_2_repxml on it to get XML, and transforms
 * that XML with Settings\ppregistry.xslt into a windows-1251 .htm file in a per-session temp
 * folder. It then redirects to that file's URL.
 */
using System;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using log4net;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;



namespace WebBudget
{
    public class PrintReestr : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: Этот вызов требуется для конструктора веб-форм ASP.NET.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Требуемый метод для поддержки конструктора — не изменяйте 
        ///		содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);



            // Time parts are joined without padding: a user named u at 9:05:07.042 gives u95742.
            string fileName = UserID.Current.Name + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond;

            PrintR(fileName);
        }

        
        
        
        private void PrintR(string fileNameDown)
        {
            string appDomainPath = Request.Url.ToString().Substring(0, Request.Url.ToString().LastIndexOf("/"));

            string tempXlsPath = PathProvider.TempFolder + @"/eod/" + this.Session.SessionID;

            Directory.CreateDirectory(tempXlsPath);

            SqlConnection connection = new SqlConnection(UserID.ConnString);

            connection.Open();

            connection.Close();

            string[] linkObjs = new string[Request.QueryString["stLink"].Split(new Char[] { ',' }).Length];

            // Empty items are dropped, so 1,,2, gives two links. int.Parse below throws on any
            // non-integer item, so only numbers enter the batch.
            linkObjs = Request.QueryString["stLink"].Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            string tmpTable = "#tmpLinks";

            //main select statement
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(String.Format("create table {0} (link int) ", tmpTable));

            for (int i = 0; i < linkObjs.Length; i++)
            {
                sb.AppendLine(String.Format("insert #tmpLinks (link) values({0}) ", int.Parse(linkObjs[i])));
            }

            // The procedure gets the temp table's name as text; the table exists only for the
            // batch run by this call.
            sb.AppendLine(String.Format("exec [dbo].[web_eod_save_sample_2_repxml] @cTableLink='{0}'", tmpTable));

            XmlDocument xml2 = SqlCommon.ExecuteXmlDocument(sb.ToString());

            XslTransform tr = new XslTransform();

            tr.Load(Server.MapPath(@"Settings\ppregistry.xslt"));

            //Для передачи параметра
            XsltArgumentList args = new XsltArgumentList();

            // The stylesheet receives the file name as its file parameter and can call NewLib
            // methods under urn:my-functions.
            args.AddParam("file", "", fileNameDown);

            XmlTextWriter wr = new XmlTextWriter(String.Format("{0}/{1}.htm", tempXlsPath, fileNameDown), Encoding.GetEncoding(1251));

            NewLib func = new NewLib();

            args.AddExtensionObject("urn:my-functions", func);

            tr.Transform(xml2, args, wr, null);

            // Closing the writer flushes the file before the browser is sent to it.
            wr.Close();

            // This URL uses the same eod/session/name path as the file written above, rooted at
            // the public temp folder.
            string ttt = String.Format("{0}/eod/{1}/{2}.htm", PathProvider.TempFolderWithoutPath, Session.SessionID, fileNameDown);

            Response.Redirect(ttt);
        }


    }
}
